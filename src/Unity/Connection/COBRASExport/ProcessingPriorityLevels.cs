namespace Calranex.Unity.Connection.COBRASExport
{
    public enum ProcessingPriorityLevels
    {
        /// <summary>
        /// High priority threads between Normal and Highest Thread
        /// </summary>
        High = 0,
        /// <summary>
        /// Medium priority threads, Normal
        /// </summary>
        Medium = 20,
        /// <summary>
        /// Low priority threads, between idle and lowest
        /// </summary>
        Low = 50
    }
}
