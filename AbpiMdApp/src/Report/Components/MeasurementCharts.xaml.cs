using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report.Components
{
	/// <summary>
	/// Interaction logic for MeasurementCharts.xaml
	/// </summary>
	public partial class MeasurementCharts : UserControl
	{

		public MeasurementCharts()
		{
			// Loads the XAML, creating the localization proxies and chart canvases.
			InitializeComponent();
		}
	}
}
