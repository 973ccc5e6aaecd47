/*
 * Reads a string whose root element is hasp_info and deserializes each host_fingerprint child
 * separately through XmlExtension.Parse, returning them in document order. Any other root name
 * gives an empty list.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SentinelLDK;

public static class host_fingerprint_extension
{
    public static List<host_fingerprint> Parse(string xml)
    {
        List<host_fingerprint> hfps = new List<host_fingerprint>();

        XDocument doc = XDocument.Parse(xml);
        if (doc != null)
        {
            XElement xeHaspInfo = doc.Element("hasp_info");
            if (xeHaspInfo != null)
            {
                foreach (XElement xe in xeHaspInfo.Elements("host_fingerprint"))
                {
                    // A child that XmlSerializer cannot map throws InvalidOperationException and
                    // aborts the whole parse.
                    host_fingerprint hfp = XmlExtension.Parse<host_fingerprint>(xe.ToString());
                    if (hfp != null)
                    {
                        hfps.Add(hfp);
                    }
                }               
            }
        }

        return hfps;
    }
}
