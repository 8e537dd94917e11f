// Stand-in for the Jet OLE DB provider: a connection to an ".mdb" that is a SQLite file (Mono.Data.Sqlite).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        public void Open()
        {
            if (Sqlite != null)
                throw new InvalidOperationException("The connection is already open.");
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object source;
            if (!builder.TryGetValue("Data Source", out source) || string.IsNullOrEmpty(source as string))
                throw new OleDbException("No Data Source in the connection string.", null);
            string path = ((string)source).Replace('\\', '/');
            if (!IO.File.Exists(path))
                throw new OleDbException("Could not find file '" + source + "'.", null);
            var connection = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True;Synchronous=Off");
            try
            {
                connection.Open();
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw new OleDbException(e.Message, e);
            }
            Sqlite = connection;
        }

        public void Close()
        {
            if (Sqlite == null) return;
            Sqlite.Dispose();
            Sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
