/*
 * Drives PDFFromFWXML.MakePDFFromFWXML with hand-built job and sheet XML in a fresh working
 * folder. SheetReport writes one sheet's XML file and its picture, and JobReport writes job.xml
 * naming sheets by sht_name, each set up with a NAME.xml beside it. The tests check that sheets
 * keep their order in the combined PDF, that passing true as the second argument leaves only the
 * PDF in the folder, that a long tool list still reaches its last row, and that a job naming a
 * sheet with no file gives false and no PDF.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace IxdaLin.Tests
{
    public class PDFFromFWXMLTests
    {
        /// <summary>
        /// Writes NAME.xml as a one-sheet report with a single part and a full n_params block, but
        /// draws only the sheet picture, so the caller makes the part picture beforehand or passes
        /// the sheet picture again.
        /// </summary>
        private static void SheetReport(string name, string picture, string partPicture)
        {
            File.WriteAllText(name + ".xml",
                "<report><sheet_name>" + name + "</sheet_name><n_params><units>mm</units><sheet_name>" + name + "</sheet_name>" +
                "<program>PRG</program><machine>LASER-3</machine><sht_size>2500 x 1250</sht_size><utilization>70%</utilization>" +
                "<materialGroup>Steel</materialGroup><material>S235</material><totalarea>1</totalarea><partarea>1</partarea>" +
                "<thickness>3</thickness><cutarea>1</cutarea></n_params><shts><pic>" + picture + "</pic><prts>" +
                "<prt_info><prt_name>P1</prt_name><quantity>1</quantity><pic_info>" + partPicture + "</pic_info></prt_info></prts></shts></report>");
            Reports.Jpeg(picture, Color.Navy);
        }

        /// <summary>
        /// Writes job.xml with one sht_info per name, each pointing at NAME.jpg and sharing
        /// part.jpg, and total_shts is the number of names, 2 for S1 and S2.
        /// </summary>
        private static void JobReport(params string[] sheets)
        {
            string sheetInfos = "";
            foreach (string sheet in sheets)
            {
                sheetInfos += "<sht_info><sht_name>" + sheet + "</sht_name><pic>" + sheet + ".jpg</pic>" +
                              "<pic_group><pics><pic_info>part.jpg</pic_info></pics></pic_group></sht_info>";
            }
            File.WriteAllText("job.xml",
                "<report><job_name>J1</job_name><n_params><units>mm</units><total_shts>" + sheets.Length + "</total_shts>" +
                "<dis_bet_prts>5</dis_bet_prts><conn_dis>3</conn_dis><prts_total><total_prts>P1 x 2</total_prts></prts_total></n_params>" +
                "<shts>" + sheetInfos + "</shts></report>");
        }

        [Fact]
        public void AMultiSheetJobBecomesOnePdfAndItsInputsAreDeleted()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("part.jpg", Color.Green);
            SheetReport("S1", "S1.jpg", "part.jpg");
            SheetReport("S2", "S2.jpg", "part.jpg");
            JobReport("S1", "S2");

            // With true as the second argument, the test then expects job.xml, S1.xml, S2.xml and
            // all three pictures to be gone.
            Assert.True(PDFFromFWXML.MakePDFFromFWXML("job.xml", true, false));

            string pdf = Reports.ValidPdf("job.pdf");
            Assert.Contains("(JOB NAME: J1) Tj", pdf);
            // Sheet 1's title must come before sheet 2's, so the PDF keeps the order job.xml lists
            // the sheets in.
            Assert.True(pdf.IndexOf("(SHEET 1 : S1) Tj") < pdf.IndexOf("(SHEET 2 : S2) Tj"));
            // Both sides use full paths, because GetFiles on a full path returns full paths.
            Assert.Equal(new[] { Path.GetFullPath("job.pdf") }, Directory.GetFiles(Path.GetFullPath(".")));
        }

        [Fact]
        public void ASingleSheetGivesItsOwnPdfAndAMissingSheetGivesNone()
        {
            Reports.NewWorkingFolder();
            // The sheet picture doubles as the part picture, so this test needs only one JPEG.
            SheetReport("S1", "S1.jpg", "S1.jpg");
            // Tool rows without an angle column, enough of them to go on over a new page.
            string tools = "";
            for (int station = 1; station <= 80; station++)
            {
                tools += "<tool_info><station>T" + station + "</station><tool_type>RO</tool_type><tool_size>5</tool_size><tool_count>1</tool_count></tool_info>";
            }
            // The tool rows are spliced into the file SheetReport wrote, just before the closing
            // shts tag.
            File.WriteAllText("S1.xml", File.ReadAllText("S1.xml").Replace("</shts>", tools + "</shts>"));
            Assert.True(PDFFromFWXML.MakePDFFromFWXML("S1.xml", false, false));
            string pdf = Reports.ValidPdf("S1.pdf");
            Assert.Contains("(SHEET NAME: S1) Tj", pdf);
            // T80 is the last row, so it shows only if the table carried on past the first page.
            Assert.Contains("(T80) Tj", pdf);

            // S1.xml is still on disk from the call above, but S3 has no file at all.
            JobReport("S1", "S3");
            Assert.False(PDFFromFWXML.MakePDFFromFWXML("job.xml", false, false));
            // A failed job must leave no partial PDF behind.
            Assert.False(File.Exists("job.pdf"));
        }
    }
}
