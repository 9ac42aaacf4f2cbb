// Stand-in for PdfSharp.Xps (not served): converts one fixed document of an XPS package to PDF, each fixed page
// rendered with WPF and written as a page with the served PDFsharp.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        private XpsDocument(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public static XpsDocument Open(Stream stream)
        {
            return new XpsDocument(stream);
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Writes the docIndex-th fixed document of the package to pdfFilename, one PDF page per fixed page.
        /// </summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            xpsDocument.Stream.Position = 0;
            var uri = new Uri("memorystream://" + Guid.NewGuid().ToString("N") + ".xps");
            using (Package package = Package.Open(xpsDocument.Stream, FileMode.Open, FileAccess.Read))
            {
                PackageStore.AddPackage(uri, package);
                try
                {
                    using (var xps = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.Normal, uri.AbsoluteUri))
                    using (var pdf = new PdfDocument())
                    {
                        FixedDocument document = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false);
                        foreach (PageContent content in document.Pages)
                        {
                            FixedPage page = content.GetPageRoot(false);
                            var size = new Size(page.Width, page.Height);
                            page.Measure(size);
                            page.Arrange(new Rect(size));
                            page.UpdateLayout();

                            // Each page becomes a bitmap at twice WPF's 96 dpi, so the PDF holds
                            // pictures with no selectable text or vector shapes. PdfSharp.Xps, by
                            // contrast, writes the XPS content as PDF drawing operations.
                            var bitmap = new RenderTargetBitmap((int)(size.Width * 2), (int)(size.Height * 2), 192, 192, PixelFormats.Pbgra32);
                            bitmap.Render(page);
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));
                            using (var image = new MemoryStream())
                            {
                                encoder.Save(image);
                                image.Position = 0;
                                PdfPage pdfPage = pdf.AddPage();
                                pdfPage.Width = XUnit.FromPoint(size.Width * 0.75);
                                pdfPage.Height = XUnit.FromPoint(size.Height * 0.75);
                                using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                                {
                                    graphics.DrawImage(XImage.FromStream(image), 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                                }
                            }
                        }
                        pdf.Save(pdfFilename);
                    }
                }
                finally
                {
                    PackageStore.RemovePackage(uri);
                }
            }
        }
    }
}
