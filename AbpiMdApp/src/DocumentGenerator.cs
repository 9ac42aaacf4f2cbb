/*
 * Renders a DocumentViewModel onto one A4 page measured in points. For a PDF, DrawPage paints a
 * 150 dpi bitmap, which is encoded as PNG and stretched over a single PDF page, so the PDF's text
 * is part of an image. For printing, the same DrawPage runs inside the PrintPage handler on the
 * printer's Graphics. DrawPage lays content out from top to bottom with a running y offset and
 * picks the brachial or the ABI layout from the model's runtime type.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace AbpiMdApp
{
    /// <summary>
    /// The quick document: one A4 page, drawn by DrawPage, saved as a PDF page or sent to a printer.
    /// </summary>
    public static class DocumentGenerator
    {
        /// <summary>
        /// A4 in points of 1/72 inch; every drawing coordinate in DrawPage uses this unit.
        /// </summary>
        private const float PageWidth = 595;
        private const float PageHeight = 842;
        private const float Margin = 40;
        private const int Dpi = 150;

        public static void SavePdf(DocumentViewModel model, string fileName)
        {
            // Pixel size is points / 72 × Dpi, truncated: 595 / 72 × 150 ≈ 1239.6 gives 1239 wide,
            // and 842 / 72 × 150 ≈ 1754.2 gives 1754 high.
            using (var bitmap = new Bitmap((int)(PageWidth / 72 * Dpi), (int)(PageHeight / 72 * Dpi)))
            using (var image = new MemoryStream())
            {
                // With this resolution, GraphicsUnit.Point in DrawPage maps to 150 / 72 pixels per
                // point, so the 595 × 842 point layout fills the bitmap.
                bitmap.SetResolution(Dpi, Dpi);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // A new bitmap starts transparent; clearing gives the PNG a white page
                    // background.
                    graphics.Clear(Color.White);
                    DrawPage(graphics, model);
                }
                bitmap.Save(image, ImageFormat.Png);
                SaveImageAsPdfPage(image, PageWidth, PageHeight, fileName);
            }
        }

        /// <summary>
        /// Writes a one-page PDF (width and height in points) filled by the image.
        /// </summary>
        internal static void SaveImageAsPdfPage(Stream image, double width, double height, string fileName)
        {
            // The caller has just written the PNG into this stream, which leaves its position at
            // the end; reading starts from the beginning.
            image.Position = 0;
            using (var document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(width);
                page.Height = XUnit.FromPoint(height);
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    // The image is drawn at the full page size, so any difference in aspect ratio
                    // stretches it rather than leaving borders.
                    graphics.DrawImage(XImage.FromStream(image), 0, 0, width, height);
                }
                document.Save(fileName);
            }
        }

        public static void PrintDocument(DocumentViewModel model, PrinterSettings printerSettings)
        {
            using (var document = new System.Drawing.Printing.PrintDocument() { PrinterSettings = printerSettings })
            {
                document.PrintPage += (s, e) =>
                {
                    DrawPage(e.Graphics, model);
                    // This ends the print job after the one page.
                    e.HasMorePages = false;
                };
                document.Print();
            }
        }

        /// <summary>
        /// Draws the page in points: institution and logo, patient, physician, description, the pressures, ABI, heart rate,
        /// PWV when present, and the chart images.
        /// </summary>
        private static void DrawPage(Graphics graphics, DocumentViewModel model)
        {
            // Working in points makes the same coordinates fit both the 150 dpi bitmap and any
            // printer resolution.
            graphics.PageUnit = GraphicsUnit.Point;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            using (var title = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Point))
            using (var bold = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point))
            using (var text = new Font("Arial", 10, GraphicsUnit.Point))
            {
                float y = Margin;
                // Draws wrapped text at the current y within the width left before the right
                // margin, then moves y down by the measured height plus 2 points; null or blank
                // text draws nothing and keeps y, so missing fields leave no gaps.
                void Line(string value, Font font, float x = Margin)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        graphics.DrawString(value, font, Brushes.Black, new RectangleF(x, y, PageWidth - x - Margin, 200));
                        y += graphics.MeasureString(value, font, (int)(PageWidth - x - Margin)).Height + 2;
                    }
                }

                // A null Logo makes File.Exists false, so the program's own logo is used whenever
                // the institution's file is missing.
                string logo = File.Exists(model.Institution?.Logo) ? model.Institution.Logo : model.LogoAbpi;
                if (File.Exists(logo))
                {
                    using (Image image = Image.FromFile(logo))
                    {
                        float height = 50;
                        // Scales the logo to 50 points high while keeping its aspect ratio and
                        // aligns it to the right margin; a 200 × 100 image becomes 100 points wide
                        // and starts at x = 595 − 40 − 100 = 455.
                        graphics.DrawImage(image, PageWidth - Margin - height * image.Width / image.Height, Margin, height * image.Width / image.Height, height);
                    }
                }

                // An empty institution gives null fields, which Line skips, so no institution
                // header text is drawn.
                InstitutionData institution = model.Institution ?? new InstitutionData();
                Line(institution.Title, bold);
                Line(string.Join(", ", new[] { institution.Address1, institution.Address2, institution.Address3 }.Where(a => !string.IsNullOrWhiteSpace(a))), text);
                Line(string.Join("   ", new[] { institution.Phone, institution.Fax, institution.Email, institution.Web }.Where(a => !string.IsNullOrWhiteSpace(a))), text);
                // The logo spans y = 40 to 90, so the title starts at y = 100 or lower and never
                // runs into it.
                y = Math.Max(y, Margin + 60);

                // The model's runtime type chooses the layout: a brachial document gets the blood
                // pressure title and single-site values, and any other model gets the ABI title
                // and three sites.
                var brachial = model as DocumentBrachialViewModel;
                Line(brachial == null ? Localization.Reports.Get("ABILong") : Localization.Reports.Get("BloodPressure"), title);
                y += 6;

                PatientData patient = model.Patient ?? new PatientData();
                Line(Localization.Get("PatientDetails"), bold);
                Line((patient.FirstName + " " + patient.LastName).Trim(), text);
                Line(string.Join(", ", new[] { patient.Address1, patient.Address2, patient.Address3 }.Where(a => !string.IsNullOrWhiteSpace(a))), text);
                Line(patient.DateOfBirth?.ToString("d", CultureInfo.CurrentCulture), text);
                // Unlike the other lines, this one is drawn even when no physician is set, because
                // its label is never blank.
                Line(Localization.Get("Physician") + ": " + model.Physician, text);
                Line(model.Description, text);
                y += 6;

                string[] images;
                if (brachial != null)
                {
                    var results = brachial.Measurement;
                    Line(Localization.Get("Date") + ": " + results.Timestamp.ToString("g", CultureInfo.CurrentCulture), text);
                    Line(Localization.Get("SystolicPressure") + ": " + results.SysPressureMeasurement, text);
                    Line(Localization.Get("DiastolicPressure") + ": " + results.DiaPressureMeasurement, text);
                    Line(Localization.Get("MeanPressure") + ": " + results.MeanPressureMeasurement, text);
                    Line(Localization.Get("HeartRate") + ": " + results.HeartRate, text);
                    // The brachial results supply one chart path, which becomes a one-element list
                    // for the image row below.
                    images = new[] { results.ChartImages };
                }
                else
                {
                    var results = model.Measurement;
                    Line(Localization.Get("Date") + ": " + results.Timestamp.ToString("g", CultureInfo.CurrentCulture), text);
                    // Sites follow the order of the pressure arrays; ElementAtOrDefault returns
                    // null past an array's end, so a short array prints blank values instead of
                    // throwing.
                    string[] sites = { Localization.Get("Arm"), Localization.Get("LeftAnkle"), Localization.Get("RightAnkle") };
                    Line(Localization.Get("SystolicPressure") + " / " + Localization.Get("DiastolicPressure") + " / " + Localization.Get("MeanPressure"), bold);
                    for (int i = 0; i < sites.Length; i++)
                    {
                        Line(sites[i] + ": " + results.SysPressureMeasurement.ElementAtOrDefault(i) + " / " + results.DiaPressureMeasurement.ElementAtOrDefault(i) + " / " + results.MeanPressureMeasurement.ElementAtOrDefault(i), text);
                    }
                    Line(Localization.Get("LeftAbpi") + ": " + results.LeftABPI, text);
                    Line(Localization.Get("RightAbpi") + ": " + results.RightABPI, text);
                    Line(Localization.Get("HeartRate") + ": " + results.HeartRate, text);
                    // The PWV lines appear only when a value exists, and use invariant two-decimal
                    // format, so 7.456 prints as "7.46" in every culture.
                    if (model.cfPWV.HasValue)
                    {
                        Line(Localization.Get("PWVEstimatedcfPWV") + ": " + model.cfPWV.Value.ToString("N2", invariant), text);
                    }
                    if (model.baPWV.HasValue)
                    {
                        Line(Localization.Get("PWVbaPWV") + ": " + model.baPWV.Value.ToString("N2", invariant), text);
                    }
                    images = results.ChartImages ?? new string[0];
                }

                y += 10;
                // Paths whose files are missing are dropped before the width is split, so the
                // remaining images share the row; three images get (595 − 80) / 3 ≈ 171.7 points
                // each, and Math.Max avoids dividing by zero when there are none.
                images = images.Where(File.Exists).ToArray();
                float width = (PageWidth - 2 * Margin) / Math.Max(1, images.Length);
                for (int i = 0; i < images.Length; i++)
                {
                    using (Image image = Image.FromFile(images[i]))
                    {
                        // The height is the column width scaled by the image's aspect ratio,
                        // capped by the space left above the bottom margin; the width is then
                        // derived from that height, so a capped image narrows instead of
                        // distorting. A 400 × 300 image in a 171.7 point column is about 128.8
                        // points high.
                        float height = Math.Min(width * image.Height / image.Width, PageHeight - Margin - y);
                        graphics.DrawImage(image, Margin + i * width, y, height * image.Width / image.Height, height);
                    }
                }
            }
        }
    }
}
