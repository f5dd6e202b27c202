/*
 * Detects whether a legacy database is present and records what it finds as registry values
 * through Util.WriteRegistry. Check1XDBExistense initialises the DB1X singleton with the constants
 * below, then asks it for the previous version. CalculateLeagcyDBDiskSizeOfMB calls
 * Check1XDBExistense first. Only when that returns true does it query DB1X for the size, the
 * ongoing job count and the modified radio count, writing each under its own value name.
 * ClearRegistry deletes the same four value names that the other two methods write.
 */
using System;

namespace LegacyRMDataSizeCalculate
{
    public class Check1XDataSize
    {
        #region Constants and Fields

        private const string DBMigrationConnectionString = "localhost";
        /// <summary>
        /// Both roots hold the same path, and it is passed to Init with its environment variable
        /// still unexpanded.
        /// </summary>
        private const string DBMigrationR1xRepoRoot = @"%ALLUSERSPROFILE%\Application Data\Pritatro\CommonCPS\RMServer";
        private const string DBMigrationConvertDstRoot = @"%ALLUSERSPROFILE%\Application Data\Pritatro\CommonCPS\RMServer";

        private const string LegacyVersionRegKey = "LegacyRMVersion";
        private const string LegacyDBSizeRegKey = "LegacyDBSizeOfMB";

        private const string LegacyDBOngoingJobCountRegKey = "LegacyDBOngoingJobCount";
        private const string LegacyDBModifiedRadioCountRegKey = "LegacyDBModifiedRadioCount";

        #endregion

        #region Method

        public static bool Check1XDBExistense()
        {
            DateTime startTime = DateTime.Now;
            bool existFlag = false;

            // Init runs only here, so every later DB1X call in CalculateLeagcyDBDiskSizeOfMB
            // depends on this method having run first.
            DB1X.Instance.Init(Check1XDataSize.DBMigrationConnectionString,
                Check1XDataSize.DBMigrationR1xRepoRoot, Check1XDataSize.DBMigrationConvertDstRoot);
            string previousVersion = DB1X.Instance.GetPreviousRMDBVersion();


            if (!String.IsNullOrEmpty(previousVersion))
            {
                existFlag = true;
            }
            // The version is written even when it is empty, so an empty string overwrites a stale
            // value from an earlier run. A null version makes Registry.SetValue throw;
            // WriteRegistry catches and prints that, and the old value stays.
            Util.WriteRegistry(LegacyVersionRegKey, previousVersion);

            Console.WriteLine(@"1.X is exsited: " + existFlag);
            Console.WriteLine(@"Check 1X existence cost: " + DateTime.Now.Subtract(startTime));

            return existFlag;
        }

        /// <summary>
        /// 计算1.X数据库的大小，一定注意1.X是否存在
        /// </summary>
        public static Int64 CalculateLeagcyDBDiskSizeOfMB()
        {
            CheckDBLog.WriteLog("CalculateLeagcyDBDiskSizeOfMB");

            DateTime startTime = DateTime.Now;
            Int64 leagcyDBSizeMB = 0;

            // When no legacy database is found, the size and count values are not written, so any
            // from an earlier run remain, and 0 is returned.
            if (Check1XDBExistense())
            {
                leagcyDBSizeMB = DB1X.Instance.CalculateLeagcyDBDiskSizeOfMB();
                // A long is stored as a string registry value, while the two int counts below are
                // stored as DWORD values.
                Util.WriteRegistry(LegacyDBSizeRegKey, leagcyDBSizeMB);

                int jobCount = DB1X.Instance.GetOngoingJobCount();
                Util.WriteRegistry(LegacyDBOngoingJobCountRegKey, jobCount);

                int modifyRadioCount = DB1X.Instance.GetModifiedRadioCount();
                Util.WriteRegistry(LegacyDBModifiedRadioCountRegKey, modifyRadioCount);

            }
            Console.WriteLine(@"1X data size(MB): " + leagcyDBSizeMB);
            Console.WriteLine(@"Calculate 1X size cost: " + DateTime.Now.Subtract(startTime));

            return leagcyDBSizeMB;
        }

        public static void ClearRegistry()
        {
            CheckDBLog.WriteLog("Clear Registry");

            // Each value is deleted separately, so a missing one is logged by Util.ClearRegistry
            // and the rest are still attempted.
            Util.ClearRegistry(LegacyVersionRegKey);
            Util.ClearRegistry(LegacyDBSizeRegKey);
            Util.ClearRegistry(LegacyDBOngoingJobCountRegKey);
            Util.ClearRegistry(LegacyDBModifiedRadioCountRegKey);
        }

        #endregion


    }
}
