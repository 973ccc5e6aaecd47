/*
 * Checks PDF output made through ConvertXmlToPDF.MakePDF and through PDFGenerator directly. Each
 * file goes through Reports.ValidPdf, which checks the cross-reference table, and is then searched
 * for the text-show operators the report writes, such as "(SHEET 1 : S1) Tj". The cases cover an
 * embedded JPEG, the stack-summary style chosen by the stylesheet name, an NC report whose barcode
 * spills onto a second page, the arithmetic of text-table wrapping, and two documents written one
 * after the other in one process.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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
            // IMG0 is the name under which the picture is drawn, and DCTDecode marks the stream as
            // JPEG data.
            Assert.Contains("/IMG0 Do", pdf);
            Assert.Contains("/Filter /DCTDecode", pdf);
            // The JPEG is read with the same encoding ValidPdf uses for the whole file, so the
            // picture's bytes must sit in the PDF unchanged.
            Assert.Contains(Encoding.GetEncoding(28591).GetString(File.ReadAllBytes("s1.jpg")), pdf);
        }

        [Fact]
        public void AnAllSheetReportKeepsItsPdfAndTheNextReportStillGetsItsStackingLayout()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("s1.jpg", Color.Navy);
            // A stacking layout name and no machine barcode.
            string sheet = Reports.Sheet("S1", "s1.jpg", Reports.Part("P1", 1, "s1.jpg")).Replace("</sht_info>", "<stk_layout_name>STK-1</stk_layout_name></sht_info>");
            Reports.JobReport("all.xml", "<stk_summary/>", sheet);
            // Only the stylesheet href and the stk_summary element differ between all.xml and
            // job.xml.
            File.WriteAllText("all.xml", File.ReadAllText("all.xml").Replace("ReportStyleSheet.xsl", "ReportStyleAllSheet.xsl"));
            Reports.JobReport("job.xml", "", sheet);

            ConvertXmlToPDF converter = new ConvertXmlToPDF();
            Assert.True(converter.MakePDF("all.xml", false, true));
            string pdf = Reports.ValidPdf("all.pdf");
            // The all-sheet style gives the stack summary page and leaves out the per-sheet
            // stacking layout page.
            Assert.Contains("(STACK SUMMARY REPORT) Tj", pdf);
            Assert.DoesNotContain("(STACKING LAYOUT REPORT) Tj", pdf);

            // The same converter is reused, and the layout page must come back, so the all-sheet
            // choice does not carry over to the next report.
            Assert.True(converter.MakePDF("job.xml", false, true));
            Assert.Contains("(STACKING LAYOUT REPORT) Tj", Reports.ValidPdf("job.pdf"));
        }

        [Fact]
        public void AnNcReportWhoseBarcodeGoesOnANewPageDrawsTheNextOperationOnThatPage()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("nc.jpg", Color.Black);
            // The comment wraps until the NC-file barcode no longer fits on the first page.
            File.WriteAllText("nc.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<?xml-stylesheet type=\"text/xsl\" href=\"NCReportStyleSheet.xsl\"?>\r\n" +
                "<report><report_date>2026-12-14</report_date><sheet_name>S1</sheet_name><n_params><units>mm</units><program>PRG</program>" +
                "<machine>LASER-3</machine><sht_comment>" + string.Concat(Enumerable.Repeat("WORD ", 820)) + "</sht_comment><ncfile_name>S1.nc</ncfile_name>" +
                "<ncfile_name_barcode>nc.jpg</ncfile_name_barcode><next_operation>BEND</next_operation></n_params><shts><pic>nc.jpg</pic></shts></report>");

            Assert.True(new ConvertXmlToPDF().MakePDF("nc.xml", false, false));

            string pdf = Reports.ValidPdf("nc.pdf");
            // The barcode stands at the top of the second page, and the next-operation row below it.
            Assert.Contains("40 752 cm\r\n/IMG0 Do", pdf);
            // Reads the y operand of the Td that places the NEXT OPERATION label, parsed with the
            // invariant culture so the decimal point reads the same on any machine.
            double y = double.Parse(Regex.Match(pdf, @"([\d.]+) Td\r\n\(NEXT OPERATION:\) Tj").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(y, 40, 752);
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

            // Five lines add up as two for each of the first two rows and one for the third, the
            // row built with false.
            Assert.Equal(5u, lines);
            TextAndTables measure = new TextAndTables(new PageSize());
            // A 60-point width holds 10 Courier characters at 6 points each: "AAAA BBBB" is 54
            // points, and adding " CCCC" would need 84, so the break falls at the space; the
            // unbroken 15 letters are cut after the tenth.
            Assert.Equal(new[] { "AAAA BBBB", "CCCC DDDD" }, measure.GetLines("AAAA BBBB CCCC DDDD", 10, "T4", 60));
            Assert.Equal(new[] { "ABCDEFGHIJ", "KLMNO" }, measure.GetLines("ABCDEFGHIJKLMNO", 10, "T4", 60));
            // Times-Roman's W is 0.944 of the size wide and its i 0.278.
            Assert.Single(measure.GetLines("iiii iiii iiii", 10, "T1", 40));
            // Twelve i's come to 12 × 2.78 = 33.36 points plus two spaces, under 40, so they fit
            // on one line; WWWW alone is 37.76, so a space and iiii after it pass 40 and the text
            // takes two lines.
            Assert.Equal(2, measure.GetLines("WWWW iiii", 10, "T1", 40).Length);
        }

        [Fact]
        public void ASecondDocumentInTheSameProcessIsValidToo()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("pic.jpg", Color.Green);
            // Each PDF comes from its own generator in the same process, and both must still have
            // a valid cross-reference table and their own text.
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
