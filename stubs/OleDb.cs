// Stand-in for the Jet OLE DB provider, which runs only on Windows: the System.Data.OleDb members
// that AccessDatabase calls, handing the work on to SQLite (Mono.Data.Sqlite) on the file that
// Data Source names. Compiled in only off Windows, where it is used instead of System.Data's.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection _conn;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            // Jet reads the path the Windows way, with a backslash between folders, and needs the file.
            sqlite.DataSource = ((string)given["Data Source"]).Replace('\\', Path.DirectorySeparatorChar);
            sqlite.FailIfMissing = true;
            _conn = new SqliteConnection(sqlite.ToString());
        }

        public ConnectionState State
        {
            get { return _conn.State; }
        }

        public void Open()
        {
            _conn.Open();
        }

        public void Close()
        {
            _conn.Close();
        }
    }

    public class OleDbCommand : IDisposable
    {
        private SqliteCommand _cmd;

        public OleDbCommand(string sql, OleDbConnection conn)
        {
            _cmd = new SqliteCommand(sql, conn._conn);
        }

        public SqliteParameterCollection Parameters
        {
            get { return _cmd.Parameters; }
        }

        public int ExecuteNonQuery()
        {
            return _cmd.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(_cmd.ExecuteReader());
        }

        public void Dispose()
        {
            _cmd.Dispose();
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(int pos)
        {
            return _reader.IsDBNull(pos);
        }

        public string GetString(int pos)
        {
            return _reader.GetString(pos);
        }

        public int GetInt32(int pos)
        {
            return _reader.GetInt32(pos);
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
