/*
 * Checks GDT 2.1 text handling in both directions using lines built as a three-digit length, a
 * four-digit field id, the content and CRLF. Request builds a full test request, by default of
 * record type 6302, and round-trips it through Windows-1252 as the practice software would.
 * NewTestRequestObject.TryParse must read that request and refuse other record types, empty text
 * or a line with a wrong length. TestDataTransferObject.ToMessage must produce lines whose
 * lengths, total size and field values match the GDT layout.
 */
using System;
using System.Linq;
using System.Text;
using GDTParser.V21;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class GdtTests
    {
        private static readonly Encoding Windows1252;

        static GdtTests()
        {
            // .NET Core does not have Windows-1252 until the code-pages provider is registered;
            // the static constructor does this once, before any test uses the encoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Windows1252 = Encoding.GetEncoding("Windows-1252");
        }

        private static string Line(string field, string content)
        {
            // The 9 is 3 length digits, 4 field digits and 2 for CRLF; for example "Müller" gives
            // 6 + 9 = 15, so the line is "0153101Müller". This counts characters, which equals
            // bytes only because each character here is one byte in Windows-1252.
            return (content.Length + 9).ToString("000") + field + content + "\r\n";
        }

        private static string Request(string recordType = "6302")
        {
            string text = Line("8000", recordType) + Line("8100", "00000") + Line("8315", "ABPI_20") + Line("8316", "PRAXIS01")
                + Line("9206", "3") + Line("9218", "02.10") + Line("3000", "4711") + Line("3101", "Müller") + Line("3102", "Jörg")
                + Line("3103", "24121958") + Line("3110", "1") + Line("3107", "Hauptstraße 5") + Line("3106", "10115 Berlin")
                + Line("8402", "ABI_MD") + Line("8410", "ABI01");
            // As the practice software writes it to disk, read back as the program reads it.
            return Windows1252.GetString(Windows1252.GetBytes(text));
        }

        [Fact]
        public void TestRequestIsParsed()
        {
            var request = new NewTestRequestObject();

            Assert.True(request.TryParse(Request()));
            Assert.Equal("6302", request.SentenceName);
            Assert.Equal("PRAXIS01", request.GDTSender);
            Assert.Equal("ABPI_20", request.GDTReceiver);
            Assert.Equal("02.10", request.GDTVersion);
            Assert.Equal("4711", request.PatientNumber);
            Assert.Equal("Müller", request.PatientName);
            Assert.Equal("Jörg", request.PatientFirstName);
            Assert.Equal(new DateTime(1958, 12, 24), request.PatientDateOfBirth);
            Assert.Equal("1", request.PatientSex);
            Assert.Equal("Hauptstraße 5", request.PatientStreet);
            Assert.Equal("10115 Berlin", request.PatientResidence);
            Assert.Equal("ABI01", request.TestId);
            Assert.Equal("ABI_MD", request.DeviceAndMethodSpecificField);
        }

        [Fact]
        public void TextWithoutARequestOrWithABrokenLineIsRefused()
        {
            Assert.False(new NewTestRequestObject().TryParse(Request("6310")));
            Assert.False(new NewTestRequestObject().TryParse(""));
            // Raising one line's length from 015 to 016 makes it disagree with the real line, and
            // the whole request must then be refused.
            Assert.False(new NewTestRequestObject().TryParse(Request().Replace("0153101Müller", "0163101Müller")));
        }

        [Fact]
        public void TransferRecordHasRightLengthsAndValues()
        {
            var transfer = new TestDataTransferObject
            {
                GDTSender = "ABPI20",
                GDTReceiver = "PRAXIS01",
                PatientNumber = "4711",
                PatientName = "Müller",
                TestName = "ABI01",
                TestStatus = "Final",
                ReadingDate = new DateTime(2024, 3, 5, 14, 7, 9),
                ReadingTime = new DateTime(2024, 3, 5, 14, 7, 9),
                FileFormat = "PDF",
                FileReference = @"C:\GDT\result.pdf",
            };
            transfer.FileAttributeList.Add("a1b2");

            string message = transfer.ToMessage();
            var lines = message.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

            Assert.EndsWith("\r\n", message);
            // Split removes the CRLF, so each line's length field must equal its Windows-1252 byte
            // count plus 2.
            Assert.All(lines, l => Assert.Equal(Windows1252.GetByteCount(l) + 2, int.Parse(l.Substring(0, 3))));
            // 013 is 3 length digits + 4 field digits for 8000 + 4 digits for 6310 + 2 for CRLF.
            Assert.Equal("01380006310", lines[0]);
            Assert.Equal("8100", lines[1].Substring(3, 4));
            // Field 8100 holds the byte size of the whole message, CRLFs included, counted in
            // Windows-1252, where ü is one byte.
            Assert.Equal(Windows1252.GetByteCount(message), int.Parse(lines[1].Substring(7)));

            // ToDictionary throws on a repeated field id, so this also requires each field to
            // appear only once.
            var fields = lines.ToDictionary(l => l.Substring(3, 4), l => l.Substring(7));
            Assert.Equal("PRAXIS01", fields["8315"]);
            Assert.Equal("ABPI20", fields["8316"]);
            Assert.Equal("3", fields["9206"]);
            Assert.Equal("Müller", fields["3101"]);
            Assert.Equal("ABI01", fields["8411"]);
            // The date is written ddMMyyyy and the time HHmmss.
            Assert.Equal("05032024", fields["8432"]);
            Assert.Equal("140709", fields["8439"]);
            Assert.Equal("a1b2", fields["6302"]);
            Assert.Equal(@"C:\GDT\result.pdf", fields["6305"]);
        }
    }
}
