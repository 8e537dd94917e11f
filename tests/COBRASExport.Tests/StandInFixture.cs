using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Calranex.Unity.Connection.COBRASExport;
using Calranex.Utility;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace COBRASExport.Tests
{
    /// <summary>
    /// The base of every test class: after each test, deletes the folders that it made and puts the program's settings.mdb back as
    /// it was before the test.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        private static readonly string ProgramSettings = Path.Combine(StandIn.ProgramFolder, "settings.mdb");
        private readonly byte[] _programSettings = File.ReadAllBytes(ProgramSettings);

        public void Dispose()
        {
            foreach (string folder in StandIn.MadeFolders.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
            StandIn.MadeFolders.Clear();
            if (!File.ReadAllBytes(ProgramSettings).SequenceEqual(_programSettings))
            {
                File.WriteAllBytes(ProgramSettings, _programSettings);
            }
        }
    }

    /// <summary>
    /// Puts the program's files where the program looks for them (Application.StartupPath is the test host's folder),
    /// points its ODBC setting at the server's stand-in (in the test host and beside the program) and logs into it.
    /// </summary>
    public static class StandIn
    {
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string ProgramFolder = Path.Combine(Top, "src/bin/Debug/net48");
        public static readonly string DataFolder = Path.Combine(Top, "stubs/server/run/data");
        public const string Server = "localhost", Login = "backupadmin", Password = "backupadmin";
        private static bool _ready;

        public static void Prepare()
        {
            if (_ready)
            {
                return;
            }
            foreach (string file in new[] { "emptyBackup.mdb", "emptyMessages.mdb", "settings.mdb", "beep.wav" })
            {
                File.Copy(Path.Combine(ProgramFolder, file), Path.Combine(Application.StartupPath, file), true);
            }
            File.Copy(Path.Combine(Top, "stubs/server/odbc.local.config"), Path.Combine(ProgramFolder, "odbc.local.config"), true);
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "WavTools"));
            File.Copy(Path.Combine(ProgramFolder, "WavTools/wavcat.exe"), Path.Combine(Application.StartupPath, "WavTools/wavcat.exe"), true);
            ConnectionServer.OdbcConnectionStringTemplate = XDocument.Load(Path.Combine(Top, "stubs/server/odbc.local.config"))
                .Descendants("add").First().Attribute("value").Value;
            ApplicationCommandLineFunctions.CommandLineArguments = "";
            Logger.SuppressPopups = true;
            _ready = true;
        }

        public static void LogIn()
        {
            Prepare();
            if (GlobalItems.CurrentConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected)
            {
                Assert.True(GlobalItems.CurrentConnectionServer.LoginDatabaseBlocking(Login, Password, Server, "", ""));
            }
        }

        /// <summary>
        /// A main window for a full backup into the folder given.
        /// </summary>
        public static FormMain MainWindow(string pFolder)
        {
            LogIn();
            GlobalItems.BackupMode = COBRASBackupType.FullBackup;
            var form = new FormMain();
            form.Show();
            form.textBackupFolder.Text = pFolder;
            return form;
        }

        /// <summary>
        /// Starts the backup (Start, unless another start is given) and waits for the run to end.
        /// </summary>
        public static void RunBackup(FormMain pForm, Action pStart = null)
        {
            bool done = false;
            pForm.BackupCompleted += () => done = true;
            (pStart ?? (() => pForm.ButtonStart_Click(pForm, EventArgs.Empty)))();
            Assert.True(WaitFor(() => done, 300));
            pForm.Hide();
        }

        public static string NewFolder()
        {
            return MakeFolder(Path.Combine(Path.GetTempPath(), "backup-test-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Makes a folder that StandInTest deletes when the test ends.
        /// </summary>
        public static string MakeFolder(string pFolder)
        {
            Directory.CreateDirectory(pFolder);
            MadeFolders.Add(pFolder);
            return pFolder;
        }

        internal static readonly System.Collections.Generic.List<string> MadeFolders = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Pumps the UI thread's messages until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> pCondition, int pSeconds = 120)
        {
            DateTime end = DateTime.Now.AddSeconds(pSeconds);
            while (!pCondition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return pCondition();
        }

        /// <summary>
        /// The first value that the SQL gives in a backup database, with the values bound in order to its "?" parameters.
        /// </summary>
        public static object Scalar(string pDatabase, string pSql, params object[] pValues)
        {
            using (var connection = new SqliteConnection("Data Source=" + pDatabase))
            {
                connection.Open();
                using (var command = new SqliteCommand(pSql, connection))
                {
                    foreach (object value in pValues)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Opens a settings database the way the login window does at start, with the columns and table it adds.
        /// </summary>
        public static void OpenSettings(string pPath)
        {
            Prepare();
            Assert.True(SettingsAccessDatabaseFunctions.OpenDatabase(pPath));
            Call(new FormRemoteLoginForm(), "AddNewSettingsColumnsIfNecessary");
        }

        /// <summary>
        /// Runs an action on the UI thread, closing each message box it shows; returns the messages shown.
        /// </summary>
        public static System.Collections.Generic.List<string> MessagesShownBy(Action pAction)
        {
            var shown = new System.Collections.Generic.List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        shown.Add(Field<string>(box, "msgbox_text"));
                        box.Close();
                    }
                };
                timer.Start();
                pAction();
            }
            return shown;
        }

        public static object Call(object pTarget, string pMethod, params object[] pArguments)
        {
            return pTarget.GetType().GetMethod(pMethod, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(pTarget, pArguments);
        }

        public static T Field<T>(object pTarget, string pField)
        {
            return (T)pTarget.GetType().GetField(pField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pTarget);
        }

        public static string ServerValue(string pSql)
        {
            return GlobalItems.CurrentConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(pSql);
        }
    }
}
