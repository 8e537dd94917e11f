using System;
using System.IO;

namespace Calranex.Utility
{
    /// <summary>
    /// A log file of its own in a given folder, such as the CSV failure log written beside an imported CSV file.
    /// </summary>
    public class LoggingEx : IDisposable
    {
        private readonly string _folder;
        private StreamWriter _writer;

        public string CurrentLogFileName { get; private set; }

        public LoggingEx(string pFolder)
        {
            _folder = pFolder;
        }

        public void StartLogging(string pPrefix, string pServerName, string pExtension, bool pAddTimeStamp, string[] pHeaderRow)
        {
            StopLogging();
            string name = pAddTimeStamp ? $"{pPrefix}_{pServerName}_{DateTime.Now:yyyyMMdd_HHmmss}" : $"{pPrefix}_{pServerName}";
            CurrentLogFileName = Path.Combine(_folder, name + "." + pExtension);
            _writer = new StreamWriter(CurrentLogFileName, false) { AutoFlush = true };
            if (pHeaderRow != null)
            {
                LogAsCsv(pHeaderRow);
            }
        }

        public void LogAsCsv(string[] pRow)
        {
            _writer?.WriteLine(string.Join(",", pRow));
        }

        public void LogAsCsv(string[] pRow, string pReason)
        {
            LogAsCsv(new[] { string.Join(",", pRow), pReason });
        }

        public void StopLogging()
        {
            _writer?.Dispose();
            _writer = null;
        }

        public void Dispose()
        {
            StopLogging();
        }
    }
}
