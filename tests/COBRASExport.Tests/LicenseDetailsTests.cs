using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calranex.Unity.Connection.COBRASExport;
using Xunit;

namespace COBRASExport.Tests
{
    public class LicenseDetailsTests : StandInTest
    {
        private static string BackupWithLicenseDetails(string pCliPassword)
        {
            string folder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(folder);
            form.checkGreetings.Checked = false;
            form.checkLicenseDetails.Checked = true;
            form.textCliLogin.Text = "cliadmin";
            form.textCliPassword.Text = pCliPassword;
            StandIn.RunBackup(form);
            return Directory.GetFiles(folder, "*.MDB").Single();
        }

        [Fact]
        public void LicenseDetailsHoldTheHostIdAndMacTheServerReports()
        {
            var cli = new ProcessStartInfo("bash", Path.Combine(StandIn.Top, "stubs/server/cli.sh"))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            string mac;
            using (Process process = Process.Start(cli))
            {
                process.StandardInput.WriteLine("show network eth0 detail");
                process.StandardInput.WriteLine("exit");
                mac = process.StandardOutput.ReadToEnd().Split('\n').First(l => l.StartsWith("MAC Address")).Split(new[] { ": " }, 2, StringSplitOptions.None)[1].Trim().Replace(":", "");
            }
            string backup = BackupWithLicenseDetails("cliadmin");
            Assert.Equal(1L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM LicenseInfo"));
            Assert.Equal(mac, StandIn.Scalar(backup, "SELECT MAC FROM LicenseInfo"));
            Assert.Equal(mac, StandIn.Scalar(backup, "SELECT HostID FROM LicenseInfo"));
            Assert.Equal("localhost", StandIn.Scalar(backup, "SELECT ServerName FROM LicenseInfo"));
            Assert.Equal(6L, StandIn.Scalar(backup, "SELECT LicSubscribersUsed FROM LicenseInfo"));
        }

        [Fact]
        public void WrongCliPasswordStillWritesTheRowWithoutHostIdAndMac()
        {
            string backup = BackupWithLicenseDetails("wrong");
            Assert.Equal(1L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM LicenseInfo"));
            Assert.Equal("", StandIn.Scalar(backup, "SELECT MAC || HostID FROM LicenseInfo"));
        }
    }
}
