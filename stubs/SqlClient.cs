// Stand-in for a SQL Server instance and its client (System.Data.SqlClient), compiled in only off
// Windows. It hands the SQL on to SQLite through Mono.Data.Sqlite: "Data Source=host\instance" and
// "Initial Catalog" name the file <STUB_SQLSERVER_DIR>/<instance>/<catalog>.db (lower-cased), which
// must exist. Credentials are not checked.
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        // SQL Server's sysfiles, in 8 KB pages of the catalog's file.
        private const string SysFilesView = "CREATE TEMP VIEW IF NOT EXISTS sysfiles AS SELECT"
            + " (SELECT page_count FROM pragma_page_count()) * (SELECT page_size FROM pragma_page_size()) / 8192 AS size";

        internal readonly SqliteConnection Connection;

        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string source = (string)builder["Data Source"];
            string instance = source.Substring(source.IndexOf('\\') + 1).ToLowerInvariant();
            // A string without Data Source or Initial Catalog throws here, since the plain
            // DbConnectionStringBuilder indexer throws on a missing key. The real SqlConnection
            // accepts a string with no Initial Catalog and uses the login's default database.
            string catalog = ((string)builder["Initial Catalog"]).ToLowerInvariant();
            string file = Path.Combine(Environment.GetEnvironmentVariable("STUB_SQLSERVER_DIR") ?? "", instance, catalog + ".db");
            Connection = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
            using (SqliteCommand cmd = new SqliteCommand(SysFilesView, Connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlCommand : IDisposable
    {
        private readonly SqliteCommand command;

        /// <summary>
        /// The real SqlCommand sends T-SQL to the server unchanged. Here the rewritten text runs as
        /// SQLite SQL, so T-SQL that SQLite lacks fails in the stub.
        /// </summary>
        public SqlCommand(string sql, SqlConnection conn)
        {
            // Each file is one catalog, so [catalog].[dbo].[table] becomes [table].
            command = new SqliteCommand(Regex.Replace(sql, @"\[?\w+\]?\.\[?dbo\]?\.", "", RegexOptions.IgnoreCase), conn.Connection);
        }

        public SqlDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SqlDataReader(command.ExecuteReader(behavior));
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// Hands each member on to SQLite's reader; 64-bit integers come out as SQL Server's int.
    /// </summary>
    public class SqlDataReader : DbDataReader
    {
        private readonly SqliteDataReader reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// The real reader gives long for a bigint column, but here every SQLite integer comes out
        /// as int. A value beyond int's range throws OverflowException from the checked cast.
        /// </summary>
        private static object AsInt(object value)
        {
            return value is long ? (object)checked((int)(long)value) : value;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return reader.Depth; } }
        public override int FieldCount { get { return reader.FieldCount; } }
        public override bool HasRows { get { return reader.HasRows; } }
        public override bool IsClosed { get { return reader.IsClosed; } }
        public override int RecordsAffected { get { return reader.RecordsAffected; } }

        public override void Close() { reader.Close(); }
        public override DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public override bool NextResult() { return reader.NextResult(); }
        public override bool Read() { return reader.Read(); }
        public override bool GetBoolean(int ordinal) { return reader.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return reader.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return reader.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override Type GetFieldType(int ordinal) { Type type = reader.GetFieldType(ordinal); return type == typeof(long) ? typeof(int) : type; }
        public override float GetFloat(int ordinal) { return reader.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return reader.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return reader.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public override string GetString(int ordinal) { return reader.GetString(ordinal); }
        public override object GetValue(int ordinal) { return AsInt(reader.GetValue(ordinal)); }
        public override int GetValues(object[] values)
        {
            int count = reader.GetValues(values);
            for (int i = 0; i < count; i++)
            {
                values[i] = AsInt(values[i]);
            }
            return count;
        }
        public override bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
    }
}
