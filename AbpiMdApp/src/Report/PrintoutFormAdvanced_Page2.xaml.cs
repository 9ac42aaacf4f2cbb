/*
 * Code-behind for the second advanced form page. Bindings resolve against the control and read the
 * report through Model. GetCopy returns a new page bound to the same view model object.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report
{
	/// <summary>
	/// Interaction logic for PrintoutFormAdvanced_Page2.xaml
	/// </summary>
	public partial class PrintoutFormAdvanced_Page2 : PrintoutFormBase
	{
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormAdvanced_Page2), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public PrintoutFormViewModel Model
		{
			get
			{
				return (PrintoutFormViewModel)GetValue(ModelProperty);
			}
			set
			{
				SetValue(ModelProperty, value);
			}
		}
		public override PrintoutFormBase GetCopy()
		{
			return new PrintoutFormAdvanced_Page2()
			{
				Model = this.Model
			};
		}
		public PrintoutFormAdvanced_Page2()
		{
			// DataContext is assigned first so that bindings created during InitializeComponent
			// resolve against this page.
			DataContext = this;
			InitializeComponent();
		}
	}
}
