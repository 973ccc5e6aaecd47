/*
 * Keeps one process-wide settings object that is loaded lazily from a JSON file on the first read
 * of Current. When the file is absent, the object is built from the first ServerList entry
 * instead. Save writes the cached object back to Filename, so set Filename before the first read
 * if loading and saving should use the same path.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Config
{
    public class Config
    {
        public string EmsServer { get; set; }

        public Config() { }
    }

    public static class ConfigFile
    {
        private static Config currentConfig = null;

        public static string Filename { get; set; } = "settings.json";
        public static List<string> ServerList { get; } = new List<string>() { "update.obtelio.com", "emsserver2.example" };

        /// <summary>
        /// The object is cached after the first read, so later edits to the file or to Filename do
        /// not reload it.
        /// </summary>
        public static Config Current
        {
            get
            {
                if (currentConfig == null)
                {
                    if (File.Exists(Filename))
                    {
                        currentConfig = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Filename));
                    }
                    else
                    {
                        currentConfig = new Config()
                        {
                            EmsServer = ServerList[0]
                        };
                    }
                } 

                return currentConfig;
            }

        }

        public static void Save()
        {
            // Save does nothing until Current has been read at least once, because nothing is
            // cached before then.
            if (currentConfig != null)
            {
                string js = JsonConvert.SerializeObject(currentConfig, Formatting.Indented);

                if (File.Exists(Filename))
                {
                    File.Delete(Filename);
                }

                File.WriteAllText(Filename, js);
            }
        }
    }
}
