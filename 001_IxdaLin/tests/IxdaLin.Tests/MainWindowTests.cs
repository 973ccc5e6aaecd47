/*
 * Tests the main window code: a new Form1 must load a 16 by 16 icon, and DeleteXmlJobFile, run
 * after MakePDF, must remove the report and the pictures it names while the PDF and an unrelated
 * file stay.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace IxdaLin.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowOpensWithTheIconFromItsResources()
        {
            using (Form1 form = new Form1())
            {
                Assert.Equal(new Size(16, 16), form.Icon.Size);
            }
        }

        [Fact]
        public void DeleteXmlJobFileRemovesTheReportAndItsPicturesAndKeepsThePdf()
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("s1.jpg", Color.Navy);
            Reports.Jpeg("p1.jpg", Color.Green);
            File.WriteAllText("other.txt", "not named by the report");
            Reports.JobReport("job.xml", "", Reports.Sheet("S1", "s1.jpg", Reports.Part("P1", 1, "p1.jpg")));

            ConvertXmlToPDF converter = new ConvertXmlToPDF();
            Assert.True(converter.MakePDF("job.xml", false, true));
            converter.DeleteXmlJobFile("job.xml", false);

            // The bare names are sorted because Directory.GetFiles promises no order.
            Assert.Equal(new[] { "job.pdf", "other.txt" }, Directory.GetFiles(".").Select(Path.GetFileName).OrderBy(name => name));
        }
    }
}
