/*
 * Shows and edits the email notification settings. Load reads stored values into the controls, and
 * the checkbox turns the editing controls on or off. OK checks the entries and saves them as one
 * record. The test button sends a real message with the current entries, unsaved. Recipients live
 * only in the list box and are stored as one comma-joined string.
 */
using System;
using System.Windows.Forms;

using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
	{
	public partial class FormEmailConfiguration : Form
		{
		public FormEmailConfiguration()
			{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			}
		/// <summary>
		/// Leaves the checkbox, recipient list, OK, Cancel and Help enabled, so the user can always
		/// re-tick the box or close the dialog.
		/// </summary>
		private void UpdateEnabledStatusOfAllControls(bool pEnabledStatus)
			{
			this.buttonAddEmailAddress.Enabled = pEnabledStatus;
			this.buttonRemoveEmailAddress.Enabled = pEnabledStatus;
			this.buttonTestEmail.Enabled = pEnabledStatus;
			this.textFromEMail.Enabled = pEnabledStatus;
			this.textOutgoingEmailServer.Enabled = pEnabledStatus;
			this.textPassword.Enabled = pEnabledStatus;
			this.textSubject.Enabled = pEnabledStatus;
			this.textUserName.Enabled = pEnabledStatus;
			this.numericSMTPPort.Enabled = pEnabledStatus;
			}
		private void CheckEnableEmailNotificaitonsClick(object sender, EventArgs e)
			{
			UpdateEnabledStatusOfAllControls(checkEnableEmailNotificaitons.Checked);
			}
		/// <summary>
		/// Must run after LoadEmailSettings. Setting Checked from code does not raise Click, so the
		/// enabled state has to be applied here from the loaded value.
		/// </summary>
		void FormEmailConfigurationLoad(object sender, EventArgs e)
			{
			LoadEmailSettings();
			if(this.textSubject.Text.Length == 0)
				this.textSubject.Text = "COBRAS Export for Connection notification Email for %Connection_Server%";
			UpdateEnabledStatusOfAllControls(checkEnableEmailNotificaitons.Checked);
			}
		private bool AreEmailSettingsValid()
			{
			// With notifications off, no field is checked and OK saves whatever is entered. The
			// password is never required, so an empty one passes.
			if(checkEnableEmailNotificaitons.Checked == false)
				return true;
			if(listBoxEmailAddresses.Items.Count < 1)
				{
				MessageBox.Show("You must configure at least one email address as a target for notifications first.");
				return false;
				}
			if(this.textOutgoingEmailServer.Text.Length == 0)
				{
				MessageBox.Show("You must configure an outgoing email server for notifications first.");
				return false;
				}
			if(this.textUserName.Text.Length == 0)
				{
				MessageBox.Show("You must provide a user name for the SMTP server for notifications first.");
				return false;
				}
			if(this.textSubject.Text.Length == 0)
				{
				MessageBox.Show("You must configure a subject line for outbound notifications first.");
				return false;
				}
			if(this.textFromEMail.Text.Length == 0)
				{
				MessageBox.Show("You must configure a from email address (which can be the same as a to address) for outbound notifications first.");
				return false;
				}
			return true;
			}
		void ButtonAddEmailAddressClick(object sender, EventArgs e)
			{
			string email;
			// InputBox returns an empty string both on Cancel and on blank input, so both are
			// ignored by the next check. Duplicates are not checked and can be added twice.
			email = Microsoft.VisualBasic.Interaction.InputBox("Email address:", "New Email Address", "", -1, -1);
			if(email.Length == 0)
				return;
			if (!EmailNotifications.IsEmailAddressValid(email))
			{
				MessageBox.Show("Invalid email address");
				return;
			}
			listBoxEmailAddresses.Items.Add(email);
			}
		void ButtonRemoveEmailAddressClick(object sender, EventArgs e)
			{
			// Without a selection SelectedIndex is -1, and RemoveAt(-1) would throw.
			if(listBoxEmailAddresses.Items.Count == 0)
				return;
			if(listBoxEmailAddresses.SelectedIndex < 0)
				return;
			listBoxEmailAddresses.Items.RemoveAt(listBoxEmailAddresses.SelectedIndex);
			}
		void ButtonTestEmailClick(object sender, EventArgs e)
			{
			string message;
			string toEmailAddressList = "";
			if(AreEmailSettingsValid() == false)
				return;
			
			// SendMail runs on the UI thread and blocks it. Refresh repaints the wait cursor and
			// the disabled buttons before that call, so the user cannot close the dialog or edit
			// the list mid-send.
			this.Cursor = Cursors.WaitCursor;
			buttonAddEmailAddress.Enabled = false;
			buttonRemoveEmailAddress.Enabled = false;
			buttonCancel.Enabled = false;
			buttonOK.Enabled = false;
			Refresh();
			message = "Test message by COBRAS Export for email notification settings validation";
			foreach(string emailAddress in listBoxEmailAddresses.Items)
				{
				if(toEmailAddressList.Length > 0)
					toEmailAddressList += "," + emailAddress;
				else
					toEmailAddressList = emailAddress;
				}
			string details;
			if(EmailNotifications.SendMail(textOutgoingEmailServer.Text, textUserName.Text, textPassword.Text, (int)numericSMTPPort.Value, toEmailAddressList, message, message, this.textFromEMail.Text, "", out details, false) == false)
				MessageBox.Show("Test Email send failed:" + details);
			else
				MessageBox.Show("Test Email sent.");

			// Runs after both the success and failure messages, so the buttons come back either
			// way.
			this.Cursor = Cursors.Default;
			buttonAddEmailAddress.Enabled = true;
			buttonRemoveEmailAddress.Enabled = true;
			buttonCancel.Enabled = true;
			buttonOK.Enabled = true;
			}
		void ButtonOkClick(object sender, EventArgs e)
			{
			if(AreEmailSettingsValid() == false)
				return;
			// Saving happens only after validation passes. A failed check leaves the dialog open
			// with its entries intact.
			SaveEmailSettings();
			this.Close();
			}
		private void SaveEmailSettings()
			{
			string listOfEmailAddresses = ""; // csv list of email addresses

			foreach(string emailAddress in listBoxEmailAddresses.Items)
				{
				if(listOfEmailAddresses.Length > 0)
					listOfEmailAddresses += "," + emailAddress;
				else
					listOfEmailAddresses = emailAddress;
				}
			// Every field is written together, including the enable flag, so turning notifications
			// off still saves the rest.
			SettingsAccessDatabaseFunctions.SaveEmailNotificationSettings(this.textOutgoingEmailServer.Text, this.textUserName.Text, this.textPassword.Text, (int)numericSMTPPort.Value, this.textSubject.Text, this.textFromEMail.Text, listOfEmailAddresses, this.checkEnableEmailNotificaitons.Checked);
			}
		private void LoadEmailSettings()
			{
			string outgoingEmailServer;
			string userName;
			string passwordCleartext;
			int port;
			string subject;
			string fromEMail;
			string listOfEmailAddresses; // comma separated list
			bool enableEmailNotifications;

			// If nothing is returned, the controls keep their designer defaults: port 25, the
			// default subject, and notifications unchecked.
			if(SettingsAccessDatabaseFunctions.GetEmailNotificationSettings(out outgoingEmailServer, out userName, out passwordCleartext, out port, out subject, out fromEMail, out listOfEmailAddresses, out enableEmailNotifications) == false)
				return;
			this.textOutgoingEmailServer.Text = outgoingEmailServer;
			this.textUserName.Text = userName;
			this.textPassword.Text = passwordCleartext;
			this.numericSMTPPort.Value = port;
			this.textSubject.Text = subject;
			this.textFromEMail.Text = fromEMail;
			checkEnableEmailNotificaitons.Checked = enableEmailNotifications;
			string[] emailAddresses = listOfEmailAddresses.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			foreach(string emailAddress in emailAddresses)
				listBoxEmailAddresses.Items.Add(emailAddress);
			}
		void ButtonHelpClick (object sender, EventArgs e)
			{
			GlobalItems.OpenHelpFile();
			}
	}
	}
