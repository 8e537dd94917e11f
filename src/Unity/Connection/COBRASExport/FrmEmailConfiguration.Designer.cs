using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Calranex.Unity.Connection.COBRASExport.Properties;

namespace Calranex.Unity.Connection.COBRASExport
{
    public partial class FrmEmailConfiguration
    {
        private IContainer components;

        private Label lblDescription;
        private CheckBox checkEnableEmailNotificaitons;
        internal Button buttonCancel;
        internal Button buttonOK;
        internal Button buttonHelp;
        internal Button buttonAddEmailAddress;
        internal Button buttonRemoveEmailAddress;
        private ListBox listBoxEmailAddresses;
        private Label labelEmailAddresses;
        private TextBox textOutgoingEmailServer;
        private TextBox textUserName;
        private TextBox textPassword;
        private TextBox textSubject;
        private TextBox textFromEMail;
        private NumericUpDown numericSMTPPort;
        internal Button buttonTestEmail;
        private Label labelOutgoingEmailServer;
        private Label labelSMTPPort;
        private Label labelUserName;
        private Label labelPassword;
        private Label labelSubject;
        private Label labelFromEMail;
        private CheckBox checkUseSsl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FrmEmailConfiguration));
            lblDescription = new Label();
            checkEnableEmailNotificaitons = new CheckBox();
            listBoxEmailAddresses = new ListBox();
            labelEmailAddresses = new Label();
            textOutgoingEmailServer = new TextBox();
            textUserName = new TextBox();
            textPassword = new TextBox();
            textSubject = new TextBox();
            textFromEMail = new TextBox();
            numericSMTPPort = new NumericUpDown();
            labelOutgoingEmailServer = new Label();
            labelSMTPPort = new Label();
            labelUserName = new Label();
            labelPassword = new Label();
            labelSubject = new Label();
            labelFromEMail = new Label();
            buttonTestEmail = new Button();
            buttonRemoveEmailAddress = new Button();
            buttonAddEmailAddress = new Button();
            buttonHelp = new Button();
            buttonCancel = new Button();
            buttonOK = new Button();
            checkUseSsl = new CheckBox();
            ((ISupportInitialize)numericSMTPPort).BeginInit();
            SuspendLayout();
            // 
            // lblDescription
            // 
            lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblDescription.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblDescription.Location = new Point(13, 9);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new Size(543, 71);
            lblDescription.TabIndex = 0;
            lblDescription.Text = resources.GetString("lblDescription.Text");
            // 
            // checkEnableEmailNotificaitons
            // 
            checkEnableEmailNotificaitons.AutoSize = true;
            checkEnableEmailNotificaitons.Location = new Point(16, 107);
            checkEnableEmailNotificaitons.Name = "checkEnableEmailNotificaitons";
            checkEnableEmailNotificaitons.Size = new Size(424, 17);
            checkEnableEmailNotificaitons.TabIndex = 1;
            checkEnableEmailNotificaitons.Text = "Send emails with attached log output after every scheduled run of COBRAS Export";
            checkEnableEmailNotificaitons.UseVisualStyleBackColor = true;
            checkEnableEmailNotificaitons.Click += CheckEnableEmailNotificaitonsClick;
            // 
            // listBoxEmailAddresses
            // 
            listBoxEmailAddresses.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            listBoxEmailAddresses.FormattingEnabled = true;
            listBoxEmailAddresses.Location = new Point(155, 130);
            listBoxEmailAddresses.Name = "listBoxEmailAddresses";
            listBoxEmailAddresses.Size = new Size(401, 108);
            listBoxEmailAddresses.TabIndex = 3;
            // 
            // labelEmailAddresses
            // 
            labelEmailAddresses.AutoSize = true;
            labelEmailAddresses.Location = new Point(57, 130);
            labelEmailAddresses.Name = "labelEmailAddresses";
            labelEmailAddresses.Size = new Size(92, 13);
            labelEmailAddresses.TabIndex = 2;
            labelEmailAddresses.Text = "E-mail address(es)";
            // 
            // textOutgoingEmailServer
            // 
            textOutgoingEmailServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textOutgoingEmailServer.Location = new Point(155, 244);
            textOutgoingEmailServer.Name = "textOutgoingEmailServer";
            textOutgoingEmailServer.Size = new Size(401, 20);
            textOutgoingEmailServer.TabIndex = 7;
            // 
            // textUserName
            // 
            textUserName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textUserName.Location = new Point(155, 319);
            textUserName.Name = "textUserName";
            textUserName.Size = new Size(401, 20);
            textUserName.TabIndex = 12;
            // 
            // textPassword
            // 
            textPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textPassword.Location = new Point(155, 345);
            textPassword.Name = "textPassword";
            textPassword.PasswordChar = '*';
            textPassword.Size = new Size(401, 20);
            textPassword.TabIndex = 14;
            // 
            // textSubject
            // 
            textSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textSubject.Location = new Point(155, 371);
            textSubject.Name = "textSubject";
            textSubject.Size = new Size(401, 20);
            textSubject.TabIndex = 16;
            textSubject.Text = "COBRAS Export notification Email for %Connection_Server%";
            // 
            // textFromEMail
            // 
            textFromEMail.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textFromEMail.Location = new Point(155, 397);
            textFromEMail.Name = "textFromEMail";
            textFromEMail.Size = new Size(401, 20);
            textFromEMail.TabIndex = 18;
            // 
            // numericSMTPPort
            // 
            numericSMTPPort.Location = new Point(155, 293);
            numericSMTPPort.Maximum = new decimal(new[] { 65535, 0, 0, 0 });
            numericSMTPPort.Minimum = new decimal(new[] { 1, 0, 0, 0 });
            numericSMTPPort.Name = "numericSMTPPort";
            numericSMTPPort.Size = new Size(48, 20);
            numericSMTPPort.TabIndex = 10;
            numericSMTPPort.Value = new decimal(new[] { 25, 0, 0, 0 });
            // 
            // labelOutgoingEmailServer
            // 
            labelOutgoingEmailServer.AutoSize = true;
            labelOutgoingEmailServer.Location = new Point(7, 247);
            labelOutgoingEmailServer.Name = "labelOutgoingEmailServer";
            labelOutgoingEmailServer.Size = new Size(142, 13);
            labelOutgoingEmailServer.TabIndex = 6;
            labelOutgoingEmailServer.Text = "Outgoing mail server (SMTP)";
            // 
            // labelSMTPPort
            // 
            labelSMTPPort.AutoSize = true;
            labelSMTPPort.Location = new Point(90, 295);
            labelSMTPPort.Name = "labelSMTPPort";
            labelSMTPPort.Size = new Size(59, 13);
            labelSMTPPort.TabIndex = 9;
            labelSMTPPort.Text = "SMTP Port";
            // 
            // labelUserName
            // 
            labelUserName.AutoSize = true;
            labelUserName.Location = new Point(60, 322);
            labelUserName.Name = "labelUserName";
            labelUserName.Size = new Size(89, 13);
            labelUserName.TabIndex = 11;
            labelUserName.Text = "User name (login)";
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(96, 348);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(53, 13);
            labelPassword.TabIndex = 13;
            labelPassword.Text = "Password";
            // 
            // labelSubject
            // 
            labelSubject.AutoSize = true;
            labelSubject.Location = new Point(87, 374);
            labelSubject.Name = "labelSubject";
            labelSubject.Size = new Size(62, 13);
            labelSubject.TabIndex = 15;
            labelSubject.Text = "Subject line";
            // 
            // labelFromEMail
            // 
            labelFromEMail.AutoSize = true;
            labelFromEMail.Location = new Point(43, 400);
            labelFromEMail.Name = "labelFromEMail";
            labelFromEMail.Size = new Size(106, 13);
            labelFromEMail.TabIndex = 17;
            labelFromEMail.Text = "From e-mail (optional)";
            // 
            // buttonTestEmail
            // 
            buttonTestEmail.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonTestEmail.Image = Resources.mail_box_ok_24;
            buttonTestEmail.ImageAlign = ContentAlignment.MiddleRight;
            buttonTestEmail.Location = new Point(432, 423);
            buttonTestEmail.Name = "buttonTestEmail";
            buttonTestEmail.Size = new Size(124, 30);
            buttonTestEmail.TabIndex = 19;
            buttonTestEmail.Text = "  Send &test e-mail";
            buttonTestEmail.TextAlign = ContentAlignment.MiddleLeft;
            buttonTestEmail.Click += ButtonTestEmailClick;
            // 
            // buttonRemoveEmailAddress
            // 
            buttonRemoveEmailAddress.Image = Resources.mail_box_remove_24;
            buttonRemoveEmailAddress.ImageAlign = ContentAlignment.MiddleRight;
            buttonRemoveEmailAddress.Location = new Point(78, 181);
            buttonRemoveEmailAddress.Name = "buttonRemoveEmailAddress";
            buttonRemoveEmailAddress.Size = new Size(71, 29);
            buttonRemoveEmailAddress.TabIndex = 5;
            buttonRemoveEmailAddress.Text = " &Delete";
            buttonRemoveEmailAddress.TextAlign = ContentAlignment.MiddleLeft;
            buttonRemoveEmailAddress.UseVisualStyleBackColor = true;
            buttonRemoveEmailAddress.Click += ButtonRemoveEmailAddressClick;
            // 
            // buttonAddEmailAddress
            // 
            buttonAddEmailAddress.Image = Resources.mail_box_add_24;
            buttonAddEmailAddress.ImageAlign = ContentAlignment.MiddleRight;
            buttonAddEmailAddress.Location = new Point(78, 146);
            buttonAddEmailAddress.Name = "buttonAddEmailAddress";
            buttonAddEmailAddress.Size = new Size(71, 29);
            buttonAddEmailAddress.TabIndex = 4;
            buttonAddEmailAddress.Text = "   &Add";
            buttonAddEmailAddress.TextAlign = ContentAlignment.MiddleLeft;
            buttonAddEmailAddress.UseVisualStyleBackColor = true;
            buttonAddEmailAddress.Click += ButtonAddEmailAddressClick;
            // 
            // buttonHelp
            // 
            buttonHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonHelp.Image = Resources.help_24;
            buttonHelp.ImageAlign = ContentAlignment.MiddleRight;
            buttonHelp.Location = new Point(12, 477);
            buttonHelp.Name = "buttonHelp";
            buttonHelp.Size = new Size(101, 30);
            buttonHelp.TabIndex = 20;
            buttonHelp.Text = "&Help";
            buttonHelp.UseVisualStyleBackColor = true;
            buttonHelp.Click += ButtonHelpClick;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Image = Resources.x_24;
            buttonCancel.ImageAlign = ContentAlignment.MiddleRight;
            buttonCancel.Location = new Point(350, 477);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(100, 30);
            buttonCancel.TabIndex = 21;
            buttonCancel.Text = "&Cancel";
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Image = Resources.ok_24;
            buttonOK.ImageAlign = ContentAlignment.MiddleRight;
            buttonOK.Location = new Point(456, 477);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(100, 30);
            buttonOK.TabIndex = 22;
            buttonOK.Text = "&OK";
            buttonOK.Click += ButtonOkClick;
            // 
            // checkUseSsl
            // 
            checkUseSsl.AutoSize = true;
            checkUseSsl.Location = new Point(155, 270);
            checkUseSsl.Name = "checkUseSsl";
            checkUseSsl.Size = new Size(181, 17);
            checkUseSsl.TabIndex = 8;
            checkUseSsl.Text = "Use secure transport (SSL/TLS) ";
            checkUseSsl.UseVisualStyleBackColor = true;
            // 
            // FrmEmailConfiguration
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(568, 519);
            Controls.Add(checkUseSsl);
            Controls.Add(labelFromEMail);
            Controls.Add(labelSubject);
            Controls.Add(labelPassword);
            Controls.Add(labelUserName);
            Controls.Add(labelSMTPPort);
            Controls.Add(labelOutgoingEmailServer);
            Controls.Add(buttonTestEmail);
            Controls.Add(numericSMTPPort);
            Controls.Add(textFromEMail);
            Controls.Add(textSubject);
            Controls.Add(textPassword);
            Controls.Add(textUserName);
            Controls.Add(textOutgoingEmailServer);
            Controls.Add(labelEmailAddresses);
            Controls.Add(listBoxEmailAddresses);
            Controls.Add(buttonRemoveEmailAddress);
            Controls.Add(buttonAddEmailAddress);
            Controls.Add(buttonHelp);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(checkEnableEmailNotificaitons);
            Controls.Add(lblDescription);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(584, 557);
            Name = "FrmEmailConfiguration";
            Text = "Email Notification Configuration";
            Load += FrmEmailConfigurationLoad;
            ((ISupportInitialize)numericSMTPPort).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
