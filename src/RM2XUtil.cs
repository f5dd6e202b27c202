/*
 * Records the previous 2.X version as a registry value. It first resets the value to empty, then
 * fills it in only when the config file exists and the SQL service is installed. Is2XDBRunning
 * reports whether that service is running, and Check2XDatabase uses it before connecting.
 */
using System;
using System.IO;
using System.Xml;

namespace LegacyRMDataSizeCalculate
{
    internal class RM2XUtil
    {
        private const string RM2XVersionRegKey = "PrevRM2XVersion";
        private const string RM2XServiceName = @"MSSQL$MOTORMSVR2";
        private const string RM2XConfigFilePath = @"%ALLUSERSPROFILE%\Motorola\CommonCPS\RMServer\user.config";
        /// <summary>
        /// Selects the value attribute of the appSettings add element whose key is RMVersion;
        /// SelectSingleNode returns that attribute node, and its Value is the version text.
        /// </summary>
        private const string RM2XConfigVersionXPath = "/configuration/appSettings/add[@key='RMVersion']/@value";

        public static void Check2XVersion()
        {
            try
            {
                CheckDBLog.WriteLog("Check2XVersion");

                // The reset clears any stale version when the file or the service is missing, or
                // when the node is absent.
                Util.WriteRegistry(RM2XVersionRegKey, "");

                string _rm20ConfigFile = Environment.ExpandEnvironmentVariables(RM2XConfigFilePath);
                if (File.Exists(_rm20ConfigFile))
                {
                    // Existence is enough here, so an installed but stopped service still lets the
                    // version be read.
                    if (Util.CheckServiceExists(RM2XServiceName))
                    {
                        XmlDocument _doc = new XmlDocument();
                        _doc.Load(_rm20ConfigFile);
                        XmlNode _prevRMVersionNode = _doc.SelectSingleNode(RM2XConfigVersionXPath);
                        if (_prevRMVersionNode != null)
                        {
                            string _2xVersion = _prevRMVersionNode.Value;
                            Util.WriteRegistry(RM2XVersionRegKey, _2xVersion);
                            Console.WriteLine(@"Previous 2.X version found: " + _2xVersion);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as malformed XML leave the empty value written at the start.
                Console.WriteLine(@"Exception occured while checking 2X version: " + e.Message);
            }

        }

        public static bool Is2XDBRunning()
        {
            return Util.CheckServiceRunning(RM2XServiceName);
        }
    }
}
