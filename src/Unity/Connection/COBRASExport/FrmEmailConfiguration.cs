/*
 * Edits the mail alert settings for scheduled export runs in one dialog, and keeps one shared
 * instance reachable through Default. On Load the stored settings fill the controls, and the
 * enable box then decides which inputs can be edited. Recipients are list items while editing.
 * They are joined into one comma-separated string for saving or sending, and split back apart when
 * loading. The test send and OK both call AreEmailSettingsValid first, and it only checks anything
 * while alerts are enabled.
 */
using System;
using System.Windows.Forms;
using Calranex.Unity.Connection.COBRASExport.Properties;
using Calranex.Utility;
using Microsoft.VisualBasic;

namespace Calranex.Unity.Connection.COBRASExport
{
    public partial class FrmEmailConfiguration : Form
    {
        public FrmEmailConfiguration()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
        }

        #region Default Instance

        /// <summary>
        /// Shared form handed out by Default; while it is empty, the constructor claims it for the
        /// first form built.
        /// </summary>
        private static FrmEmailConfiguration _defaultInstance;

        /// <summary>
        /// Builds a form on first use or after the last one closed. Only forms built here get the
        /// FormClosed handler that clears the field, so the next call makes a new form instead of
        /// returning a disposed one.
        /// </summary>
        public static FrmEmailConfiguration Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new FrmEmailConfiguration();
                    _defaultInstance.FormClosed +=
                        DefaultInstanceFormClosed;
                }

                return _defaultInstance;
            }
        }

        private static void DefaultInstanceFormClosed(object sender,
            FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }
        #endregion

        private void UpdateEnabledStatusOfAllControls(bool pEnabledStatus)
        {
            buttonAddEmailAddress.Enabled = pEnabledStatus;
            buttonRemoveEmailAddress.Enabled = pEnabledStatus;
            buttonTestEmail.Enabled = pEnabledStatus;
            textFromEMail.Enabled = pEnabledStatus;
            textOutgoingEmailServer.Enabled = pEnabledStatus;
            textPassword.Enabled = pEnabledStatus;
            textSubject.Enabled = pEnabledStatus;
            textUserName.Enabled = pEnabledStatus;
            numericSMTPPort.Enabled = pEnabledStatus;
        }

        /// <summary>
        /// A check box's Click event fires after Checked has flipped, so the new state is read
        /// here.
        /// </summary>
        private void CheckEnableEmailNotificaitonsClick(object sender, EventArgs e)
        {
            UpdateEnabledStatusOfAllControls(checkEnableEmailNotificaitons.Checked);
        }

        private void FrmEmailConfigurationLoad(object sender, EventArgs e)
        {
            LoadEmailSettings();
            // Setting Checked in code raises no Click event, so the controls must be brought in
            // line by hand after loading.
            UpdateEnabledStatusOfAllControls(checkEnableEmailNotificaitons.Checked);
        }

        /// <summary>
        /// Checks run in order and stop at the first gap, showing one message. The password is
        /// never required. When alerts are off any values pass, so incomplete settings can still be
        /// saved.
        /// </summary>
        private bool AreEmailSettingsValid()
        {
            if (!checkEnableEmailNotificaitons.Checked)
            {
                return true;
            }

            if (listBoxEmailAddresses.Items.Count < 1)
            {
                MessageBox.Show(
                    "You must configure at least one email address as a target for notifications first.");
                return false;
            }

            if (textOutgoingEmailServer.Text.Length == 0)
            {
                MessageBox.Show(
                    "You must configure an outgoing email server for notifications first.");
                return false;
            }

            if (textUserName.Text.Length == 0)
            {
                MessageBox.Show(
                    "You must provide a user name for the SMTP server for notifications first.");
                return false;
            }


            if (textSubject.Text.Length == 0)
            {
                MessageBox.Show(
                    "You must configure a subject line for outbound notifications first.");
                return false;
            }

            if (textFromEMail.Text.Length == 0)
            {
                MessageBox.Show(
                    "You must configure a from email address (which can be the same as a to address) for outbound notifications first.");
                return false;
            }

            return true;
        }

        private void ButtonAddEmailAddressClick(object sender, EventArgs e)
        {
            // InputBox returns an empty string both on Cancel and on a blank entry, and both leave
            // the list unchanged. No duplicate check is made, so the same address can be added
            // twice.
            var email = Interaction.InputBox("Email address:", "New Email Address", "");
            
            if (email.Length == 0)
            {
                return;
            }

            if (!EmailNotifications.IsEmailAddressValid(email))
            {
                MessageBox.Show("Invalid email address");
                return;
            }

            listBoxEmailAddresses.Items.Add( email );
        }

        private void ButtonRemoveEmailAddressClick(object sender, EventArgs e)
        {
            if (listBoxEmailAddresses.Items.Count == 0)
            {
                return;
            }

            // SelectedIndex is -1 when no row is selected.
            if (listBoxEmailAddresses.SelectedIndex < 0)
            {
                return;
            }

            listBoxEmailAddresses.Items.RemoveAt( listBoxEmailAddresses.SelectedIndex );
        }

        private void ButtonTestEmailClick(object sender, EventArgs e)
        {
            string message;

            string to = "";

            if (!AreEmailSettingsValid())
            {
                return;
            }

            message = "Test message by COBRAS Export for email notification settings validation";

            // Example: items a@x and b@y give to = "a@x,b@y"; SaveEmailSettings uses the same
            // join.
            foreach (string email in listBoxEmailAddresses.Items)
            {
                if (to.Length > 0)
                {
                    to = to + "," + email;
                } else
                {
                    to = email;
                }
            }


            // Uses the current, unsaved control values, so a test can run before OK. The message
            // text is passed in two positions, and outputMessage carries the failure text shown
            // below.
            if (!EmailNotifications.SendMail(textOutgoingEmailServer.Text, textUserName.Text, textPassword.Text, (int)numericSMTPPort.Value, to, message, message, textFromEMail.Text, "", out var outputMessage, checkUseSsl.Checked, false ))
            {
                MessageBox.Show("Test Email send failed:" + outputMessage );
                return;
            }

            MessageBox.Show("Test Email sent.");
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            // An invalid entry keeps the dialog open. Cancel closes it through its DialogResult
            // without reaching this, so nothing is saved.
            if (!AreEmailSettingsValid())
            {
                return;
            }

            SaveEmailSettings();
            Close();
        }

          private void SaveEmailSettings()
          {
              string emails = "";

              foreach (string email in listBoxEmailAddresses.Items)
              {
                  if (emails.Length > 0)
                  {
                      emails = emails + "," + email;
                  } else
                  {
                      emails = email;
                  }
              }

              // The enabled flag is saved with the rest, so a disabled setup keeps its values for
              // later.
              SettingsAccessDatabaseFunctions.SaveEmailNotificationSettings(textOutgoingEmailServer.Text, textUserName.Text,textPassword.Text,(int)numericSMTPPort.Value,textSubject.Text,textFromEMail.Text,emails,checkEnableEmailNotificaitons.Checked,checkUseSsl.Checked);
          }
          
        private void LoadEmailSettings()
        {

            // When nothing is read, the designer defaults stay: port 25, the template subject and
            // alerts off.
            if (!SettingsAccessDatabaseFunctions.GetEmailNotificationSettings(out string server, out string user, out string password, out int port, out string subject, out string fromEmail, out string toEmails, out bool enabled, out bool ssl))
            {
                return;
            }

            textOutgoingEmailServer.Text = server;
            textUserName.Text = user;
            textPassword.Text = password;
            // The stored port must lie in the control's 1 to 999 range, otherwise NumericUpDown
            // rejects it with an exception.
            numericSMTPPort.Value = port;
            textSubject.Text = subject;
            textFromEMail.Text = fromEmail;
            checkEnableEmailNotificaitons.Checked = enabled;
            checkUseSsl.Checked = ssl;

            // Reverses the save join. An empty stored string splits into one empty piece, which
            // the loop skips, leaving no recipients.
            var toAddresses = toEmails.Split(new[] {','});

            // Clearing first keeps a second load from adding the addresses twice.
            listBoxEmailAddresses.Items.Clear();

            foreach (var address in toAddresses)
            {
                if (!string.IsNullOrEmpty(address))
                {
                    listBoxEmailAddresses.Items.Add( address );
                }
            }
        }

        private void ButtonHelpClick(object sender, EventArgs e)
        {
            GlobalItems.OpenHelpFile();
        }
    }
}
