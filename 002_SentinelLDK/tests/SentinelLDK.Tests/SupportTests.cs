/*
 * Tests the helpers around activation: ConfigFile reading and saving a server address in a JSON
 * file chosen through the static Filename, Logger writing lines with and without timestamps, and
 * XmlExtension saving, reading and cleaning XML text. Each test uses a temporary folder of its
 * own.
 */
using System;
using System.IO;
using Config;
using LicenseActivation;
using Logging;
using Newtonsoft.Json.Linq;
using SentinelLDK;
using Xunit;

namespace SentinelLDK.Tests
{
    public class SupportTests
    {
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void ConfigFileReadsTheSettingsAndSavesAChangedServer()
        {
            string file = Path.Combine(NewFolder(), "settings.json");
            File.WriteAllText(file, "{ \"EmsServer\": \"http://127.0.0.1:9\" }");

            // The static Filename points Current at this file, and the Save call further down
            // writes back to the same file.
            ConfigFile.Filename = file;
            Assert.Equal("http://127.0.0.1:9", ConfigFile.Current.EmsServer);

            ConfigFile.Current.EmsServer = "http://localhost:10";
            ConfigFile.Save();
            Assert.Equal("http://localhost:10", (string)JObject.Parse(File.ReadAllText(file))["EmsServer"]);
        }

        [Fact]
        public void LoggerWritesLinesWithAndWithoutTimestampsAndNeedsAFilename()
        {
            string file = Path.Combine(NewFolder(), "test.log");
            Logger logger = new Logger() { Filename = file };
            logger.WriteLine("plain");
            logger.Timestamps = true;
            logger.WriteLine("stamped");

            string[] lines = File.ReadAllLines(file);
            // Even without timestamps, a line starts with an empty pair of brackets.
            Assert.Equal("[] plain", lines[0]);
            // A stamped line has two digits, two digits and a four-digit year, then the time to
            // the second, all inside the brackets.
            Assert.Matches(@"^\[\d\d-\d\d-\d{4} \d\d:\d\d:\d\d\] stamped$", lines[1]);
            // With no Filename, writing throws, and Assert.Throws wants exactly Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => new Logger().WriteLine("lost"));
        }

        [Fact]
        public void XmlExtensionSavesAndReadsRecordsAndCleansAnswers()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "activation.xml");
            ActivationData saved = new ActivationData() { ProductKey = "KEY-42", KeyId = "123", ActivatedOn = new DateTime(2026, 12, 14, 9, 30, 0) };
            Assert.True(saved.SaveTo(file, true));

            ActivationData read = XmlExtension.Read<ActivationData>(file);
            Assert.Equal("KEY-42", read.ProductKey);
            Assert.Equal("123", read.KeyId);
            // DateTime equality compares ticks, so the saved time must come back exactly.
            Assert.Equal(saved.ActivatedOn, read.ActivatedOn);

            string other = Path.Combine(folder, "other.xml");
            File.WriteAllText(other, "<other/>");
            // A file with a different root reads without error but leaves ProductKey null.
            Assert.Null(XmlExtension.Read<ActivationData>(other).ProductKey);
            Assert.Throws<FileNotFoundException>(() => XmlExtension.Read<ActivationData>(Path.Combine(folder, "missing.xml")));

            // The answer arrives with entity-escaped angle brackets and backslash-escaped quotes,
            // and the two calls together must unescape it and drop the leading XML declaration.
            string answer = "&lt;?xml version=\\\"1.0\\\" encoding=\\\"UTF-8\\\"?&gt;&lt;activation&gt;&lt;protectionKeyId&gt;123&lt;/protectionKeyId&gt;&lt;/activation&gt;";
            Assert.Equal("<activation><protectionKeyId>123</protectionKeyId></activation>",
                         XmlExtension.RemoveXmlDeclaration(XmlExtension.RemoveURLEncoding(answer)));
        }
    }
}
