// Stand-in for OxyPlot.Wpf (not served; a renderer): a plain Plot control that shows its PlotModel as a picture drawn
// by the served OxyPlot.SkiaSharp PngExporter, redrawn when the model is invalidated or the control resized.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class Plot : Image, IPlotView
    {
        private PlotModel model;

        public Plot()
        {
            Stretch = System.Windows.Media.Stretch.Fill;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        public PlotModel Model
        {
            get { return model; }
            set
            {
                ((IPlotModel)model)?.AttachPlotView(null);
                model = value;
                ((IPlotModel)model)?.AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;

        Model IView.ActualModel => model;

        public IPlotController ActualController { get; } = new PlotController();

        IController IView.ActualController => ActualController;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Writes the model as a PNG of the given size on the given background.
        /// </summary>
        public void SaveBitmap(string fileName, int width, int height, OxyColor background)
        {
            OxyColor previous = model.Background;
            model.Background = background;
            try
            {
                using (var file = File.Create(fileName))
                {
                    new PngExporter() { Width = width, Height = height }.Export(model, file);
                }
            }
            finally
            {
                model.Background = previous;
            }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => InvalidatePlot(updateData));
                return;
            }
            if (model == null || ActualWidth < 1 || ActualHeight < 1)
            {
                Source = null;
                return;
            }
            var image = new BitmapImage();
            using (var png = new MemoryStream())
            {
                new PngExporter() { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(model, png);
                png.Position = 0;
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = png;
                image.EndInit();
            }
            Source = image;
        }

        /// <summary>
        /// These six view methods do nothing in this stub, so no tracker, zoom rectangle, clipboard
        /// text or cursor change ever appears. OxyPlot.Wpf's Plot, by contrast, shows the tracker
        /// and zoom rectangle, copies text to the clipboard and sets the cursor.
        /// </summary>
        public void HideTracker()
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetClipboardText(string text)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
