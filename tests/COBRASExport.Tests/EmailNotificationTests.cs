using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calranex.Unity.Connection.COBRASExport;
using Calranex.Utility;
using Xunit;

namespace COBRASExport.Tests
{
    public class EmailNotificationTests : StandInTest
    {
        private static FrmEmailConfiguration FilledIn()
        {
            StandIn.OpenSettings("");
            var form = new FrmEmailConfiguration();
            form.Show();
            StandIn.Field<CheckBox>(form, "checkEnableEmailNotificaitons").Checked = true;
            StandIn.Field<TextBox>(form, "textOutgoingEmailServer").Text = "127.0.0.1";
            StandIn.Field<TextBox>(form, "textUserName").Text = "mailer";
            StandIn.Field<TextBox>(form, "textPassword").Text = "secret";
            StandIn.Field<NumericUpDown>(form, "numericSMTPPort").Value = 25;
            StandIn.Field<TextBox>(form, "textSubject").Text = "Backup finished";
            StandIn.Field<TextBox>(form, "textFromEMail").Text = "backup@example.com";
            StandIn.Field<CheckBox>(form, "checkUseSsl").Checked = true;
            ListBox recipients = StandIn.Field<ListBox>(form, "listBoxEmailAddresses");
            recipients.Items.Clear();
            recipients.Items.Add("ops@example.com");
            recipients.Items.Add("admin@example.com");
            return form;
        }

        [Fact]
        public void SettingsSavedWithOkComeBackOnReopening()
        {
            FrmEmailConfiguration form = FilledIn();
            StandIn.Call(form, "ButtonOkClick", form, EventArgs.Empty);

            var again = new FrmEmailConfiguration();
            again.Show();
            Assert.True(StandIn.Field<CheckBox>(again, "checkEnableEmailNotificaitons").Checked);
            Assert.Equal("secret", StandIn.Field<TextBox>(again, "textPassword").Text);
            Assert.Equal("Backup finished", StandIn.Field<TextBox>(again, "textSubject").Text);
            Assert.True(StandIn.Field<CheckBox>(again, "checkUseSsl").Checked);
            Assert.Equal(new[] { "ops@example.com", "admin@example.com" }, StandIn.Field<ListBox>(again, "listBoxEmailAddresses").Items.Cast<string>());
            again.Close();
        }

        [Theory]
        [InlineData("listBoxEmailAddresses", "You must configure at least one email address as a target for notifications first.")]
        [InlineData("textOutgoingEmailServer", "You must configure an outgoing email server for notifications first.")]
        [InlineData("textUserName", "You must provide a user name for the SMTP server for notifications first.")]
        [InlineData("textSubject", "You must configure a subject line for outbound notifications first.")]
        [InlineData("textFromEMail", "You must configure a from email address (which can be the same as a to address) for outbound notifications first.")]
        public void EnabledNotificationsNeedEachSetting(string pEmptied, string pMessage)
        {
            FrmEmailConfiguration form = FilledIn();
            Control emptied = StandIn.Field<Control>(form, pEmptied);
            (emptied as ListBox)?.Items.Clear();
            if (emptied is TextBox)
            {
                emptied.Text = "";
            }
            Assert.Equal(new[] { pMessage }, StandIn.MessagesShownBy(() => StandIn.Call(form, "ButtonOkClick", form, EventArgs.Empty)));
            Assert.True(form.Visible);
            form.Close();
        }

        [Theory]
        [InlineData(25, "Test Email sent.")]
        [InlineData(1, "Test Email send failed:")]
        public void TestMailGoesToEveryRecipientOrSaysWhy(int pPort, string pMessage)
        {
            string mail = Path.Combine(StandIn.Top, "stubs/server/run/mail");
            string[] mailBefore = Directory.GetFiles(mail);
            FrmEmailConfiguration form = FilledIn();
            StandIn.Field<CheckBox>(form, "checkUseSsl").Checked = false;
            StandIn.Field<NumericUpDown>(form, "numericSMTPPort").Value = pPort;
            Assert.StartsWith(pMessage, StandIn.MessagesShownBy(() => StandIn.Call(form, "ButtonTestEmailClick", form, EventArgs.Empty)).Single());
            string[] sent = Directory.GetFiles(mail).Except(mailBefore).Select(File.ReadAllText).ToArray();
            Assert.Equal(pPort == 25 ? 1 : 0, sent.Length);
            Assert.All(sent, m => Assert.Contains("ops@example.com, admin@example.com", m));
            form.Close();
        }

        [Fact]
        public void SilentRunWritesTheSavedBackupAndMailsTheLog()
        {
            string folder = StandIn.NewFolder();
            string mail = Path.Combine(StandIn.Top, "stubs/server/run/mail");
            string[] mailBefore = Directory.GetFiles(mail);
            StandIn.OpenSettings(Path.Combine(StandIn.ProgramFolder, "settings.mdb"));
            SettingsAccessDatabaseFunctions.AddServerLoginInfo(StandIn.Server, StandIn.Login, 20532, StandIn.Password, false, "", "", false);
            SettingsAccessDatabaseFunctions.SaveBackupSettings(StandIn.Server, new Dictionary<string, object>
            {
                { "BackupFolder", folder }, { "IncludeVoiceNames", true }, { "IncludeGreetings", true }, { "IncludeMessages", false }
            });
            SettingsAccessDatabaseFunctions.SaveEmailNotificationSettings("127.0.0.1", "mailer", "secret", 25, "Scheduled backup of %Connection_Server%", "backup@example.com",
                "ops@example.com,admin@example.com", true, false);
            StandIn.OpenSettings("");

            var start = new ProcessStartInfo("mono", "COBRASExport.exe /Silent=[localhost]") { WorkingDirectory = StandIn.ProgramFolder, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(300000));
                Assert.Equal(0, program.ExitCode);
            }
            string backup = Directory.GetFiles(folder, "*.MDB").Single();
            Assert.Equal(2L, StandIn.Scalar(backup, "SELECT COUNT(*) FROM COS"));
            string sent = File.ReadAllText(Directory.GetFiles(mail).Except(mailBefore).Single());
            Assert.Contains("Subject: Scheduled backup of localhost", sent);
            Assert.Contains("ops@example.com", sent);
            Assert.Contains("admin@example.com", sent);
            Assert.Contains("content-disposition: attachment; filename=diag_localhost_", sent.ToLower());
        }
    }
}
