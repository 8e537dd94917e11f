// Stand-in for the Jet OLE DB provider: parameters, bound by position as Jet binds them.
using System.Collections;
using System.Collections.Generic;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Binary = 128
    }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : IEnumerable
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        public int Count
        {
            get { return Items.Count; }
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            var parameter = new OleDbParameter { ParameterName = parameterName, OleDbType = oleDbType };
            Items.Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new OleDbParameter { ParameterName = parameterName, Value = value };
            Items.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
