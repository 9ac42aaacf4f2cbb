using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report.Components
{
	/// <summary>
	/// Interaction logic for MeasurementMetadata.xaml
	/// </summary>
	public partial class MeasurementMetadata : UserControl
	{
		
		public MeasurementMetadata()
		{
			// Loads the XAML, creating the localization proxies and heart icon canvas.
			InitializeComponent();
		}
	}
}
