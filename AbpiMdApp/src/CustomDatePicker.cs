/*
 * A DatePicker whose watermark shows a configurable label followed by a fixed day/month/year
 * format hint. Once its template is applied, the disabled overlay is collapsed and the drop-down
 * button loses its minimum width. The watermark is written both in OnApplyTemplate and whenever
 * WatermarkText changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AbpiMdApp
{
    public class CustomDatePicker : DatePicker
    {
        // Using a DependencyProperty as the backing store for WatermarkText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(CustomDatePicker), new PropertyMetadata(Localization.Get("GDTDateOfBirth"), OnWatermarkPropertyChanged));

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        /// <summary>
        /// A change that arrives before the template is applied finds no PART_TextBox and is
        /// skipped; OnApplyTemplate later writes the current value.
        /// </summary>
        private static void OnWatermarkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = d as CustomDatePicker;
            if(picker != null)
            {
                var textBox = picker.GetTemplateChild("PART_TextBox") as DatePickerTextBox;
                if(textBox != null)
                {
                    string dateformat = "dd/MM/yyyy";
                    var watermark = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
                    // With a value of "Birth date" the watermark reads "Birth date (dd/MM/yyyy)";
                    // a null value leaves just " (dd/MM/yyyy)".
                    watermark.Content = e.NewValue?.ToString() + " (" + dateformat + ")";
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            var textBox = this.GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            // The text box's own template must be applied before FindName can locate
            // PART_Watermark inside it.
            textBox.ApplyTemplate();

            string dateformat = "dd/MM/yyyy";
            var watermark = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
            watermark.Content = WatermarkText + " (" + dateformat + ")";
            
            // The parts are read after base.OnApplyTemplate so that the template children exist.
            var disabledVisual = this.GetTemplateChild("PART_DisabledVisual") as Grid;
            disabledVisual.ApplyTemplate();
            disabledVisual.Visibility = Visibility.Collapsed;

            var button = this.GetTemplateChild("PART_Button") as Button;
            button.ApplyTemplate();
            button.MinWidth = 0;

        }


    }
}
