/*
 * Appends text to a log file whose path must be set before any write, or both write methods throw.
 * The file is reached through a lazily created shared instance or through any separately
 * constructed one. Write appends raw text, while WriteLine adds a bracketed prefix and a newline.
 */
using System;
using System.IO;

namespace Logging
{
    public class Logger
    {
        private static Logger logger =null;
        public static Logger Current
        {
            get
            {
                if (logger == null)
                {
                    logger = new Logger();
                }
                return logger;
            }
        }

        public string Filename { get; set; }
        public bool Timestamps { get; set;  }
        public Logger() { }

        public void Write(string str)
        {
            if (string.IsNullOrEmpty(Filename))
            {
                throw new Exception("Filename must be specified prior to writing to the log file.");
            }

            File.AppendAllText(Filename, str);
        }

        public void WriteLine(string str)
        {
            if (string.IsNullOrEmpty(Filename))
            {
                throw new Exception("Filename must be specified prior to writing to the log file.");
            }

            // With Timestamps off, the prefix is still written as empty brackets, giving "[]
            // text". With it on, the local month-day-year and 24-hour time fill the brackets.
            string timestamps = Timestamps ? DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss") : string.Empty;
            File.AppendAllText(Filename, "[" + timestamps + "] " + str + Environment.NewLine);
        }
    }
}
