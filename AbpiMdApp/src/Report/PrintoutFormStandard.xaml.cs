/*
 * Code-behind for the standard printout form. Its XAML binds to the control's Model property.
 * GetCopy creates another instance that points at the same view model, which is useful where each
 * use needs its own visual element.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report
{
	/// <summary>
	/// Interaction logic for PrintoutFormStandard.xaml
	/// </summary>
	public partial class PrintoutFormStandard : PrintoutFormBase
	{
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormStandard), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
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
			return new PrintoutFormStandard
			{
				Model = this.Model
			};
		}

		public PrintoutFormStandard()
		{
			// DataContext must be in place before InitializeComponent builds the bindings.
			DataContext = this;
			InitializeComponent();
		}
	}
}
