using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Calranex.Unity.Connection.COBRASExport;
using Ionic.Zip;
using Xunit;

namespace COBRASExport.Tests
{
    public class FullBackupTests : StandInTest
    {
        [Fact]
        public void FullBackupHoldsTheServedRowsAndGreetings()
        {
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            StandIn.RunBackup(form);

            string backup = Directory.GetFiles(folder, "*.MDB").Single();
            Assert.Equal(Path.GetFileName(backup), Path.GetFileName(form.LastBackupFilePath.Replace('\\', '/')));
            Assert.Equal(StandIn.ServerValue("SELECT COUNT(*) FROM vw_COS"), StandIn.Scalar(backup, "SELECT COUNT(*) FROM COS").ToString());
            Assert.Equal(StandIn.ServerValue("SELECT COUNT(*) FROM vw_LocationVMS"), StandIn.Scalar(backup, "SELECT COUNT(*) FROM Locations").ToString());
            Assert.Equal(StandIn.ServerValue("SELECT COUNT(StreamFile) FROM vw_GreetingStreamFile"), StandIn.Scalar(backup, "SELECT COUNT(*) FROM CUC_GreetingStreams").ToString());
            Assert.Equal(StandIn.ServerValue("SELECT COUNT(Alias) FROM vw_DistributionListMember"), StandIn.Scalar(backup, "SELECT COUNT(*) FROM PublicDistributionListMembers").ToString());
            string stream = StandIn.Scalar(backup, "SELECT StreamName FROM CUC_GreetingStreams ORDER BY [index] LIMIT 1").ToString();
            var blob = (byte[])StandIn.Scalar(backup, "SELECT Greeting FROM CUC_GreetingStreams WHERE StreamName=?", stream);
            Assert.Equal(File.ReadAllBytes(Path.Combine(StandIn.DataFolder, "voicefiles", stream)), blob);
            Assert.Equal(File.ReadAllText(Path.Combine(StandIn.DataFolder, "key")), StandIn.Scalar(backup, "SELECT CCMEncryptionKey FROM CCMEncryptionKey"));
            Assert.Equal(StandIn.ServerValue("SELECT string_agg(DISTINCT CredentialPolicyObjectID, ',' ORDER BY CredentialPolicyObjectID) FROM vw_Credential"),
                StandIn.Scalar(backup, "SELECT group_concat(ObjectId) FROM (SELECT ObjectId FROM CredentialPolicy ORDER BY ObjectId)"));
        }

        [Theory]
        [InlineData("12.5.1.100-18", true)]
        [InlineData("12.5.1.300", true)]
        [InlineData("12.5.1.100-5", false)]
        public void EncryptionKeyNeedsAServerWithTheFix(string pVersion, bool pValid)
        {
            var server = new Calranex.Utility.ConnectionServer();
            typeof(Calranex.Utility.ConnectionServer).GetProperty("UnityVersionString").SetValue(server, pVersion);
            Assert.Equal(pValid, EncryptionKeyHelper.IsConnectionVersionValid(server.IsConnectionVersionAtLeast));
        }

        [Fact]
        public void BackupDatabaseKeepsTheColumnsAfterANullAndReportsABadQuery()
        {
            StandIn.Prepare();
            string database = Path.Combine(StandIn.NewFolder(), "backup.mdb");
            File.Copy(Path.Combine(StandIn.ProgramFolder, "emptyBackup.mdb"), database);
            using (var helper = new AccessDatabaseHelper(database))
            {
                helper.AddValue("ObjectID", null);
                helper.AddValue("DisplayName", "Acme Weekdays");
                Assert.True(helper.CommitValues("CUC_Schedules"));
                Assert.False(helper.FillDataReader("SELECT NoSuchColumn FROM CUC_Schedules", out _).Successful);
            }
            Assert.Equal("Acme Weekdays", StandIn.Scalar(database, "SELECT DisplayName FROM CUC_Schedules"));
        }

        [Fact]
        public void GreetingsForAZipStayInTheDatabaseWhenTheZipLibraryRefuses()
        {
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            ApplicationCommandLineFunctions.CommandLineArguments = "/StoreGreetingsInZip";
            Calranex.Utility.Logger.Log("Backup with greetings for a ZIP archive");
            long logStart = new FileInfo(Calranex.Utility.Logger.CurrentLogFileName).Length;
            try
            {
                StandIn.RunBackup(form);
            }
            finally
            {
                ApplicationCommandLineFunctions.CommandLineArguments = "";
            }
            Assert.Contains("greetings cannot be stored in a ZIP archive, they are stored in the backup database instead",
                File.ReadAllText(Calranex.Utility.Logger.CurrentLogFileName).Substring((int)logStart));
            string backup = Directory.GetFiles(folder, "*.MDB").Single();
            Assert.Equal(StandIn.Scalar(backup, "SELECT COUNT(*) FROM CUC_GreetingStreams"), StandIn.Scalar(backup, "SELECT COUNT(Greeting) FROM CUC_GreetingStreams"));
            Assert.Empty(Directory.GetFiles(folder, "*.zip"));
        }

