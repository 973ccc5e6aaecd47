/*
 * Sends a fingerprint file and a product key to a license server and stores what comes back. The
 * caller sets C2VFile and ProductKey, then awaits Activate, which checks the inputs and reads the
 * fingerprint. ActivateByProductKey then builds a JSON body from the fingerprint's
 * host_fingerprint entries and posts it. On success, the XML reply is cleaned up through
 * XmlExtension, its key ID and activation string are copied into properties, and files are written
 * beside the fingerprint file. The HttpClient lives as long as the object and is released by
 * Dispose.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Newtonsoft.Json;


namespace SentinelLDK
{ 
    /// <summary>
    /// For a server call, this carries the status, reason and body. For a failed local input check,
    /// only Success and ReasonPhrase are set, and StatusCode stays at its default of 0.
    /// </summary>
    public class ActivationResult
    {
        public bool Success { get; set; }
        public string Content { get; set; }
        public string ReasonPhrase { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public ActivationResult() { }
    }

    public class OfflineActivation : IDisposable
    {
        private  HttpClient client;
        private EmsProfile profile;
        public string C2VFile { get; set; }
        public string ProductKey { get; set; }
        public string KeyId { get; set; }
        public string V2C { get; set; }
        public string ActivationData { get; set; }
        public string V2CFile { get; set; }

        /// <summary>
        /// The field is overwritten on every ActivateByProductKey call, so it only holds the most
        /// recent request body.
        /// </summary>
        private string activationInput = string.Empty;

        /// <summary>
        /// Rejects any profile whose Redirect flag is false before the client is created, so every
        /// instance posts JSON to the redirect path.
        /// </summary>
        public OfflineActivation(EmsProfile emsProfile)
        {
            if (!emsProfile.Redirect)
            {
                 throw new NotSupportedException("Offline activation does not support direct EMS profile.  In EMS profile, set redirect=true.");
            }
            this.profile = emsProfile;
            client = new HttpClient();           
        }

        /// <summary>
        /// Appends the product key to the profile's base URL and posts the body. The whole response
        /// is read as a string whatever the status code, so error bodies are returned too. Network
        /// failures surface as exceptions from PostAsync rather than as a failed result.
        /// </summary>
        private async Task<ActivationResult> ActivateByProductKey(string fingerprint, string productKey)
        {
            string apiPath;

            //Construct API path
            if (profile.Redirect)
            {
                apiPath = profile.EmsServerUrl + "/ems/v76/ws/productKey/" + productKey + "/activation.ws";
            } else
            {
                apiPath = profile.EmsServerUrl + "/ems/v21/ws/productKey/" + productKey + "/activation.ws";
            }

            //Construct the HTTP POST's body
            //if redirect is enabled, the body should be a JSON message
            if (profile.Redirect)
            {
                // The fingerprint XML is reduced to its SL-AdminMode and SL-UserMode entries and
                // serialized with property names as JSON keys, such as
                // {"SLAdminModeHFPrint":...,"SLAdminModeCRC":...}. A missing entry serializes as
                // null.
                RedirectActivationData ra = RedirectActivationDataExtension.Parse(fingerprint);
                activationInput = new JavaScriptSerializer().Serialize(ra);
            } else
            {
                activationInput = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><activation xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"License.xsd\">" +
                                                 "<activationInput>" +
                                                   "<activationAttribute>" +
                                                     "<attributeValue><![CDATA[" + fingerprint + "]]></attributeValue>" +
                                                     "<attributeName>C2V</attributeName>" +
                                                   "</activationAttribute>" +
                                                    "<comments/>" +
                                                 "</activationInput>" +
                                               "</activation>";
            }

            HttpContent content;
            if (profile.Redirect)
            {
                content = new StringContent(activationInput, Encoding.UTF8, "application/json");
            } else
            {
                content = new StringContent(activationInput, Encoding.UTF8, "application/text");
            }

            //POST fingerprint string to the server
            HttpResponseMessage response = await client.PostAsync(apiPath, content);

            string body = await response.Content.ReadAsStringAsync();
                                   
            return new ActivationResult()
            {
                Success = response.IsSuccessStatusCode,
                ReasonPhrase = response.ReasonPhrase,
                StatusCode = response.StatusCode,
                Content = body
            };
        }

        /// <summary>
        /// The checks run in order, and each one returns a failed result without any network call:
        /// an empty key, a missing C2VFile (a null path also reports "not found"), then an empty
        /// file. Only a successful server response leads to parsing and file writes; any other
        /// response is returned unchanged.
        /// </summary>
        public async Task<ActivationResult> Activate()
        {
            XDocument doc;
            string dir;
            string outFile;

            if (string.IsNullOrEmpty(ProductKey))
            {
                return new ActivationResult()
                {
                    Success = false,
                    ReasonPhrase = "Invalid product key."
                };
            }

            if (!File.Exists(C2VFile))
            {
                return new ActivationResult()
                {
                    Success = false,
                    ReasonPhrase = C2VFile + " not found."
                };
            }

            string fingerprint = File.ReadAllText(C2VFile);
            if (string.IsNullOrEmpty(fingerprint))
            {
                return new ActivationResult()
                {
                    Success = false,
                    ReasonPhrase = C2VFile + " does not contain valid MAC ID info."
                };
            }

            ActivationResult result = await ActivateByProductKey(fingerprint, ProductKey);

            if (result.Success)
            {
                // The reply may carry escaped markup and an XML declaration, and both are stripped
                // before XDocument.Parse. Malformed XML still makes Parse throw out of Activate.
                string xmlContent = XmlExtension.RemoveXmlDeclaration(XmlExtension.RemoveURLEncoding(result.Content));
                // These are cleared first, so a reply that lacks these elements leaves them empty
                // rather than holding values from an earlier call.
                KeyId = string.Empty;
                ActivationData = string.Empty;

                doc = XDocument.Parse(xmlContent);
                if (doc != null)
                {
                    // The expected shape is activation/activationOutput containing protectionKeyId
                    // and an activationString that has child elements. Any missing level is
                    // skipped silently.
                    XElement root = doc.Element("activation");
                    if (root != null)
                    {
                        XElement activationOutput = root.Element("activationOutput");
                        if (activationOutput != null)
                        {
                            XElement protectionKeyId = activationOutput.Element("protectionKeyId");
                            if (protectionKeyId != null)
                            {
                                KeyId = protectionKeyId.Value;
                            }

                            XElement actStr = activationOutput.Element("activationString");
                            if (actStr !=null && actStr.HasElements)
                            {

                                // Takes the first child node of activationString as serialized XML
                                // text, which is exactly what goes into the .v2c file.
                                ActivationData = actStr.FirstNode.ToString();

                                XElement hasp_info = actStr.Element("hasp_info");
                                if (hasp_info != null)
                                {
                                    XElement v2c = hasp_info.Element("v2c");
                                    if (v2c != null)
                                    {
                                        V2C = v2c.Value;
                                    }
                                }
                            }
                        }
                    }
                }

                //Save activation data to .v2c file.
                dir = Path.GetDirectoryName(C2VFile);

                // The .v2c file is written only when a key ID was found. It goes beside the
                // fingerprint file, or into the current directory when C2VFile has no directory
                // part.
                if (!string.IsNullOrEmpty(KeyId))
                {
                    V2CFile = Path.Combine(dir, "activation.v2c");

                    if (File.Exists(V2CFile))
                    {
                        File.Delete(V2CFile);
                    }
                    File.WriteAllText(V2CFile, ActivationData);
                }

                //Save prod key used for activation
                outFile = Path.Combine(dir, "product-key.txt");
                // product-key.txt is rewritten on every successful activation, even when no key ID
                // came back.
                if (File.Exists(outFile))
                {
                    File.Delete(outFile);
                }
                File.WriteAllText(outFile, ProductKey);

                // The server's body, status and reason are not passed on; callers read KeyId,
                // ActivationData, V2C and V2CFile instead.
                return new ActivationResult()
                {
                    Success = true
                };

            } else
            {
                return result;
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
