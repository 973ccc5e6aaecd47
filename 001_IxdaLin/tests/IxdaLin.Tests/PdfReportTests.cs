using System.Drawing;
using System.IO;
using System.Text;
using PDFLibrary;
using Xunit;

namespace IxdaLin.Tests
{
    public class PdfReportTests
    {
        [Fact]
        public void MakePDFWritesAValidPdfWithTheReportsTextAndPicture()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("s1.jpg", Color.Navy);
            Reports.JobReport("job.xml", "", Reports.Sheet("S1", "s1.jpg", Reports.Part("P1", 2, "s1.jpg")));

            Assert.True(new ConvertXmlToPDF().MakePDF("job.xml", false, true));

            string pdf = Reports.ValidPdf("job.pdf");
            Assert.Contains("(NEST JOB NAME: JOB-T) Tj", pdf);
            Assert.Contains("(SHEET 1 : S1) Tj", pdf);
            Assert.Contains("(PART NAME: P1.prt) Tj", pdf);
            Assert.Contains("/IMG0 Do", pdf);
            Assert.Contains("/Filter /DCTDecode", pdf);
            Assert.Contains(Encoding.GetEncoding(28591).GetString(File.ReadAllBytes("s1.jpg")), pdf);
        }

        [Fact]
        public void AddTextTableReturnsTheLinesOfItsWrappedRows()
        {
            Reports.NewWorkingFolder();
            PDFGenerator generator = new PDFGenerator("table.pdf");
            generator.AddPage(612, 792, 10, 10, 10, 10);
            Align[] aligns = { Align.LeftAlign, Align.LeftAlign };

            // Courier is 6 points a character at size 10, so the 66-point column less its padding
            // of 3 on each side holds 10 characters.
            uint lines = generator.AddTextTable(1, 40, 100, Color.White, Color.Black, 10, new TableParams(2, 12, 40, 66), "TABLE", Align.LeftAlign, "T3",
                new TextTableRow(true, 10, "T4", aligns, "1", "AAAA BBBB CCCC DDDD"),
                new TextTableRow(true, 10, "T4", aligns, "2", "ABCDEFGHIJKLMNO"),
                new TextTableRow(false, 10, "T4", aligns, "3", "AAAA BBBB CCCC DDDD"));

            Assert.Equal(5u, lines);
            TextAndTables measure = new TextAndTables(new PageSize());
            Assert.Equal(new[] { "AAAA BBBB", "CCCC DDDD" }, measure.GetLines("AAAA BBBB CCCC DDDD", 10, "T4", 60));
            Assert.Equal(new[] { "ABCDEFGHIJ", "KLMNO" }, measure.GetLines("ABCDEFGHIJKLMNO", 10, "T4", 60));
            // Times-Roman's W is 0.944 of the size wide and its i 0.278.
            Assert.Single(measure.GetLines("iiii iiii iiii", 10, "T1", 40));
            Assert.Equal(2, measure.GetLines("WWWW iiii", 10, "T1", 40).Length);
        }

        [Fact]
        public void ASecondDocumentInTheSameProcessIsValidToo()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("pic.jpg", Color.Green);
            foreach (string file in new[] { "first.pdf", "second.pdf" })
            {
                PDFGenerator generator = new PDFGenerator(file);
                generator.AddPage(612, 792, 10, 10, 10, 10);
                generator.AddText(1, 40, 60, Color.White, Color.Black, 10, file, Align.LeftAlign, "T1");
                generator.AddImage(1, "pic.jpg", 40, 200, 60, 40);
                Assert.True(generator.OutputPDF());
            }

            Assert.Contains("(first.pdf) Tj", Reports.ValidPdf("first.pdf"));
            Assert.Contains("(second.pdf) Tj", Reports.ValidPdf("second.pdf"));
        }
    }
}
