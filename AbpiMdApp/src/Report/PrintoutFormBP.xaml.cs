/*
 * Code-behind for the blood-pressure printout form, bound to itself and fed through the Model
 * dependency property. A copy is a fresh control that shares, not duplicates, the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp.Report
{
	/// <summary>
	/// Interaction logic for PrintoutFormBP.xaml
	/// </summary>
	public partial class PrintoutFormBP : PrintoutFormBase
	{
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PrintoutFormViewModel), typeof(PrintoutFormBP), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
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
			return new PrintoutFormBP
			{
				Model = this.Model
			};
		}
		public PrintoutFormBP()
		{
			// DataContext is set before the XAML loads so its bindings see Model.
			DataContext = this;
			InitializeComponent();
		}
	}
}
