/*
 * Shared helpers for registry values under one HKEY_LOCAL_MACHINE key, Windows service lookups and
 * exception-message flattening. Every helper catches its own exceptions and reports them on the
 * console or in the log, so callers never see a failure. Write and clear must address the same
 * key, which is why two path constants describe it.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Text;

namespace LegacyRMDataSizeCalculate
{
    internal class Util
    {
        /// <summary>
        /// RootRegPath includes the hive name for Registry.SetValue, and SubRegPath is the same key
        /// relative to Registry.LocalMachine; the two must stay in step.
        /// </summary>
        private const string RootRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Pritatro\CommonCPS\";
        private const string SubRegPath = @"SOFTWARE\Pritatro\CommonCPS\";
        public static void WriteRegistry(string keyPath, object value)
        {
            try
            {
                // Registry.SetValue creates the key if it is missing.
                Registry.SetValue(Util.RootRegPath, keyPath, value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static void ClearRegistry(string keyName)
        {
            try
            {
                RegistryKey registryKey = Registry.LocalMachine;
                using (RegistryKey key = registryKey.OpenSubKey(SubRegPath, true))
                {
                    // If the key is missing, OpenSubKey returns null and this line throws; if the
                    // value is missing, DeleteValue throws ArgumentException. Both are caught and
                    // logged.
                    key.DeleteValue(keyName);
                    key.Close();
                }
                registryKey.Close();
            }
            catch (Exception e)
            {
                CheckDBLog.WriteLog(e.Message);
            }
        }

        public static bool CheckServiceRunning(string serviceName)
        {
            bool running = false;
            try
            {
                // The constructor accepts an unknown name; reading Status then throws
                // InvalidOperationException, which is caught, so the result is false.
                using (var service = new ServiceController(serviceName))
                {
                    if (service != null && service.Status == ServiceControllerStatus.Running)
                    {
                        running = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return running;
        }

        public static bool CheckServiceExists(string serviceName)
        {
            bool exsits = false;
            try
            {
                // The comparison is exact and case-sensitive, so the name must match the installed
                // casing.
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                if (service != null)
                {
                    exsits = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return exsits;
        }

        public static string GetExceptionMessageRecusive(Exception ex)
        {
            // A null exception gives an empty string rather than throwing.
            if (ex == null)
            {
                return string.Empty;
            }

            // Each inner message starts a line of its own after the message before it.
            StringBuilder sb = new StringBuilder(ex.Message);
            // For example, an outer exception "A" wrapping "B", which wraps "C", gives "A", "B"
            // and "C" on separate lines, joined with Environment.NewLine.
            Exception innerEx = ex.InnerException;
            while (innerEx != null)
            {
                sb.AppendLine().Append(innerEx.Message);
                innerEx = innerEx.InnerException;
            }
            return sb.ToString();
        }
    }
}
