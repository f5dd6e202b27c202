/*
 * Appends timestamped messages to a per-day log file in the temp folder, putting a blank line
 * before each entry.
 */
using System;
using System.IO;

namespace LegacyRMDataSizeCalculate
{
    internal class CheckDBLog
    {
        /// <summary>
        /// The date is fixed once, when the class is first used, so a run that crosses midnight
        /// keeps writing to the file named for the day it started.
        /// </summary>
        internal static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "CheckRMServerDB" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        public static void WriteLog(string message)
        {
            try
            {
                if (!File.Exists(CheckDBLog.LogFilePath))
                {
                    using (FileStream fs = File.Create(CheckDBLog.LogFilePath))
                    {
                        fs.Close();
                    }
                }

                //实例化StreamWriter
                using (StreamWriter sw = File.AppendText(CheckDBLog.LogFilePath))
                {
                    sw.WriteLine("");
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                // A logging failure is only printed to the console and is never thrown to the
                // caller.
                Console.WriteLine(e.Message);
            }
        }
    }
}
