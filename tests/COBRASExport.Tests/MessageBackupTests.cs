using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calranex.Unity.Connection.COBRASExport;
using Calranex.Utility;
using Ionic.Zip;
using Xunit;

namespace COBRASExport.Tests
{
    public class MessageBackupTests : StandInTest
    {
        private const string Smith = "00000010-0000-4000-8000-000000000001", Kim = "00000010-0000-4000-8000-000000000004";

        private static void ServeMessage(string pUser, string pMessageId, bool pSecure, int pParts)
        {
            string user = Path.Combine(StandIn.DataFolder, "messages", pUser);
            if (!Directory.Exists(user))
            {
                StandIn.MakeFolder(user);
            }
            string folder = StandIn.MakeFolder(Path.Combine(user, pMessageId));
            File.WriteAllText(Path.Combine(folder, "message.json"), "{\"Subject\": \"Message " + pMessageId + "\", \"SenderSmtpAddress\": \"caller@example.com\", " +
                "\"ArrivalTime\": \"" + DateTime.Now.AddDays(-1).ToString("s") + "\", \"Private\": false, \"Read\": true, \"Urgent\": false, " +
                "\"Secure\": " + pSecure.ToString().ToLower() + ", \"CallerAni\": \"5551234\", \"Rfc822MessageId\": \"<" + pMessageId + "@example.com>\"}");
            for (int part = 0; part < pParts; part++)
            {
                File.Copy(Path.Combine(StandIn.DataFolder, "voicefiles/g1.wav"), Path.Combine(folder, part + ".wav"), true);
            }
        }

        /// <summary>
        /// Runs a backup with messages from the main window; returns what the run logged.
        /// </summary>
        private static string BackupWithMessages(string pCommandLine, out string pFolder)
        {
            pFolder = StandIn.NewFolder();
            FormMain form = StandIn.MainWindow(pFolder);
            ApplicationCommandLineFunctions.CommandLineArguments = pCommandLine;
            form.checkGreetings.Checked = false;
            form.checkMessages.Checked = true;
            form.checkSecureMessages.Checked = true;
            typeof(FormMain).GetField("_secureMessagePassword", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, "Secret123");
            Logger.Log("Backup with messages");
            long logStart = new FileInfo(Logger.CurrentLogFileName).Length;
            StandIn.RunBackup(form);
            ApplicationCommandLineFunctions.CommandLineArguments = "";
            string log = File.ReadAllText(Logger.CurrentLogFileName);
            return log.Substring((int)Math.Min(logStart, log.Length));
        }

