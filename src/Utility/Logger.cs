using System;
using System.IO;
using System.Windows.Forms;

namespace Calranex.Utility
{
    /// <summary>
    /// Writes the diagnostic log into the Logs folder under the program's folder, and to the console or
    /// a message box when asked.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static string _logFilePath;

        public static bool DebugMode { get; set; }
        public static bool SuppressPopups { get; set; }

        public static string CurrentLogFileName => _logFilePath;

        private static string LogFolder => Path.Combine(Application.StartupPath, "Logs");

        public static void StartLogging(string pPrefix, string pServerName, int pMaxLogFiles)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(LogFolder);
                _logFilePath = Path.Combine(LogFolder, $"{pPrefix}_{pServerName}_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
            }
        }

        public static bool CanCreateLogFile()
        {
            try
            {
                Directory.CreateDirectory(LogFolder);
                string testFile = Path.Combine(LogFolder, Guid.NewGuid() + ".tmp");
                File.WriteAllText(testFile, "");
                File.Delete(testFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs one line. Debug lines are kept only in debug mode unless the log limits are overridden.
        /// </summary>
        public static void Log(string pText, bool pWriteToFile = true, bool showInConsole = true, bool tag_blink_em = false,
            bool isDebug = false, bool pShowMessageBox = false, bool returnLogAtVerboseLevel = false, bool overrideLogLimits = false)
        {
            if (isDebug && !DebugMode && !overrideLogLimits)
            {
                return;
            }
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {(tag_blink_em ? "*** " : "")}{pText}";
            if (showInConsole)
            {
                Console.WriteLine(line);
            }
            if (pWriteToFile)
            {
                lock (_lock)
                {
                    try
                    {
                        if (_logFilePath == null)
                        {
                            StartLogging("Diag", "", 0);
                        }
                        File.AppendAllText(_logFilePath, line + Environment.NewLine);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("(error) unable to write to log file: " + ex.Message);
                    }
                }
            }
            if (pShowMessageBox && !SuppressPopups)
            {
                MessageBox.Show(pText);
            }
        }
    }
}
