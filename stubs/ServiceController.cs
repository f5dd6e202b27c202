// Stand-in for the Windows service manager (System.ServiceProcess), compiled in only off Windows.
// It answers for the machine that stubs/SqlClient.cs serves: each instance folder under
// STUB_SQLSERVER_DIR is the installed, running service MSSQL$<INSTANCE>.
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                // Windows matches service names case-insensitively.
                if (!GetServices().Any(s => String.Equals(s.ServiceName, ServiceName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                }
                return ServiceControllerStatus.Running;
            }
        }

        // Holds no handle: the folders are read afresh on each call.
        public void Dispose()
        {
        }

        public static ServiceController[] GetServices()
        {
            string root = Environment.GetEnvironmentVariable("STUB_SQLSERVER_DIR");
            if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return new ServiceController[0];
            }
            return Directory.GetDirectories(root)
                .Select(dir => new ServiceController("MSSQL$" + Path.GetFileName(dir).ToUpperInvariant()))
                .ToArray();
        }
    }
}
