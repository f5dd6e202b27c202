/*
 * A single shared object that measures and inspects a legacy RM server database in the
 * PRITATRORMSERVER instance of SQL Server. Init must run first: it builds the connection string
 * and the repository and migration roots that the other methods read. ConnectionOpen and
 * ExecuteReader give each query its own connection, which is released when the returned reader is
 * disposed. The queries read the product version, the size of the database files plus the
 * repository folder in MB, and counts of jobs and radios in given statuses. Most of them run only
 * while the instance's Windows service is running, and they return empty or zero when they fail.
 */
using System.Data.SqlClient;
using System;
using System.ServiceProcess;
using System.IO;
using System.Configuration;

namespace LegacyRMDataSizeCalculate
{
    public class DB1X
    {
        private static DB1X instance;
        private DB1X()
        {
        }

        private const Int32 ERROR_NET_LAYER = 6404;

        private string connectionString { get; set; }
        public string R1xRepoRoot { get; set; }
        public string ConvertDstRoot { get; set; }

        public string DB1XVersion {get;set;}
        public bool DB1XDetectFinish { get; set; }
     
        /// <summary>
        /// Creates the instance on first access; every caller then shares the connection string and
        /// roots set by Init.
        /// </summary>
        public static DB1X Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DB1X();
                }
                return instance;
            }
        }

        public void Init(string connString, string r1xRepoRoot,string convertDstRoot)
        {
            // connString supplies the host, and the named instance and catalog are fixed; the login
            // comes from the RM1XUser and RM1XPassword settings of the program's config file.
            connectionString = String.Format(@"Data Source={0}\PRITATRORMSERVER;Initial Catalog=RMServer;User Id={1};Password={2};",connString,
                ConfigurationManager.AppSettings["RM1XUser"], ConfigurationManager.AppSettings["RM1XPassword"]);
            // CalculateLeagcyDBDiskSizeOfMB walks this expanded path, with "\Repository\"
            // appended, to add the repository's file sizes.
            R1xRepoRoot = Environment.ExpandEnvironmentVariables(r1xRepoRoot) + @"\Repository\";
            ConvertDstRoot = Environment.ExpandEnvironmentVariables(convertDstRoot) + @"\DBMigration\";
        }

        /// <summary>
        /// Each call returns a new open connection that the caller must dispose, either directly or
        /// through a reader opened with CloseConnection.
        /// </summary>
        public SqlConnection ConnectionOpen()
        {
            SqlConnection Conn = new SqlConnection(connectionString);
            if (Conn.State == System.Data.ConnectionState.Closed)
            {
                Conn.Open();
            }
            return Conn;
        }

        public SqlDataReader ExecuteReader(string sql)
        {
            SqlConnection Conn =  ConnectionOpen();
            using (SqlCommand cmd = new SqlCommand(sql,Conn))
            {
                // CloseConnection makes closing the reader also close its connection, so the
                // caller owns both through the reader; if the query fails, the connection is
                // closed here.
                try
                {
                    return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                catch
                {
                    Conn.Dispose();
                    throw;
                }
            }
        }

        public  string GetPreviousRMDBVersion()
        {
            string version = "";
            // If the service is not running, the empty version is still stored in DB1XVersion. A
            // query failure returns empty without changing DB1XVersion.
            if (Util.CheckServiceRunning("MSSQL$PRITATRORMSERVER") )
            {
                string sql = @"Select * FROM Server";
                try
                {

                    using (SqlDataReader rd = ExecuteReader(sql))
                    {
                        // If Server holds several rows, the last row's ProductVersion is kept.
                        while (rd.Read())
                        {
                            version = rd["ProductVersion"].ToString().Trim();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return string.Empty;
                }
            }
            DB1XVersion = version;
            return version;
        }

        public long CalculateLeagcyDBDiskSizeOfMB()
        {
            long totalSize = 0;
            try
            {
                string sql = @"select size from sysfiles";
                using (SqlDataReader rd = ExecuteReader(sql))
                {
                    while (rd.Read())
                    {
                        // sysfiles gives each file's size in 8 KB pages, so it is converted to
                        // bytes. For example, 128 pages become 128 * 8 * 1024 = 1,048,576 bytes.
                        totalSize += long.Parse(rd["size"].ToString()) * 8 * 1024;
                    }
                }
                // The repository tree's bytes are added before the total is converted, so the
                // result covers both the database files and the repository.
                totalSize += CalculateDirectorySizeOfBytes(new DirectoryInfo(Instance.R1xRepoRoot));
     
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception occurs when calculating the disk space : " + e.Message);
            }
            // Integer division truncates: 1,572,864 bytes gives 1 MB. After an exception, whatever
            // was summed before it is still converted and returned. Unlike the other queries, this
            // one does not check the service first.
            return totalSize / 1024 / 1024;
        }

        /// <summary>
        /// Adds the lengths of the directory's files, then recurses into each subdirectory. A
        /// directory that does not exist counts as 0 bytes.
        /// </summary>
        private static long CalculateDirectorySizeOfBytes(DirectoryInfo dir)
        {
            long size =0;
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles())
                {
                    size += file.Length;
                }
                foreach (DirectoryInfo item in dir.GetDirectories())
                {
                    size += CalculateDirectorySizeOfBytes(item);
                }
            }
            return size;
        }

        /// <summary>
        /// Counts jobs whose JobStatus is 0, 1, 6 or 7. It returns 0 both when the service is
        /// stopped and when the query fails, so a zero does not tell these cases apart.
        /// </summary>
        public int GetOngoingJobCount()
        {
            int totalCount = 0;
            if (Util.CheckServiceRunning("MSSQL$PRITATRORMSERVER"))
            {
                string sql =
    @"SELECT COUNT(*) as Count
  FROM [rmserver].[dbo].[Job]
  WHERE JobStatus = 0 OR JobStatus = 1 OR JobStatus = 6 OR JobStatus = 7";
                try
                {
                    using (SqlDataReader rd = ExecuteReader(sql))
                    {
                        while (rd.Read())
                        {
                            // COUNT(*) returns a single row with a SQL int, which matches the cast
                            // to int.
                            totalCount = (int)rd["Count"];
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return totalCount;
        }

        /// <summary>
        /// Follows the same steps as GetOngoingJobCount, counting radios whose RadioStatus is 2 or
        /// 3, and falls back to 0 in the same cases.
        /// </summary>
        public int GetModifiedRadioCount()
        {
            int totalCount = 0;
            if (Util.CheckServiceRunning("MSSQL$PRITATRORMSERVER"))
            {
                string sql =
    @"SELECT Count(*) as Count
  FROM [rmserver].[dbo].[Radio]
  WHERE RadioStatus = 2 OR RadioStatus = 3";
                try
                {
                    using (SqlDataReader rd = ExecuteReader(sql))
                    {
                        while (rd.Read())
                        {
                            totalCount = (int)rd["Count"];
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return totalCount;
        }

    }
}
