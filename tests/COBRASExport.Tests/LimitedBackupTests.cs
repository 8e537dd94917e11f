using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Calranex.Unity.Connection.COBRASExport;
using Calranex.Utility;
using Xunit;

namespace COBRASExport.Tests
{
    public class LimitedBackupTests : StandInTest
    {
        private const string AcmeCos = "00000005-0000-4000-8000-000000000001", GlobexPhoneSystem = "00000004-0000-4000-8000-000000000002",
            AcmePartition = "00000003-0000-4000-8000-000000000001", AcmeList = "00000014-0000-4000-8000-000000000001";

        private static void Click(object pForm, string pHandler)
        {
            pForm.GetType().GetMethod(pHandler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pForm, new object[] { pForm, EventArgs.Empty });
        }

        /// <summary>
        /// Picks a selection type in the select-users dialog, fills its input, adds the matching users, selects all and
        /// presses OK; returns the users passed out.
        /// </summary>
        private static System.Collections.Generic.List<ConnectionUser> SelectUsers(string pSelectionType, Action<FormSelectUsers> pInput)
        {
            StandIn.LogIn();
            var form = new FormSelectUsers("Select users");
            form.Show();
            form.comboSubscriberSelectionType.Text = pSelectionType;
            pInput(form);
            Click(form, "buttonAddUsersToGrid_Click");
            form.SetCheckBoxForAllUsers(true);
            Click(form, "ButtonOk_Click");
            return form.UserList;
        }

        [Theory]
        [InlineData("All local users", "", "akim,bwilson,cgarcia,dlee,jsmith,mjones")]
        [InlineData("Users in this class of service", AcmeCos, "bwilson,jsmith,mjones")]
        [InlineData("Users associated with this phone system", GlobexPhoneSystem, "akim,cgarcia,dlee")]
        [InlineData("Users associated with this search partition", AcmePartition, "bwilson,jsmith,mjones")]
        [InlineData("Users in this extension range", "2001-2002", "akim,dlee")]
        [InlineData("Users with this string in their display name", "SMI", "jsmith")]
        [InlineData("Users in this public distribution list", AcmeList, "bwilson,jsmith,mjones")]
        public void EachSelectionTypeFindsExactlyTheMatchingUsers(string pSelectionType, string pInput, string pAliases)
        {
            var users = SelectUsers(pSelectionType, form =>
            {
                form.comboObjectList.SelectedValue = pInput;
                form.textObjectID.Text = pInput;
                form.textGeneric.Text = pInput;
                form.textExtLow.Text = pInput.Split('-')[0];
                form.textExtHigh.Text = pInput.Split('-').Last();
            });
            Assert.Equal(pAliases, string.Join(",", users.Select(u => u.Alias).OrderBy(a => a)));
        }

        [Fact]
        public void DistributionListSearchReturnsThePickedList()
        {
            StandIn.LogIn();
            FormSearchForDL search = FormSearchForDL.Default;
            search.Show();
            search.textSearch.Text = "ACME";
            search.buttonSearch.PerformClick();
            Assert.Single(search.listResults.Items);
            search.listResults.SelectedIndex = 0;
            search.buttonOk.PerformClick();
            Assert.False(FormSearchForDL.Default.CancelHit);
            Assert.Equal(AcmeList, FormSearchForDL.Default.DistributionListObjectId);
            Assert.Equal("Acme All Users", FormSearchForDL.Default.DistributionListDisplayName);
            search.Hide();
        }

        [Theory]
        [InlineData("", "2002", "You must enter a number for the low extension value")]
        [InlineData("2001", "", "You must enter a number for the high extension value")]
        [InlineData("20a1", "2002", "Only numbers are allowed for the low extension range value")]
        [InlineData("2003", "2001", "The low extension value must be lower than the high extension value")]
        public void ExtensionRangeProblemsShowTheirMessage(string pLow, string pHigh, string pMessage)
        {
            StandIn.LogIn();
            var form = new FormSelectUsers("Select users");
            form.Show();
            form.comboSubscriberSelectionType.Text = "Users in this extension range";
            form.textExtLow.Text = pLow;
            form.textExtHigh.Text = pHigh;
            Assert.Equal(new[] { pMessage }, StandIn.MessagesShownBy(() => Click(form, "buttonAddUsersToGrid_Click")));
            form.Close();
        }

