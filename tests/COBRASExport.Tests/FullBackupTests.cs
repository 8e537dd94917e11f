using System;
using System.IO;
using System.Linq;
using Calranex.Unity.Connection.COBRASExport;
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
