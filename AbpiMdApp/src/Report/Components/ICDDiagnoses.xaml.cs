/*
 * Code-behind for a WPF user control whose constructor only loads its markup through
 * InitializeComponent and adds no behaviour of its own.
 */
using AbpiMdApp.Report.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// Interaction logic for ICDDiagnoses.xaml
    /// </summary>
    public partial class ICDDiagnoses : UserControl
    {


        public ICDDiagnoses()
        {
            InitializeComponent();
        }
    }
}
