/*
 * If the upgrade is already done, the recorded legacy values are cleared; otherwise the legacy
 * size and counts are computed and recorded. The 2.X version check then runs in either case.
 */
using System;

namespace LegacyRMDataSizeCalculate
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                DateTime _st = DateTime.Now;

                if (Check2XDatabase.IsDBUpgradeDoneBefore())
                {
                    Check1XDataSize.ClearRegistry();
                }
                else
                {
                    Console.WriteLine("Begin to check 1.X data size");
                    Check1XDataSize.CalculateLeagcyDBDiskSizeOfMB();
                    Console.WriteLine("End to check 1.X data size");
                }
                Console.WriteLine("Begin to check 2.X version");
                RM2XUtil.Check2XVersion();
                Console.WriteLine("End to check 2.X version");

                Console.WriteLine("Total cost:" + DateTime.Now.Subtract(_st));
            }
            catch (Exception e)
            {
                // An exception here skips the remaining steps, including the 2.X version check,
                // and the process still ends normally.
                CheckDBLog.WriteLog(Util.GetExceptionMessageRecusive(e));
            }
        }
    }
}
