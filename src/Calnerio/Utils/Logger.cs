using System;
using System.Configuration;
using System.IO;

namespace Calnerio.Utils
{
    /// <summary>
    /// Appends one line per entry to the file named by the "Log" setting: the time, the category's
    /// number and the message.
    /// </summary>
    public static class Logger
    {
        private static readonly object fileLock = new object();

        public static void Log(string message, LogType type)
        {
            lock (fileLock)
            {
                File.AppendAllText(ConfigurationManager.AppSettings["Log"],
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (int)type + " " + message + Environment.NewLine);
            }
        }
    }
}
