/*
 * Numeric outcome codes for an operation: success, cancellation or error.
 */
namespace Calranex.Unity.Connection.COBRASExport
{
    public enum ReturnValue
    {
        Ok = 0,
        Canceled = 1,
        Error = 2
    }
}
