using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LegacyRMDataSizeCalculate.Tests
{
    /// <summary>
    /// Gives each test its own stand-in SQL Server folder and ALLUSERSPROFILE, and an empty
    /// CommonCPS key in a registry folder of the test run's own.
    /// </summary>
    public abstract class RMTestBase : IDisposable
    {
        protected const string SubRegPath = @"SOFTWARE\Pritatro\CommonCPS";
        /// <summary>
        /// Static, so one registry folder serves the whole test run; each constructor clears the
        /// key in it.
        /// </summary>
        private static readonly string RegistryFolder = Path.Combine(Path.GetTempPath(), "rm-tests-registry-" + Guid.NewGuid());

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own Root.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "rm-tests-" + Guid.NewGuid());

        static RMTestBase()
        {
            // Set in the static constructor, so Mono's registry keeps its files in RegistryFolder
            // rather than the machine's own location.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
        }

        protected RMTestBase()
        {
            // A child started by RunProgram inherits these, because ProcessStartInfo copies the
            // current environment.
            Environment.SetEnvironmentVariable("STUB_SQLSERVER_DIR", Path.Combine(Root, "sql"));
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Root, "data"));
            Directory.CreateDirectory(Path.Combine(Root, "sql"));
            // Deleting the key also drops Mono's cached copy, so a later read sees the files.
            Registry.LocalMachine.DeleteSubKeyTree(SubRegPath, false);
        }

        public void Dispose()
        {
            // Only Root goes; the registry folder stays, and the next test's constructor deletes
            // the key instead.
            Directory.Delete(Root, true);
        }

        protected string Make1X(string rows)
        {
            // The stub lower-cases instance and catalog names, so these folders must be
            // lower-case, and the catalog the program opens must be rmserver, in any case.
            return MakeInstance("pritatrormserver", "rmserver-1x.sql", rows);
        }

        protected string Make2X(string rows)
        {
            return MakeInstance("motormsvr2", "rmserver-2x.sql", rows);
        }

        private string MakeInstance(string instance, string script, string rows)
        {
            string file = Path.Combine(Root, "sql", instance, "rmserver.db");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The schema scripts are read from a stubs folder beside the test assembly.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", script));
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                // Schema and rows run as one batch. An empty rows string still makes the instance,
                // so its service exists with empty tables.
                using (SqliteCommand cmd = new SqliteCommand(schema + rows, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return file;
        }

        /// <summary>
        /// Writes user.config at the path RM2XUtil reads, holding the given appSettings entries.
        /// </summary>
        protected void Make2XConfig(string settings)
        {
            // The field's value is a Windows path. Any %VAR% is expanded with this test's
            // environment, and backslashes become slashes so the path works off Windows.
            string file = Environment.ExpandEnvironmentVariables(RM2XUtilConfigPath()).Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings>" + settings + "</appSettings></configuration>");
        }

        private static string RM2XUtilConfigPath()
        {
            // The field is read by reflection, so renaming it makes GetField return null and this
            // line throw at run time.
            return (string)typeof(RM2XUtil).GetField("RM2XConfigFilePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        }

        protected void MakeRepositoryFile(string relativePath, int bytes)
        {
            string file = Path.Combine(Root, "data", "Application Data", "Pritatro", "CommonCPS", "RMServer", "Repository", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The bytes are all zero; only the file's length matters to the size sum.
            File.WriteAllBytes(file, new byte[bytes]);
        }

        protected static object ReadRegistry(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubRegPath))
            {
                // A missing key and a missing value both give null, which the tests take as "never
                // written".
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Runs the built program as its users do, with this test's folders, and waits for it.
        /// </summary>
        protected static string RunProgram()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(DB1X).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets Mono resolve the program's Windows-style paths, with backslashes
            // and any letter case.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Reading all the output before WaitForExit keeps a full pipe from blocking the
                // child forever.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit code fails the calling test.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
