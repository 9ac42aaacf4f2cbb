/*
 * Code-behind for a printable form page whose bindings resolve against the control itself,
 * reaching report data through its Model dependency property. GetCopy makes a new page that shares
 * the same view model instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report
{
	/// <summary>
	/// Interaction logic for PrintoutFormAdvanced_Page1.xaml
	/// </summary>
	public partial class PrintoutFormAdvanced_Page1 : PrintoutFormBase
	{
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormAdvanced_Page1), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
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
			return new PrintoutFormAdvanced_Page1
			{
				Model = this.Model                
			};
		}
		public PrintoutFormAdvanced_Page1()
		{
			// DataContext is set before InitializeComponent so bindings created while loading the
			// XAML already point at this control.
			DataContext = this;
			InitializeComponent();
		}
	}
}