        [Fact]
        public void RestMessageBackupFetchesEachMessageAndStopsAtTheMimeLicenceCheck()
        {
            ServeMessage(Smith, "two-part", false, 2);
            ServeMessage(Kim, "secure", true, 1);
            string log = BackupWithMessages("/UseCUMI", out string folder);
            Assert.Contains("Message two-part", log);
            Assert.Contains("Message secure", log);
            Assert.DoesNotContain("fetching message attachment", log);
            Assert.DoesNotContain("failed to combine multiple part message", log);
            Assert.Equal(2, log.Split(new[] { "failed to create email file from message details" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(2L, StandIn.Scalar(Directory.GetFiles(folder, "UnityData_Backup_*").Single(), "SELECT COUNT(*) FROM COS"));
            Assert.Equal(0L, StandIn.Scalar(Directory.GetFiles(folder, "UnityMessage_Backup_*").Single(), "SELECT COUNT(*) FROM Messages"));
        }

        [Fact]
        public void ImapMessageBackupStopsAtItsLicenceCheck()
        {
            string log = BackupWithMessages("", out string folder);
            Assert.Contains("Failed registering the ChilKat software IMAP control", log);
            Assert.Equal(2L, StandIn.Scalar(Directory.GetFiles(folder, "UnityData_Backup_*").Single(), "SELECT COUNT(*) FROM COS"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MessagesAreStoredZippedAndSecureOnesEncrypted(bool pSecure)
        {
            StandIn.LogIn();
            string folder = StandIn.NewFolder();
            var email = new Chilkat.Email();
            Assert.True(email.SetFromMimeText("From: caller@example.com\r\nTo: jsmith@example.com\r\nSubject: Left a message\r\n" +
                "Date: Tue, 15 Dec 2026 10:00:00 +0000\r\nContent-Type: text/plain\r\n\r\nHello"));
            var detail = new ConnectionCUMIMessageFunctions.MessageDetail
            {
                RecipientAlias = "jsmith", RecipientObjectId = Smith, CallerAni = "5551234", Urgent = true, Secure = pSecure
            };
            using (var messages = new ConnectionCUMIMessageFunctions(folder, GlobalItems.CurrentConnectionServer, null, true, "Secret123", ProcessingPriorityLevels.High, ""))
            {
                Assert.True((bool)StandIn.Call(messages, "AddMessageToAccessDatabase", email, detail));
            }
            string database = Directory.GetFiles(folder, "UnityMessage_Backup_*").Single();
            Assert.Equal("caller@example.com|jsmith|" + Smith + "|Left a message|5551234|1|" + (pSecure ? 1 : 0),
                StandIn.Scalar(database, "SELECT FromAddress || '|' || ToAlias || '|' || ToSubscriberObjectID || '|' || Subject || '|' || CallerANI || '|' || PriorityUrgent || '|' || IsSecure FROM Messages"));
            using (var zip = ZipFile.Read(new MemoryStream((byte[])StandIn.Scalar(database, "SELECT MessageAttachment FROM Messages"))))
            {
                ZipEntry entry = zip.Entries.Single();
                Assert.Equal(pSecure, entry.UsesEncryption);
                var eml = new MemoryStream();
                entry.ExtractWithPassword(eml, "Secret123");
                Assert.Contains("Subject: Left a message", System.Text.Encoding.UTF8.GetString(eml.ToArray()));
            }
        }

        [Fact]
        public void MessageThatTheBackupDatabaseCannotTakeIsNotReportedAdded()
        {
            StandIn.LogIn();
            var email = new Chilkat.Email();
            Assert.True(email.SetFromMimeText("From: caller@example.com\r\nSubject: Left a message\r\nContent-Type: text/plain\r\n\r\nHello"));
            using (var messages = new ConnectionCUMIMessageFunctions(StandIn.NewFolder(), GlobalItems.CurrentConnectionServer, null, false, "", ProcessingPriorityLevels.High, ""))
            {
                StandIn.Field<AccessDatabaseHelper>(messages, "_accessDatabaseHelper").Dispose();
                Assert.False((bool)StandIn.Call(messages, "AddMessageToAccessDatabase", email,
                    new ConnectionCUMIMessageFunctions.MessageDetail { RecipientAlias = "jsmith", RecipientObjectId = Smith }));
            }
        }

        [Fact]
        public void ImapMessageKeepsItsCallerNumber()
        {
            var email = new Chilkat.Email();
            Assert.True(email.SetFromMimeText("From: caller@example.com\r\nX-CalranexUnity-CallerAni: 5551234\r\nContent-Type: text/plain\r\n\r\nHello"));
            // made without its constructor, which stops at the IMAP library's licence check
            var messages = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ConnectionIMAPMessageFunctions));
            var arguments = new object[] { email, false, false, false, false, false, null };
            Assert.True((bool)StandIn.Call(messages, "GetConnectionPropertiesFromMessageHeader", arguments));
            Assert.Equal("5551234", arguments[6]);
        }

        [Theory]
        [InlineData("", "", "The password cannot be empty")]
        [InlineData("Abcdefg1", "Abcdefg2", "The two passwords you entered do not match.")]
        [InlineData("Abcde1", "Abcde1", "The password must be 8 to 20 characters in length")]
        [InlineData("Abcdefgh", "Abcdefgh", "The password must contain at least one digit.")]
        [InlineData("ABCDEFG1", "ABCDEFG1", "The password must contain at least 1 lower case letter.")]
        [InlineData("abcdefg1", "abcdefg1", "The password must contain at least 1 upper case letter.")]
        [InlineData("Abcdefg1", "Abcdefg1", null)]
        public void SecureMessagePasswordRules(string pPassword, string pConfirmation, string pMessage)
        {
            var form = new FormGatherSecureMessagePassword();
            form.Show();
            StandIn.Field<TextBox>(form, "textPassword").Text = pPassword;
            StandIn.Field<TextBox>(form, "textConfirmPassword").Text = pConfirmation;
            var shown = StandIn.MessagesShownBy(() => StandIn.Call(form, "ButtonOk_Click", form, EventArgs.Empty));
            Assert.Equal(pMessage == null ? new string[0] : new[] { pMessage }, shown);
            Assert.Equal(pMessage == null ? pPassword : null, form.SecureMessagePassword);
            form.Close();
        }
    }
}
