using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The report maker resolves a report's relative names against the working folder, which each
// test sets, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdaLin.Tests
{
    /// <summary>
    /// Small reports, pictures and PDF checks for the tests. Each test works in a new working
    /// folder of its own.
    /// </summary>
    static class Reports
    {
        public static string NewWorkingFolder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Environment.CurrentDirectory = folder;
            return folder;
        }

        public static void Jpeg(string file, Color color)
        {
            using (Bitmap bitmap = new Bitmap(60, 40))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(file, ImageFormat.Jpeg);
            }
        }

        public static string Part(string name, int quantity, string picture)
        {
            return "<prt_info><prt_name>" + name + ".prt</prt_name><wo_number>WO-1</wo_number><size>100x50</size><thickness>3</thickness>" +
                   "<quantity>" + quantity + "</quantity><due_date>2026-12-20</due_date><pic_info>" + picture + "</pic_info></prt_info>";
        }

        public static string Sheet(string name, string picture, params string[] parts)
        {
            return "<sht_info><sht_name>" + name + "</sht_name><prog>PRG-" + name + "</prog><mac>LASER-3</mac><sht_comment>-</sht_comment>" +
                   "<ncfile_name>" + name + ".nc</ncfile_name><prts>" + string.Concat(parts) + "</prts><pic>" + picture + "</pic></sht_info>";
        }

        /// <summary>
        /// A job report in the sheet-by-sheet style, with rootXml added under its root.
        /// </summary>
        public static void JobReport(string file, string rootXml, params string[] sheets)
        {
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<?xml-stylesheet type=\"text/xsl\" href=\"ReportStyleSheet.xsl\"?>\r\n" +
                "<report><report_date>2026-12-14</report_date><job_name>JOB-T</job_name>" + rootXml +
                "<n_params><units>mm</units><job_name>JOB-T</job_name></n_params><shts>" + string.Concat(sheets) + "</shts></report>");
        }

        /// <summary>
        /// Checks that the PDF's cross-reference table gives an offset for every object number
        /// up to its size and that each points at its object, and returns the file as text.
        /// </summary>
        public static string ValidPdf(string file)
        {
            string pdf = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(file));
            Assert.StartsWith("%PDF-1.5", pdf);
            Assert.EndsWith("%%EOF\r\n", pdf);

            int xref = int.Parse(Regex.Match(pdf, @"startxref\r\n(\d+)\r\n%%EOF\r\n$").Groups[1].Value);
            Match table = Regex.Match(pdf.Substring(xref), @"^xref\r\n0 (\d+)\r\n0000000000 65535 f\r\n");
            Assert.True(table.Success);
            int size = int.Parse(table.Groups[1].Value);
            Assert.Contains("/Size " + size + "/", pdf);
            for (int num = 1; num < size; num++)
            {
                string entry = pdf.Substring(xref + table.Length + (num - 1) * 20, 20);
                Assert.EndsWith(" 00000 n\r\n", entry);
                Assert.StartsWith(num + " 0 obj\r\n", pdf.Substring(int.Parse(entry.Substring(0, 10))));
            }
            return pdf;
        }
    }
}
