/*
 * Turns a fingerprint XML string into the four-field object that becomes the JSON request body.
 * host_fingerprint_extension.Parse supplies the entries. The first entry of type SL-AdminMode and
 * the first of type SL-UserMode each fill one value-and-crc pair.
 */
using System.Collections.Generic;
using System.Linq;
using SentinelLDK;

namespace SentinelLDK
{
    public class RedirectActivationData
    {
        public string SLAdminModeHFPrint { get; set; }
        public string SLAdminModeCRC { get; set; }
        public string SLUserModeHFPrint { get; set; }
        public string SLUserModeCRC { get; set; }
        public RedirectActivationData(){}
    }

    public static class RedirectActivationDataExtension
    {
        public static RedirectActivationData Parse(string xmlstr)
        {
            List<host_fingerprint> hfps = host_fingerprint_extension.Parse(xmlstr);
            RedirectActivationData ra = new RedirectActivationData();

            // The type comparison is exact and case-sensitive. Later entries of the same type are
            // ignored, and when no entry matches, both properties of that pair stay null.
            host_fingerprint hfp = hfps.FirstOrDefault(x => x.type == "SL-AdminMode");
           
            if (hfp != null) {
                ra.SLAdminModeHFPrint = hfp.Value;
                ra.SLAdminModeCRC = hfp.crc;
            }

            hfp = hfps.FirstOrDefault(x => x.type == "SL-UserMode");
            if (hfp != null)
            {
                ra.SLUserModeHFPrint = hfp.Value;
                ra.SLUserModeCRC = hfp.crc;
            }

            return ra;
        }
    }
}