        [Fact]
        public void GreetingsZippedOneByOneFromAFolderWithoutATrailingSeparatorAreAllStored()
        {
            using (var zip = ZipFile.Read(ZipOneByOne(StandIn.NewFolder(), "")))
            {
                Assert.Equal(new[] { "a.wav", "b.wav" }, zip.EntryFileNames.OrderBy(n => n));
            }
        }

        [Fact]
        public void FirstGreetingZippedOneByOneIsEncryptedAndRemovedLikeTheNext()
        {
            string folder = StandIn.NewFolder();
            using (var zip = ZipFile.Read(ZipOneByOne(folder + "\\", "Secret123")))
            {
                Assert.All(zip.Entries, entry => Assert.True(entry.UsesEncryption));
            }
            Assert.Empty(Directory.GetFiles(folder, "*.wav"));
        }

        /// <summary>
        /// Adds two greetings from the folder one by one, deleting each after it is added, to an archive made behind the
        /// ZIP library's licence check; returns the archive's path.
        /// </summary>
        private static string ZipOneByOne(string pRoot, string pPassword)
        {
            string zip = Path.Combine(pRoot.TrimEnd('\\'), "greetings.zip");
            var archive = (FileArchiveHelper)FormatterServices.GetUninitializedObject(typeof(FileArchiveHelper));
            GC.SuppressFinalize(archive);
            typeof(FileArchiveHelper).GetField("_zipArchive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(archive, new Chilkat.Zip { FileName = zip });
            typeof(FileArchiveHelper).GetField("_archivePassword", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(archive, pPassword);
            foreach (string name in new[] { "a.wav", "b.wav" })
            {
                File.Copy(Path.Combine(StandIn.DataFolder, "voicefiles/g1.wav"), Path.Combine(pRoot.TrimEnd('\\'), name));
                Assert.True((bool)StandIn.Call(archive, "AddFileToArchive_Single", name, pRoot, ""));
            }
            return zip;
        }

        [Fact]
        public void DisposeWaitsUntilEveryQueuedVoiceNameIsStored()
        {
            StandIn.LogIn();
            string backup = Path.Combine(StandIn.NewFolder(), "backup.mdb");
            File.Copy(Path.Combine(StandIn.ProgramFolder, "emptyBackup.mdb"), backup);
            StandIn.Scalar(backup, "INSERT INTO PublicDistributionLists (ObjectID) WITH RECURSIVE n(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i < 249) SELECT 'list' || i FROM n");
            var streams = new ConnectionStreamBackupFunctions(new AccessDatabaseHelper(backup), GlobalItems.CurrentConnectionServer, null, ProcessingPriorityLevels.Low, null);
            for (int i = 0; i < 250; i++)
            {
                streams.AddStreamToDownload(StreamObjectType.VoiceName, "Voice Name", Calranex.Utility.UnityObjectType.DistributionList, "List " + i,
                    "ObjectID='list" + i + "'", "PublicDistributionLists", "VoiceName", "dl1.wav");
            }
            // started from a worker thread, as the backup run starts it
            System.Threading.Tasks.Task.Run(streams.StartProcessingStreams).Wait();
            streams.Dispose();
            Assert.Equal(250L, StandIn.Scalar(backup, "SELECT COUNT(VoiceName) FROM PublicDistributionLists"));
        }

        [Fact]
        public void CancelStopsTheRun()
        {
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            StandIn.RunBackup(form, () =>
            {
                form.ButtonStart_Click(form, EventArgs.Empty);
                form.ButtonCancel_Click(form, EventArgs.Empty);
            });
            GlobalItems.UserCancelationRequested = false;
            Assert.Equal("Backup canceled", form.labelStatus.Text);
            Assert.Equal(0L, StandIn.Scalar(Directory.GetFiles(folder, "*.MDB").Single(), "SELECT COUNT(*) FROM CUC_GreetingStreams"));
        }

        [Fact]
        public void StartWithoutAnExistingFolderWritesNothing()
        {
            string folder = Path.Combine(StandIn.NewFolder(), "missing");
            FormMain form = StandIn.MainWindow(folder);
            long logStart = new FileInfo(Calranex.Utility.Logger.CurrentLogFileName).Length;
            form.ButtonStart_Click(form, EventArgs.Empty);
            Assert.Contains("You must select an existing folder to write the backup to.",
                File.ReadAllText(Calranex.Utility.Logger.CurrentLogFileName).Substring((int)logStart));
            Assert.False(Directory.Exists(folder));
            Assert.True(form.buttonStart.Enabled);
            form.Hide();
        }
    }
}
