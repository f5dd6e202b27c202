/*
 * Decides whether a database upgrade has already been done by reading the first row of
 * MigrationInfoes from the local named SQL Server instance. When that instance's service is not
 * running it returns false without connecting. It returns true when the row shows migration
 * switched off, or a status of Finished or FinishedWithOffLine. Any failure while connecting,
 * querying or casting is logged and treated as false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace LegacyRMDataSizeCalculate
{
    public class Check2XDatabase
    {
        /// <summary>
        /// The instance name here matches the service MSSQL$MOTORMSVR2 that RM2XUtil checks, so the
        /// running check and this connection refer to one server.
        /// </summary>
        public const string CONNSTR_20 = "Data Source=localhost\\motormsvr2;Initial Catalog=RMServer;Integrated Security=True";

        private const string SQL_CHECKDBUPGRADELOG = @"SELECT * FROM [RMServer].[dbo].[MigrationInfoes]";

        public static bool IsDBUpgradeDoneBefore()
        {
            if (!RM2XUtil.Is2XDBRunning())
            {
                return false;
            }
            using (SqlConnection conn = new SqlConnection(CONNSTR_20))
            {
                try
                {
                    conn.Open();
                    DataTable dt = new DataTable();
                    using (SqlCommand cmd = new SqlCommand(SQL_CHECKDBUPGRADELOG, conn))
                    {
                        dt.Load(cmd.ExecuteReader());
                    }
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is considered; any further rows are ignored.
                        DataRow dr = dt.Rows[0];

                        // The cast needs a bit column; any other type throws InvalidCastException,
                        // which the catch below turns into false.
                        if (dr["MigrationOff"] != null
                            && dr["MigrationOff"] != DBNull.Value
                            && (bool)dr["MigrationOff"])
                        {
                            // Migration has been turned off by uses.
                            return true;
                        }

                        if (dr["MigrationStatus"] != null
                            && dr["MigrationStatus"] != DBNull.Value)
                        {
                            // Unboxing with (int) needs an int column exactly, so a smallint or
                            // tinyint value throws and the result is false. Any status other than
                            // the two finished values falls through.
                            MigrationStatus status = (MigrationStatus)((int)dr["MigrationStatus"]);
                            if (status == MigrationStatus.Finished || status == MigrationStatus.FinishedWithOffLine)
                            {
                                // Migration is finished.
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CheckDBLog.WriteLog(Util.GetExceptionMessageRecusive(ex));
                }

                // Reached when there are no rows, when neither condition holds, or after a logged
                // exception.
                return false;
            }
        }

    }
}
