/*
 * Appends timestamped lines to one log file per session under the user's Library/Logs folder. The
 * file name is fixed on the first write from the local time at that moment. Each write opens,
 * appends and closes the file under a lock, so callers on timer threads don't interleave. Failures
 * go to the console instead of being thrown.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.IO;

    public class LogWriter
    {
        /// <summary>
        /// Empty means no file has been chosen yet, and the first write builds the path.
        /// </summary>
        private string logPath = string.Empty;
        private readonly Object syncLock = new Object();

        /// <summary>
        /// Writes its argument as the first entry, which also fixes the file name.
        /// </summary>
        public LogWriter(string logMessage)
        {
            this.RalvodexLog(logMessage);
        }

        public void RalvodexLog(string logMessage)
        {
            lock (syncLock)
            {
                if (logPath.Length == 0)
                {
                    logPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // The sortable time format has a T and colons. Colons become dots and T
                    // becomes " at ", so the file name has no colons.
                    logPath = logPath + "/Library/Logs/RalvodexLive/RalvodexLiveLoupeDeck " + DateTime.Now.ToString("s").Replace("/", "-").Replace(":", ".").Replace("T", " at ") + ".log";
                }
                try
                {
                    // AppendText creates the file if it is absent. If the Logs folder is missing
                    // it throws, and the catch below reports that to the console.
                    using (StreamWriter w = File.AppendText(logPath))
                    {
                        this.Log(logMessage, w);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LogWriter exception: " + ex);
                }	
            }
        }

        public void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                // Lines look like "yyyy-MM-dd HH:mm:ss.fff: message", from one clock read.
                DateTime now = DateTime.Now;
                txtWriter.WriteLine(now.ToString("s").Replace("T", " ") + now.ToString(".fff") + ": " + logMessage);
                // Echoes the bare message to the console only while a debugger is attached.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Console.WriteLine(logMessage);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Log exception: " + ex);
            }
        }
    }
}
