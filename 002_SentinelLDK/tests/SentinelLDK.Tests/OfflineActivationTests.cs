/*
 * Exercises OfflineActivation against a local HTTP server process, and with inputs that are
 * refused before any request. The first test starts LicenseServer.exe under mono on a free port,
 * waits for its first console line, activates, and then reads the request line the server printed
 * to check the URL and the JSON fingerprint fields. The second test checks the reason phrases for
 * an empty key, a missing file and an empty fingerprint file, and that a DirectEmsProfile is
 * refused. The third test checks Parse on the sample fingerprint and under another root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SentinelLDK;
using Xunit;

namespace SentinelLDK.Tests
{
    public class OfflineActivationTests
    {
        /// <summary>
        /// There are two host_fingerprint elements, one per mode, each with a crc attribute, and
        /// the tests expect them to fill the admin-mode and user-mode fields of the request.
        /// </summary>
        private const string Fingerprint =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><hasp_info>" +
            "<host_fingerprint type=\"SL-AdminMode\" crc=\"111\">ADMINPRINT</host_fingerprint>" +
            "<host_fingerprint type=\"SL-UserMode\" crc=\"222\">USERPRINT</host_fingerprint></hasp_info>";

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public async Task ActivationAgainstTheStandInIsRefusedAndWritesNothing()
        {
            string folder = NewFolder();
            string c2v = Path.Combine(folder, "host.c2v");
            File.WriteAllText(c2v, Fingerprint);

            // Port 0 lets the system choose a free port, which is read and then released so the
            // server process can listen on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + standIn + "\" " + port);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process server = Process.Start(start);
            try
            {
                // The server prints one line once it is listening, so reading it here waits until
                // the server can accept the post.
                server.StandardOutput.ReadLine();

                using (OfflineActivation activation = new OfflineActivation(new RedirectEmsProfile("http://127.0.0.1:" + port)))
                {
                    activation.C2VFile = c2v;
                    activation.ProductKey = "KEY-42";
                    ActivationResult result = await activation.Activate();

                    Assert.False(result.Success);
                    // The server answers 403 with text that names the key, and Activate hands this
                    // back as Content with Success false.
                    Assert.Equal(HttpStatusCode.Forbidden, result.StatusCode);
                    Assert.Contains("KEY-42", result.Content);
                }

                // The server prints each request's method, path and body on one line, so this line
                // holds both the activation URL and the JSON that was sent.
                string request = server.StandardOutput.ReadLine();
                Assert.Contains("/ems/v76/ws/productKey/KEY-42/activation.ws", request);
                Assert.Contains("\"SLAdminModeHFPrint\":\"ADMINPRINT\",\"SLAdminModeCRC\":\"111\"", request);
                Assert.Contains("\"SLUserModeHFPrint\":\"USERPRINT\",\"SLUserModeCRC\":\"222\"", request);
                // A refused activation must leave only the fingerprint file in the folder.
                Assert.Equal(new[] { "host.c2v" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            }
            finally
            {
                // The server loops forever, so it is killed in finally, even when an assertion
                // fails.
                server.Kill();
            }
        }

        [Fact]
        public async Task ActivateRefusesBadInputBeforePostingAndDirectProfiles()
        {
            string folder = NewFolder();
            string missing = Path.Combine(folder, "missing.c2v");
            string empty = Path.Combine(folder, "empty.c2v");
            File.WriteAllText(empty, "");

            // Nothing listens on port 1, so a post would throw.
            using (OfflineActivation activation = new OfflineActivation(new RedirectEmsProfile("http://127.0.0.1:1")))
            {
                activation.C2VFile = empty;
                // The key is checked first: the empty file would fail too, yet the reason names
                // the key.
                activation.ProductKey = "";
                Assert.Equal("Invalid product key.", (await activation.Activate()).ReasonPhrase);

                activation.ProductKey = "KEY-42";
                activation.C2VFile = missing;
                // With a valid key, a path that doesn't exist fails with that path in the reason.
                Assert.Equal(missing + " not found.", (await activation.Activate()).ReasonPhrase);

                activation.C2VFile = empty;
                // The file exists but holds no fingerprint, so Activate fails on its content and
                // never reaches the closed port.
                ActivationResult result = await activation.Activate();
                Assert.False(result.Success);
                Assert.Equal(empty + " does not contain valid MAC ID info.", result.ReasonPhrase);
            }

            // The constructor itself throws for a DirectEmsProfile, before any activation is
            // tried.
            Assert.Throws<NotSupportedException>(() => new OfflineActivation(new DirectEmsProfile("http://127.0.0.1:1")));
        }

        [Fact]
        public void ParseTakesBothPrintsAndNothingUnderAnotherRoot()
        {
            RedirectActivationData data = RedirectActivationDataExtension.Parse(Fingerprint);
            Assert.Equal("ADMINPRINT", data.SLAdminModeHFPrint);
            Assert.Equal("111", data.SLAdminModeCRC);
            Assert.Equal("USERPRINT", data.SLUserModeHFPrint);
            Assert.Equal("222", data.SLUserModeCRC);

            // Under a root other than hasp_info no print is taken, so both user-mode fields stay
            // null.
            RedirectActivationData other = RedirectActivationDataExtension.Parse(
                "<other><host_fingerprint type=\"SL-UserMode\" crc=\"222\">USERPRINT</host_fingerprint></other>");
            Assert.Null(other.SLUserModeHFPrint);
            Assert.Null(other.SLUserModeCRC);
        }
    }
}