        [Fact]
        public void CsvImportAddsTheGoodLinesAndLogsTheOthers()
        {
            string folder = StandIn.NewFolder();
            string csv = Path.Combine(folder, "users.csv");
            File.WriteAllLines(csv, new[] { "ALIAS,EXTENSION", "jsmith,", ",2002", "nobody,", "short" });
            var users = SelectUsers("Users in this CSV file", form => form.textGeneric.Text = csv);
            Assert.Equal(new[] { "dlee", "jsmith" }, users.Select(u => u.Alias).OrderBy(a => a));
            string failures = File.ReadAllText(Directory.GetFiles(folder, "PARSING_FAILURES_*").Single());
            Assert.Contains("nobody,,No match found", failures);
            Assert.Contains("short,Invalid column count", failures);
        }

        [Fact]
        public void SecondCsvImportIsSelectedAsWell()
        {
            StandIn.LogIn();
            string csv = Path.Combine(StandIn.NewFolder(), "users.csv");
            var form = new FormSelectUsers("Select users");
            form.Show();
            form.comboSubscriberSelectionType.Text = "Users in this CSV file";
            form.textGeneric.Text = csv;
            File.WriteAllLines(csv, new[] { "ALIAS", "jsmith" });
            Click(form, "buttonAddUsersToGrid_Click");
            File.WriteAllLines(csv, new[] { "ALIAS", "akim" });
            Click(form, "buttonAddUsersToGrid_Click");
            Click(form, "ButtonOk_Click");
            Assert.Equal("akim", form.UserList.Single().Alias);
        }

        [Fact]
        public void LimitedBackupHoldsTheSelectedUsersRowsOnly()
        {
            StandIn.Prepare();
            ApplicationCommandLineFunctions.CommandLineArguments = "/LimitedBackup";
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            form.comboBackupType.SelectedItem = "Limited";
            form._limitedBackupUsers = SelectUsers("Users in this extension range", f => { f.textExtLow.Text = "1001"; f.textExtHigh.Text = "2001"; })
                .Where(u => u.Alias == "jsmith" || u.Alias == "akim").ToList();
            StandIn.RunBackup(form);
            ApplicationCommandLineFunctions.CommandLineArguments = "";
            GlobalItems.BackupMode = COBRASBackupType.FullBackup;
            Assert.Equal(ConnectionStatus.Connected, GlobalItems.CurrentConnectionServer.DatabaseConnectionStatus);

            string backup = Directory.GetFiles(folder, "*.MDB").Single();
            Assert.Equal("00000010-0000-4000-8000-000000000001,00000010-0000-4000-8000-000000000004",
                StandIn.Scalar(backup, "SELECT group_concat(SubscriberObjectID) FROM (SELECT SubscriberObjectID FROM CUC_NotificationDeviceHTML ORDER BY 1)"));
            Assert.Equal(2L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM SMTPProxy"));
            // Globex Support is reached from the selected users through akim's exit target alone
            Assert.Equal(1L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM CUC_GreetingStreams WHERE CallHandlerObjectId='00000011-0000-4000-8000-000000000024'"));
        }

        [Fact]
        public void HotModeFillsTheGivenDatabaseAndExits()
        {
            StandIn.Prepare();
            string database = Path.Combine(StandIn.NewFolder(), "hot.mdb");
            File.Copy(Path.Combine(StandIn.ProgramFolder, "emptyBackup.mdb"), database);
            StandIn.Scalar(database, "INSERT INTO ObjectsToBackup VALUES ('00000011-0000-4000-8000-000000000001', '00000010-0000-4000-8000-000000000001', 1, 'John Smith', 1)");
            var start = new ProcessStartInfo("mono", $"COBRASExport.exe /HotModeTarget=[{database}] /Server=[localhost] /Login=[backupadmin] /PW=[backupadmin]")
            {
                WorkingDirectory = StandIn.ProgramFolder, UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(120000));
                Assert.Equal(0, program.ExitCode);
            }
            Assert.Equal("00000010-0000-4000-8000-000000000001", StandIn.Scalar(database, "SELECT group_concat(SubscriberObjectID) FROM CUC_NotificationDeviceHTML"));
            Assert.Equal(1L, StandIn.Scalar(database, "SELECT COUNT(*) FROM SMTPProxy"));
        }
    }
}
