using System.Linq;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Describes the result from an Access DB fetch attempt
    /// </summary>
    public struct AccessDbFetchResult
    {
        public bool Successful { get; set; }
        public string ErrorDetails { get; set; }
        public string SQLQuery { get; set; }
    }

}
