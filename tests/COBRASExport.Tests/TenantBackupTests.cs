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
    public class TenantBackupTests : StandInTest
    {
        private static void SetServerVersion(string pVersion)
        {
            var psql = new ProcessStartInfo("runuser", $"-u postgres -- psql -h {StandIn.Top}/stubs/server/run/pg -p 20532 -d unitydirdb -v ON_ERROR_STOP=1 -v version={pVersion}")
            {
                UseShellExecute = false, RedirectStandardInput = true
            };
            using (Process process = Process.Start(psql))
            {
                process.StandardInput.WriteLine("UPDATE vw_LocalVMS SET Version = :'version';");
                process.StandardInput.Close();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            StandIn.Prepare();
            GlobalItems.CurrentConnectionServer = new ConnectionServer();
            StandIn.LogIn();
        }

        private static System.Collections.Generic.List<TenantDetail> SelectTenant(string pAlias)
        {
            var select = new FormSelectTenant();
            select.Show();
            StandIn.Field<System.Windows.Forms.ComboBox>(select, "comboBoxtenant").Text = pAlias;
            StandIn.Call(select, "ButtonOk_Click", select, EventArgs.Empty);
            return select.TenantList;
        }

        [Fact]
        public void UnknownTenantAliasKeepsTheDialogOpen()
        {
            StandIn.LogIn();
            var select = new FormSelectTenant();
            select.Show();
            StandIn.Field<System.Windows.Forms.ComboBox>(select, "comboBoxtenant").Text = "nobody";
            var shown = StandIn.MessagesShownBy(() => StandIn.Call(select, "ButtonOk_Click", select, EventArgs.Empty));
            Assert.Equal(new[] { "Please select valid tenant alias for backup !!!" }, shown);
            Assert.True(select.Visible);
            Assert.Empty(select.TenantList);
            select.Close();
        }

        [Theory]
        [InlineData("10.0.1.10000-10")]
        [InlineData("14.0.1.10000-10")]
        public void TenantBackupHoldsTheChosenTenantsRowsOnly(string pVersion)
        {
            SetServerVersion(pVersion);
            try
            {
                var tenants = SelectTenant("acme");
                Assert.Equal("00000002-0000-4000-8000-000000000001", tenants.Single().ObjectId);

                string folder = StandIn.NewFolder();
                FormMain form = StandIn.MainWindow(folder);
                form.comboBackupType.SelectedItem = "Tenant";
                form._tenants = tenants;
                StandIn.RunBackup(form);

                string backup = Directory.GetFiles(folder, "*.MDB").Single();
                Assert.Equal("Acme Voice Mail User COS", StandIn.Scalar(backup, "SELECT group_concat(DisplayName) FROM COS"));
                Assert.Equal("Acme Partition", StandIn.Scalar(backup, "SELECT group_concat(Name) FROM CUC_Partition"));
                Assert.Equal(3L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM SMTPProxy WHERE SMTPAddress LIKE '%@acme.example.com'"));
                Assert.Equal(3L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM SMTPProxy"));
                Assert.Equal("acme", StandIn.Scalar(backup, "SELECT Alias FROM Tenant"));
                Assert.Equal("UnityMbxDb1", StandIn.Scalar(backup, "SELECT group_concat(DisplayName) FROM CUC_Mailstores"));
                Assert.Equal("Team Leads", StandIn.Scalar(backup, "SELECT group_concat(FirstName || ' ' || LastName) FROM AlternateNames WHERE PersonalGroupObjectID IS NOT NULL"));
            }
            finally
            {
                GlobalItems.BackupMode = COBRASBackupType.FullBackup;
                SetServerVersion("14.0.1.10000-10");
            }
        }

        [Fact]
        public void TenantBackupOfTwoTenantsHoldsTheRowsOfBoth()
        {
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            form.comboBackupType.SelectedItem = "Tenant";
            form._tenants = SelectTenant("acme").Concat(SelectTenant("globex")).ToList();
            try
            {
                StandIn.RunBackup(form);
            }
            finally
            {
                GlobalItems.BackupMode = COBRASBackupType.FullBackup;
            }

            string backup = Directory.GetFiles(folder, "*.MDB").Single();
            Assert.Equal("Acme Partition,Globex Partition", StandIn.Scalar(backup, "SELECT group_concat(Name) FROM (SELECT Name FROM CUC_Partition ORDER BY Name)"));
            Assert.Equal(6L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM SMTPProxy"));
            Assert.Equal("Acme Business Hours,Globex Business Hours", StandIn.Scalar(backup, "SELECT group_concat(DisplayName) FROM (SELECT DisplayName FROM CUC_ScheduleSets ORDER BY 1)"));
        }
    }
}
