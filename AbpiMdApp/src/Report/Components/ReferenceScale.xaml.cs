/*
 * Code-behind for the reference scale control; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report.Components
{
	/// <summary>
	/// Interaction logic for ReferenceScale.xaml
	/// </summary>
	public partial class ReferenceScale : UserControl
	{
		public ReferenceScale()
		{
			InitializeComponent();

			
		}

		private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			
		}
	}
}
