namespace Calranex.Utility
{
    /// <summary>
    /// Describes the result from a fetch against the Connection server's database
    /// </summary>
    public struct DbFetchResult
    {
        public bool Successful { get; set; }
        public string ErrorDetails { get; set; }
        public string SqlQuery { get; set; }

        public override string ToString()
        {
            return $"Successful={Successful}, Error={ErrorDetails}, Query={SqlQuery}";
        }
    }
}
