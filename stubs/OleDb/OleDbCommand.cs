// Stand-in for the Jet OLE DB provider: a command whose Jet SQL is turned into SQLite's and run by Mono.Data.Sqlite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            return (int)Run(command => command.ExecuteNonQuery());
        }

        public OleDbDataReader ExecuteReader()
        {
            return (OleDbDataReader)Run(command =>
            {
                using (var reader = command.ExecuteReader())
                    return new OleDbDataReader(reader);
            });
        }

        public object ExecuteScalar()
        {
            var reader = ExecuteReader();
            return reader.Read() ? reader[0] : null;
        }

        public void Dispose() { }

        private object Run(Func<SqliteCommand, object> action)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command needs an open connection.");
            lock (Connection)
            using (var command = new SqliteCommand(ToSqlite(CommandText), Connection.Sqlite))
            {
                foreach (var parameter in Parameters.Items)
                    command.Parameters.Add(new SqliteParameter { Value = ToSqliteValue(parameter.Value) });
                try
                {
                    return action(command);
                }
                catch (SqliteException e)
                {
                    throw new OleDbException(e.Message, e);
                }
            }
        }

        // Jet binds '?' and '@name' by position; '@@IDENTITY', a bare 'index' column and Jet's COUNTER/MEMO are SQLite's otherwise.
        private static string ToSqlite(string sql)
        {
            bool ddl = Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);
            var result = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[' || c == '`')
                {
                    int end = sql.IndexOf(c == '[' ? ']' : c, i + 1);
                    if (end < 0) end = sql.Length - 1;
                    result.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '?' || c == '@' || char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (c != '?' && i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_' || (c == '@' && sql[i + 1] == '@'))) i++;
                    string word = sql.Substring(start, i - start + 1).ToUpperInvariant();
                    if (word == "@@IDENTITY") result.Append("last_insert_rowid()");
                    else if (c == '?' || c == '@') result.Append('?');
                    else if (word == "INDEX") result.Append('[').Append(sql, start, i - start + 1).Append(']');
                    else if (ddl && word == "COUNTER") result.Append("INTEGER PRIMARY KEY AUTOINCREMENT");
                    else if (ddl && word == "MEMO") result.Append("LONGTEXT");
                    else result.Append(sql, start, i - start + 1);
                }
                else result.Append(c);
            }
            return result.ToString();
        }

        private static object ToSqliteValue(object value)
        {
            if (value == null) return DBNull.Value;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.DBNull: return DBNull.Value;
                case TypeCode.String: return value;
                case TypeCode.Boolean: return (bool)value ? 1L : 0L;
                case TypeCode.DateTime: return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                default: return value is byte[] ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
