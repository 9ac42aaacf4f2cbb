using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace AbpiMdApp.Report
{
    /// <summary>
    /// A printout page: printed, or saved as a PDF page, from a copy laid out at the page's size.
    /// </summary>
    public abstract class PrintoutFormBase : UserControl, INotifyPropertyChanged
    {
        public const int PageWidth = 728;
        public const int PageHeight = 1104;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract PrintoutFormBase GetCopy();

        /// <summary>
        /// Asks for a printer and prints the form; the dialog, or null when it was cancelled.
        /// </summary>
        public PrintDialog Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            return Print(dialog);
        }

        /// <summary>
        /// Prints the form on the printer already chosen in the dialog.
        /// </summary>
        public PrintDialog Print(PrintDialog dialog)
        {
            dialog.PrintVisual(LaidOutCopy(), GetType().Name);
            return dialog;
        }

        /// <summary>
        /// Asks for a file (in path, named fileName) and writes the form there as a one-page PDF.
        /// </summary>
        public void PrintToPDF(string path, string fileName)
        {
            var dialog = new SaveFileDialog()
            {
                CheckPathExists = true,
                DefaultExt = ".pdf",
                Filter = "Adobe Acrobat File|*.pdf",
                FileName = fileName ?? ""
            };
            if (!string.IsNullOrEmpty(path))
            {
                dialog.InitialDirectory = path;
            }
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            try
            {
                var bitmap = new RenderTargetBitmap(PageWidth * 2, PageHeight * 2, 192, 192, PixelFormats.Pbgra32);
                bitmap.Render(LaidOutCopy());
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var image = new MemoryStream())
                {
                    encoder.Save(image);
                    DocumentGenerator.SaveImageAsPdfPage(image, PageWidth * 0.75, PageHeight * 0.75, dialog.FileName);
                }
            }
            catch (IOException ex)
            {
                App.Log.Error("Could not save the report.", ex);
                MessageBox.Show(Localization.Get("CouldNotSaveFile"));
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private PrintoutFormBase LaidOutCopy()
        {
            var copy = GetCopy();
            copy.Width = PageWidth;
            copy.Height = PageHeight;
            copy.Measure(new Size(PageWidth, PageHeight));
            copy.Arrange(new Rect(0, 0, PageWidth, PageHeight));
            copy.UpdateLayout();
            return copy;
        }
    }
}
