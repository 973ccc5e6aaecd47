using System.Collections.Generic;
using System.Xml;

namespace IxdaLin
{
    static partial class PDFFromFWXML
    {
        /// <summary>
        /// Returns the paths of a multi-sheet job report's sheet reports, in sheet order. A job
        /// report's root has a job_name child, and each shts/sht_info names its sheet report by
        /// sht_name: the XML file of that name in the job report's folder. Any other report is a
        /// single sheet and gives an empty array.
        /// </summary>
        static string[] IsMultipleReportXML(string xmlFileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFileName);

            List<string> shtXMLFilePath = new List<string>();
            if (xmlDoc.DocumentElement.SelectSingleNode(@"./job_name") != null)
            {
                // The folder with its trailing backslash, taken as MakeNestJob takes it, so that
                // both resolve names alike.
                string strPath = xmlFileName.Substring(0, xmlFileName.LastIndexOf('\\') + 1);
                foreach (XmlNode xmlNode in xmlDoc.DocumentElement.SelectNodes(@"./shts/sht_info"))
                {
                    shtXMLFilePath.Add(strPath + GetChildNodeText(xmlNode, "sht_name") + ".xml");
                }
            }

            return shtXMLFilePath.ToArray();
        }
    }
}
