/*
 * Tests that MakePDF turns a job report's sheets into part barcode labels. BarcodeJob builds each
 * job in a new working folder from a label setting, two JPEGs and the given sheets, and returns
 * the job file's name. One test checks the labels written back into the job report and decodes the
 * name barcodes; the other checks that separate mode (type 0) merges parts across sheets and
 * writes its own report and PDF.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZXing;

namespace IxdaLin.Tests
{
    public class BarcodeLabelTests
    {
        /// <summary>
        /// Each label holds two items, the part name and the part name's barcode, each at its own x
        /// and y.
        /// </summary>
        private const string LabelSetting =
            "<setting><params><Xcount>2</Xcount><Ycount>5</Ycount></params><SummaryOly>0</SummaryOly>" +
            "<Label><item type=\"FW_PartName\" x=\"10\" y=\"5\"/><item type=\"FW_PartName_BarCode\" x=\"10\" y=\"25\"/></Label></setting>";

        private static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        /// <summary>
        /// reportType is written as barcode_report_type; the tests use "1" to keep labels in the
        /// job report and "0" for the separate report.
        /// </summary>
        private static string BarcodeJob(string reportType, params string[] sheets)
        {
            Reports.NewWorkingFolder();
            Reports.Jpeg("s1.jpg", Color.Navy);
            Reports.Jpeg("p.jpg", Color.Green);
            File.WriteAllText("label.xml", LabelSetting);
            Reports.JobReport("job.xml", "<barcode_report_file>label.xml</barcode_report_file><barcode_report_type>" + reportType + "</barcode_report_type>", sheets);
            return "job.xml";
        }

        [Fact]
        public void MakePDFDrawsALabelPerPartWhoseNameBarcodeReadsBack()
        {
            // PART-B's picture is missing; its label still gets its own name barcode.
            string job = BarcodeJob("1", Reports.Sheet("S1", "s1.jpg", Reports.Part("PART-A", 2, "p.jpg"), Reports.Part("PART-B", 1, "missing.jpg")));

            Assert.True(new ConvertXmlToPDF().MakePDF(job, false, true));

            string[] labels = Load(job).SelectNodes("/report/barcode_label/group_label/part_label/barcode").Cast<XmlNode>().Select(node => node.InnerText).ToArray();
            // Labels are numbered in part order, so PART-A gets 1 and PART-B gets 2, even though
            // PART-B's picture file does not exist.
            Assert.Equal(new[] { "job-PART-A1-barcode.jpg", "job-PART-B2-barcode.jpg" }, labels);
            Assert.All(labels, label => Assert.True(File.Exists(label)));
            BarcodeReader reader = new BarcodeReader();
            // The name barcodes carry a PRT infix beside the label's own barcode file.
            using (Bitmap nameA = new Bitmap("job-PART-A1-PRT-barcode.jpg"))
            using (Bitmap nameB = new Bitmap("job-PART-B2-PRT-barcode.jpg"))
            {
                Assert.Equal("PART-A", reader.Decode(nameA).Text);
                Assert.Equal("PART-B", reader.Decode(nameB).Text);
            }
        }

        [Fact]
        public void TheSamePartMergesAndSeparateModeWritesItsOwnReportAndPdf()
        {
            // The same part on two sheets gives one label, with a name label for each of the
            // 2 + 3 pieces; a name Code 39 can't carry still gets its label.
            string job = BarcodeJob("0", Reports.Sheet("S1", "s1.jpg", Reports.Part("PART-A", 2, "p.jpg")),
                                         Reports.Sheet("S2", "s1.jpg", Reports.Part("PART-A", 3, "p.jpg"), Reports.Part("부품", 1, "p.jpg")));

            Assert.True(new ConvertXmlToPDF().MakePDF(job, false, true));

            XmlDocument barcodeReport = Load("job-BarCode.xml");
            Assert.Equal(2, barcodeReport.SelectNodes("/report/barcode_label/group_label/part_label").Count);
            // PART-A's 2 pieces on S1 and 3 on S2 give 5 name items, all sharing one image.
            Assert.Equal(5, barcodeReport.SelectNodes("/report/barcode_label_name/group/item[@img='job-PART-A1-PRT-barcode.jpg']").Count);
            Assert.True(File.Exists("job-부품2-PRT-barcode.jpg"));
            Assert.Contains("/IMG0 Do", Reports.ValidPdf("job-BarCode.pdf"));

            XmlDocument report = Load(job);
            Assert.Equal("job-BarCode.xml", report.SelectSingleNode("/report/xml_barcode_report").InnerText);
            // In separate mode the job report only names the barcode report and keeps no labels
            // itself.
            Assert.Null(report.SelectSingleNode("/report/barcode_label"));
            Reports.ValidPdf("job.pdf");
        }
    }
}
