using System.Drawing;
using System.Windows.Forms;

namespace Calranex.Unity.Connection.COBRASExport {
	partial class FormEmailConfiguration : System.Windows.Forms.Form
		{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.CheckBox checkEnableEmailNotificaitons;
		internal System.Windows.Forms.Button buttonCancel;
		internal System.Windows.Forms.Button buttonOK;
		internal System.Windows.Forms.Button buttonHelp;
		internal System.Windows.Forms.Button buttonAddEmailAddress;
		internal System.Windows.Forms.Button buttonRemoveEmailAddress;
		private System.Windows.Forms.ListBox listBoxEmailAddresses;
		private System.Windows.Forms.Label labelEmailAddresses;
		private System.Windows.Forms.TextBox textOutgoingEmailServer;
		private System.Windows.Forms.TextBox textUserName;
		private System.Windows.Forms.TextBox textPassword;
		private System.Windows.Forms.TextBox textSubject;
		private System.Windows.Forms.TextBox textFromEMail;
		private NumericUpDown numericSMTPPort;
		internal System.Windows.Forms.Button buttonTestEmail;
		private Label labelOutgoingEmailServer;
		private Label labelSMTPPort;
		private Label labelUserName;
		private Label labelPassword;
		private Label labelSubject;
		private Label labelFromEMail;

		/// <summary>
		/// Disposing of the components used by the form.
		/// </summary>
		protected override void Dispose(bool disposing)
			{
			if (disposing && (components != null))
				{
				components.Dispose();
				}
			base.Dispose(disposing);
			}

