using System.Xml.Serialization;

namespace SentinelLDK
{
    /// <summary>
    /// One host_fingerprint element of a fingerprint file: the type and crc attributes and the
    /// print itself as the element's text.
    /// </summary>
    [XmlRoot("host_fingerprint")]
    public class host_fingerprint
    {
        [XmlAttribute]
        public string type { get; set; }
        [XmlAttribute]
        public string crc { get; set; }
        [XmlText]
        public string Value { get; set; }
        public host_fingerprint() { }
    }
}
