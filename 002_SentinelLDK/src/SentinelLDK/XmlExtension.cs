/*
 * Provides XmlSerializer round trips between objects, strings and files, plus plain text clean-up
 * of XML strings. Read and SaveTo share one retry scheme. A retries value of zero or less means a
 * single attempt with no wait. A positive value means that many attempts, with a waitInterval
 * sleep after each IOException, and running out of attempts throws TimeoutException.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;


namespace SentinelLDK
{
    public static class XmlExtension
    {
        public static string ToXML<T>(this T o) where T : new()
        {
            string xmlstr;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
        
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, o);
                stream.Flush();
                // After Serialize the stream sits at its end, so without this rewind ReadToEnd
                // would return an empty string.
                stream.Position = 0;

                var reader = new StreamReader(stream);
                xmlstr = reader.ReadToEnd();               
            }

            return xmlstr;
        }

        public static T Read<T>(string file, int retries = 0, int waitInterval = 250) where T: new()
        {
            if (File.Exists(file))
            {
                // For example, retries 3 with waitInterval 250 gives at most three tries and up to
                // 750 ms of sleeping before TimeoutException.
                int fileAccessRetries = retries > 0 ? retries : 1;
                for (int idx = 0; idx < fileAccessRetries; idx++)
                {
                    try
                    {
                        T loaded;
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        using (StreamReader reader = new StreamReader(file))
                        {
                            loaded = (T)serializer.Deserialize(reader);
                        }
                        return loaded;
                    } catch (InvalidOperationException)
                    {
                        // Content that XmlSerializer cannot map to T raises
                        // InvalidOperationException. That case is not retried and returns a
                        // freshly constructed T instead of an error.
                        return new T();
                    } catch (IOException)
                    {
                        if (retries > 0)
                        {
                            Thread.Sleep(waitInterval);
                        }
                        continue;
                    }
                }

                throw new TimeoutException("XmlExtension.Read(): Failed to read " + file + ".");
            } else
            {
                throw new FileNotFoundException("XmlExtension.Read(): " + file + " not found.");
            }
        }

        /// <summary>
        /// Unlike Read, this has no fallback: deserialization errors propagate to the caller.
        /// </summary>
        public static T Parse<T>(string xmlstr)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T loaded;
            using (StringReader reader = new StringReader(xmlstr))
            {
                loaded = (T)serializer.Deserialize(reader);
            }
            return loaded;
        }

        public static bool SaveTo<T>(this T o, string file, bool overwrite, int retries = 0, int waitInterval = 250) where T : new()
        {
            int fileAccessRetries = retries > 0 ? retries : 1;
            for (int idx = 0; idx < fileAccessRetries; idx++)
            {
                try
                {
                    // FileMode.Create truncates any existing file. FileShare.None makes the open
                    // fail with IOException while another handle holds the file, which is the case
                    // the retry loop catches.
                    using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // The buffered text reaches the file only through this Flush, before the
                        // FileStream closes. The method either returns true or throws.
                        StreamWriter sw = new StreamWriter(fs);
                        sw.WriteLine(o.ToXML());
                        sw.Flush();
                        return true;
                    }
                } catch (IOException)
                {
                    if (retries > 0)
                    {
                        Thread.Sleep(waitInterval);
                    }
                }  
            } //end for

            throw new TimeoutException("XmlExtension.SaveTo(): Failed to save " + file + ".");
        }

        public static string TrimWhitespaceFromXml(string str)
        {
            if (str.Length > 0)
            {
                // Removes whitespace lying between a closing and an opening bracket, so "<a>\n
                // <b/>" becomes "<a><b/>". Whitespace inside text content is kept.
                return Regex.Replace(str, @">\s*<", @"><", RegexOptions.Multiline);
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Replaces &amp;gt;, &amp;lt; and &amp;quot; with their characters, then replaces
        /// backslash-quote pairs with a plain quote. For example, "&amp;lt;x a=\"1\"/&amp;gt;"
        /// becomes "&lt;x a="1"/&gt;".
        /// </summary>
        public static string RemoveURLEncoding(String str)
        {
            str = str.Replace("&gt;", ">");
            str = str.Replace("&lt;", "<");
            str = str.Replace("&quot;", "\"");
            str = str.Replace("\\\"", "\"");
            return str;
        }

        /// <summary>
        /// Removes only these four exact spellings of a version 1.0 declaration. Any other form,
        /// such as one with extra attributes, is left in place.
        /// </summary>
        public static string RemoveXmlDeclaration(String str)
        {
            str = str.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
            str = str.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");

            str = str.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
            str = str.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", "");
            return str;
        }
    }
}
