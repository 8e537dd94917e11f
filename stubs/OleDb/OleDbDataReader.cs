// Stand-in for the Jet OLE DB provider: a reader holding the rows read, typed as Jet types them by declared column type.
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows = new List<object[]>();
        private int _row = -1;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _names = new string[reader.FieldCount];
            var types = new Type[reader.FieldCount];
            for (int i = 0; i < _names.Length; i++)
            {
                _names[i] = reader.GetName(i);
                types[i] = JetType(reader.GetDataTypeName(i));
            }
            while (reader.Read())
            {
                var row = new object[_names.Length];
                for (int i = 0; i < row.Length; i++)
                    row[i] = ReadValue(reader, i, types[i]);
                _rows.Add(row);
            }
        }

        public bool HasRows
        {
            get { return _rows.Count > 0; }
        }

        public int FieldCount
        {
            get { return _names.Length; }
        }

        public object this[int ordinal]
        {
            get { return _rows[_row][ordinal]; }
        }

        public object this[string name]
        {
            get { return _rows[_row][GetOrdinal(name)]; }
        }

        public bool Read()
        {
            if (_row < _rows.Count) _row++;
            return _row < _rows.Count;
        }

        public string GetName(int ordinal)
        {
            return _names[ordinal];
        }

        public int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0) throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(this[ordinal]);
        }

        public long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            var data = (byte[])this[ordinal];
            if (buffer == null) return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataIndex));
            Array.Copy(data, dataIndex, buffer, bufferIndex, count);
            return count;
        }

        public void Close()
        {
            _rows.Clear();
        }

        public void Dispose()
        {
            Close();
        }

        private static object ReadValue(SqliteDataReader reader, int ordinal, Type type)
        {
            if (reader.IsDBNull(ordinal)) return DBNull.Value;
            object value;
            try
            {
                value = reader.GetValue(ordinal);
            }
            catch (Exception)
            {
                value = reader.GetString(ordinal);
            }
            if (type == null)
                type = value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue ? typeof(int) : value.GetType();
            try
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        private static Type JetType(string declaredType)
        {
            switch ((declaredType ?? "").Split('(', ' ')[0].ToUpperInvariant())
            {
                case "": return null;
                case "INTEGER": case "INT": case "LONG": case "COUNTER": case "AUTOINCREMENT": return typeof(int);
                case "SMALLINT": case "SHORT": return typeof(short);
                case "BYTE": case "TINYINT": return typeof(byte);
                case "BIT": case "YESNO": case "BOOLEAN": case "LOGICAL": return typeof(bool);
                case "DATETIME": case "DATE": case "TIME": return typeof(DateTime);
                case "LONGBINARY": case "OLEOBJECT": case "IMAGE": case "BINARY": case "VARBINARY": case "BLOB": return typeof(byte[]);
                case "DOUBLE": case "FLOAT": case "REAL": case "CURRENCY": case "MONEY": case "NUMERIC": case "DECIMAL": case "SINGLE": return typeof(double);
                default: return typeof(string);
            }
        }
    }
}
