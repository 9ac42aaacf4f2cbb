/*
 * Code-behind for a WPF user control; the constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// Interaction logic for RiskFactors.xaml
    /// </summary>
    public partial class RiskFactors : UserControl
    {
        

        public RiskFactors()
        {
            InitializeComponent();
        }
    }
}