		/// <summary>
		/// Builds the controls of the form.
		/// </summary>
		private void InitializeComponent()
			{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEmailConfiguration));
			this.lblDescription = new System.Windows.Forms.Label();
			this.checkEnableEmailNotificaitons = new System.Windows.Forms.CheckBox();
			this.listBoxEmailAddresses = new System.Windows.Forms.ListBox();
			this.labelEmailAddresses = new System.Windows.Forms.Label();
			this.textOutgoingEmailServer = new System.Windows.Forms.TextBox();
			this.textUserName = new System.Windows.Forms.TextBox();
			this.textPassword = new System.Windows.Forms.TextBox();
			this.textSubject = new System.Windows.Forms.TextBox();
			this.textFromEMail = new System.Windows.Forms.TextBox();
			this.numericSMTPPort = new System.Windows.Forms.NumericUpDown();
			this.labelOutgoingEmailServer = new System.Windows.Forms.Label();
			this.labelSMTPPort = new System.Windows.Forms.Label();
			this.labelUserName = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.labelSubject = new System.Windows.Forms.Label();
			this.labelFromEMail = new System.Windows.Forms.Label();
			this.buttonTestEmail = new System.Windows.Forms.Button();
			this.buttonRemoveEmailAddress = new System.Windows.Forms.Button();
			this.buttonAddEmailAddress = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericSMTPPort)).BeginInit();
			this.SuspendLayout();
			// 
			// lblDescription
			// 
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDescription.Location = new System.Drawing.Point(13, 9);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(543, 71);
			this.lblDescription.TabIndex = 0;
			this.lblDescription.Text = resources.GetString("lblDescription.Text");
			// 
			// checkEnableEmailNotificaitons
			// 
			this.checkEnableEmailNotificaitons.AutoSize = true;
			this.checkEnableEmailNotificaitons.Location = new System.Drawing.Point(16, 107);
			this.checkEnableEmailNotificaitons.Name = "checkEnableEmailNotificaitons";
			this.checkEnableEmailNotificaitons.Size = new System.Drawing.Size(425, 17);
			this.checkEnableEmailNotificaitons.TabIndex = 1;
			this.checkEnableEmailNotificaitons.Text = "Send emails with attached CSV output after every scheduled run of COBRAS Export.";
			this.checkEnableEmailNotificaitons.UseVisualStyleBackColor = true;
			this.checkEnableEmailNotificaitons.Click += new System.EventHandler(this.CheckEnableEmailNotificaitonsClick);
			// 
			// listBoxEmailAddresses
			// 
			this.listBoxEmailAddresses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.listBoxEmailAddresses.FormattingEnabled = true;
			this.listBoxEmailAddresses.Location = new System.Drawing.Point(155, 130);
			this.listBoxEmailAddresses.Name = "listBoxEmailAddresses";
			this.listBoxEmailAddresses.Size = new System.Drawing.Size(401, 108);
			this.listBoxEmailAddresses.TabIndex = 22;
			// 
			// labelEmailAddresses
			// 
			this.labelEmailAddresses.AutoSize = true;
			this.labelEmailAddresses.Location = new System.Drawing.Point(57, 130);
			this.labelEmailAddresses.Name = "labelEmailAddresses";
			this.labelEmailAddresses.Size = new System.Drawing.Size(92, 13);
			this.labelEmailAddresses.TabIndex = 23;
			this.labelEmailAddresses.Text = "E-mail address(es)";
			// 
			// textOutgoingEmailServer
			// 
			this.textOutgoingEmailServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textOutgoingEmailServer.Location = new System.Drawing.Point(155, 244);
			this.textOutgoingEmailServer.Name = "textOutgoingEmailServer";
			this.textOutgoingEmailServer.Size = new System.Drawing.Size(401, 20);
			this.textOutgoingEmailServer.TabIndex = 24;
			// 
			// textUserName
			// 
			this.textUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textUserName.Location = new System.Drawing.Point(155, 296);
			this.textUserName.Name = "textUserName";
			this.textUserName.Size = new System.Drawing.Size(401, 20);
			this.textUserName.TabIndex = 25;
			// 
			// textPassword
			// 
			this.textPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textPassword.Location = new System.Drawing.Point(155, 322);
			this.textPassword.Name = "textPassword";
			this.textPassword.PasswordChar = '*';
			this.textPassword.Size = new System.Drawing.Size(401, 20);
			this.textPassword.TabIndex = 26;
			// 
			// textSubject
			// 
			this.textSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textSubject.Location = new System.Drawing.Point(155, 348);
			this.textSubject.Name = "textSubject";
			this.textSubject.Size = new System.Drawing.Size(401, 20);
			this.textSubject.TabIndex = 27;
			this.textSubject.Text = "COBRAS Export for Connection notification Email for %Connection_Server%";
			// 
			// textFromEMail
			// 
			this.textFromEMail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textFromEMail.Location = new System.Drawing.Point(155, 374);
			this.textFromEMail.Name = "textFromEMail";
			this.textFromEMail.Size = new System.Drawing.Size(401, 20);
			this.textFromEMail.TabIndex = 28;
			// 
			// numericSMTPPort
			// 
			this.numericSMTPPort.Location = new System.Drawing.Point(155, 270);
			this.numericSMTPPort.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.numericSMTPPort.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericSMTPPort.Name = "numericSMTPPort";
			this.numericSMTPPort.Size = new System.Drawing.Size(48, 20);
			this.numericSMTPPort.TabIndex = 30;
			this.numericSMTPPort.Value = new decimal(new int[] {
			25,
			0,
			0,
			0});
			// 
			// labelOutgoingEmailServer
			// 
			this.labelOutgoingEmailServer.AutoSize = true;
			this.labelOutgoingEmailServer.Location = new System.Drawing.Point(7, 247);
			this.labelOutgoingEmailServer.Name = "labelOutgoingEmailServer";
			this.labelOutgoingEmailServer.Size = new System.Drawing.Size(142, 13);
			this.labelOutgoingEmailServer.TabIndex = 32;
			this.labelOutgoingEmailServer.Text = "Outgoing mail server (SMTP)";
			// 
			// labelSMTPPort
			// 
			this.labelSMTPPort.AutoSize = true;
			this.labelSMTPPort.Location = new System.Drawing.Point(90, 272);
			this.labelSMTPPort.Name = "labelSMTPPort";
			this.labelSMTPPort.Size = new System.Drawing.Size(59, 13);
			this.labelSMTPPort.TabIndex = 33;
			this.labelSMTPPort.Text = "SMTP Port";
			// 
			// labelUserName
			// 
			this.labelUserName.AutoSize = true;
			this.labelUserName.Location = new System.Drawing.Point(60, 299);
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size(89, 13);
			this.labelUserName.TabIndex = 34;
			this.labelUserName.Text = "User name (login)";
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point(96, 325);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(53, 13);
			this.labelPassword.TabIndex = 35;
			this.labelPassword.Text = "Password";
			// 
			// labelSubject
			// 
			this.labelSubject.AutoSize = true;
			this.labelSubject.Location = new System.Drawing.Point(87, 351);
			this.labelSubject.Name = "labelSubject";
			this.labelSubject.Size = new System.Drawing.Size(62, 13);
			this.labelSubject.TabIndex = 36;
			this.labelSubject.Text = "Subject line";
			// 
			// labelFromEMail
			// 
			this.labelFromEMail.AutoSize = true;
			this.labelFromEMail.Location = new System.Drawing.Point(87, 377);
			this.labelFromEMail.Name = "labelFromEMail";
			this.labelFromEMail.Size = new System.Drawing.Size(60, 13);
			this.labelFromEMail.TabIndex = 37;
			this.labelFromEMail.Text = "From e-mail";
			// 
			// buttonTestEmail
			// 
			this.buttonTestEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonTestEmail.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.mail_box_ok_24;
			this.buttonTestEmail.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonTestEmail.Location = new System.Drawing.Point(432, 400);
			this.buttonTestEmail.Name = "buttonTestEmail";
			this.buttonTestEmail.Size = new System.Drawing.Size(124, 30);
			this.buttonTestEmail.TabIndex = 31;
			this.buttonTestEmail.Text = "  Send &test e-mail";
			this.buttonTestEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonTestEmail.Click += new System.EventHandler(this.ButtonTestEmailClick);
			// 
			// buttonRemoveEmailAddress
			// 
			this.buttonRemoveEmailAddress.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.mail_box_remove_24;
			this.buttonRemoveEmailAddress.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonRemoveEmailAddress.Location = new System.Drawing.Point(78, 181);
			this.buttonRemoveEmailAddress.Name = "buttonRemoveEmailAddress";
			this.buttonRemoveEmailAddress.Size = new System.Drawing.Size(71, 29);
			this.buttonRemoveEmailAddress.TabIndex = 21;
			this.buttonRemoveEmailAddress.Text = " &Delete";
			this.buttonRemoveEmailAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonRemoveEmailAddress.UseVisualStyleBackColor = true;
			this.buttonRemoveEmailAddress.Click += new System.EventHandler(this.ButtonRemoveEmailAddressClick);
			// 
			// buttonAddEmailAddress
			// 
			this.buttonAddEmailAddress.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.mail_box_add_24;
			this.buttonAddEmailAddress.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonAddEmailAddress.Location = new System.Drawing.Point(78, 146);
			this.buttonAddEmailAddress.Name = "buttonAddEmailAddress";
			this.buttonAddEmailAddress.Size = new System.Drawing.Size(71, 29);
			this.buttonAddEmailAddress.TabIndex = 20;
			this.buttonAddEmailAddress.Text = "   &Add";
			this.buttonAddEmailAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonAddEmailAddress.UseVisualStyleBackColor = true;
			this.buttonAddEmailAddress.Click += new System.EventHandler(this.ButtonAddEmailAddressClick);
			// 
			// buttonHelp
			// 
			this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonHelp.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.help_24;
			this.buttonHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonHelp.Location = new System.Drawing.Point(12, 455);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(101, 30);
			this.buttonHelp.TabIndex = 19;
			this.buttonHelp.Text = "&Help";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.ButtonHelpClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.x_24;
			this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonCancel.Location = new System.Drawing.Point(350, 455);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 30);
			this.buttonCancel.TabIndex = 18;
			this.buttonCancel.Text = "&Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.ok_24;
			this.buttonOK.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonOK.Location = new System.Drawing.Point(456, 455);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(100, 30);
			this.buttonOK.TabIndex = 17;
			this.buttonOK.Text = "&OK";
			this.buttonOK.Click += new System.EventHandler(this.ButtonOkClick);
			// 
			// FormEmailConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(568, 497);
			this.Controls.Add(this.labelFromEMail);
			this.Controls.Add(this.labelSubject);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelUserName);
			this.Controls.Add(this.labelSMTPPort);
			this.Controls.Add(this.labelOutgoingEmailServer);
			this.Controls.Add(this.buttonTestEmail);
			this.Controls.Add(this.numericSMTPPort);
			this.Controls.Add(this.textFromEMail);
			this.Controls.Add(this.textSubject);
			this.Controls.Add(this.textPassword);
			this.Controls.Add(this.textUserName);
			this.Controls.Add(this.textOutgoingEmailServer);
			this.Controls.Add(this.labelEmailAddresses);
			this.Controls.Add(this.listBoxEmailAddresses);
			this.Controls.Add(this.buttonRemoveEmailAddress);
			this.Controls.Add(this.buttonAddEmailAddress);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkEnableEmailNotificaitons);
			this.Controls.Add(this.lblDescription);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(557, 523);
			this.Name = "FormEmailConfiguration";
			this.Text = "Email Notification Configuration";
			this.Load += new System.EventHandler(this.FormEmailConfigurationLoad);
			((System.ComponentModel.ISupportInitialize)(this.numericSMTPPort)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
			}
	}
	}
