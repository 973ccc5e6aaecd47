/*
 * Activates a licence from the command line using a fingerprint file and a product key. It sets up
 * the shared logger, builds an OfflineActivation aimed at the server from the shared config, waits
 * on Activate, and writes the outcome to both the log and the console. Only a successful result
 * saves the product key, key id and local time to activation.xml in the fingerprint file's folder.
 */
using System;
using System.IO;
using Config;
using LicenseActivation;
using Logging;
using SentinelLDK;

namespace Example
{
    /// <summary>
    /// Activates a licence offline: Example.exe fingerprint-file product-key. The licence server
    /// is the one that settings.json in the working folder names, and the outcome goes to
    /// activation.log there too.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // Any other argument count prints the usage and stops before the logger is set or any
            // request is made.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example.exe fingerprint-file product-key");
                return;
            }

            // The logger is set up before activating, so the result line below gets a timestamp.
            Logger.Current.Filename = "activation.log";
            Logger.Current.Timestamps = true;

            using (OfflineActivation activation = new OfflineActivation(new RedirectEmsProfile(ConfigFile.Current.EmsServer)))
            {
                activation.C2VFile = args[0];
                activation.ProductKey = args[1];
                // Main is synchronous, so .Result blocks until the post has finished.
                ActivationResult result = activation.Activate().Result;

                Logger.Current.WriteLine("Activation of " + args[0] + " with " + args[1] + ": Success " + result.Success + ", "
                                         + (int)result.StatusCode + " " + result.ReasonPhrase + ", " + result.Content);
                Console.WriteLine("Success: " + result.Success);
                Console.WriteLine("StatusCode: " + (int)result.StatusCode + " (" + result.StatusCode + ")");
                Console.WriteLine("ReasonPhrase: " + result.ReasonPhrase);
                Console.WriteLine("Content: " + result.Content);

                if (result.Success)
                {
                    ActivationData activationData = new ActivationData()
                    {
                        ProductKey = activation.ProductKey,
                        KeyId = activation.KeyId,
                        ActivatedOn = DateTime.Now
                    };
                    // For a bare file name GetDirectoryName gives an empty string, and
                    // Path.Combine then gives just "activation.xml" in the working folder.
                    activationData.SaveTo(Path.Combine(Path.GetDirectoryName(args[0]), "activation.xml"), true);
                }
            }
        }
    }
}
