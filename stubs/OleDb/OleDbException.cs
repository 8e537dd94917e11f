// Stand-in for the Jet OLE DB provider: the error it raises.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception inner) : base(message, inner) { }
    }
}
