using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Items shared by every part of the program: the server logged into, the backup mode and cancelation.
    /// </summary>
    internal static class GlobalItems
    {
        internal static ConnectionServer CurrentConnectionServer { get; set; } = new ConnectionServer();
        internal static COBRASBackupType BackupMode { get; set; } = COBRASBackupType.FullBackup;
        internal static bool UserCancelationRequested { get; set; }

        internal static void DeleteTempFile(string pPath, string pWarningText)
        {
            try
            {
                if (File.Exists(pPath))
                {
                    File.Delete(pPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(pWarningText + " " + pPath + ", error=" + ex.Message);
            }
        }

        internal static void FinalExit(bool pAskFirst)
        {
            if (pAskFirst && MessageBox.Show("Are you sure you want to exit?", "Exit", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }
            Logger.Log("Exiting application");
            CurrentConnectionServer.Dispose();
            Environment.Exit(0);
        }

        internal static void OpenHelpFile()
        {
            string helpFile = Path.Combine(Application.StartupPath, "COBRASExportHelp.html");
            try
            {
                // Windows opens the file with its browser; other systems hand it to the desktop's opener.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", "\"" + helpFile + "\"");
                }
                else
                {
                    Process.Start(helpFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("(error) unable to open the help file " + helpFile + ": " + ex.Message, true, true, false, false, true);
            }
        }
    }
}
