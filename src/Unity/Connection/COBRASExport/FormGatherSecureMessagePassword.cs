/*
 * Shows a modal dialog that takes a password twice and exposes it only after it passes every
 * check. Clicking Set runs the checks in a fixed order and stops at the first failure, showing a
 * message box and leaving the dialog open. On success it sets DialogResult to OK, which closes the
 * dialog, and stores the text in SecureMessagePassword. Cancel or Escape returns Cancel and leaves
 * the property null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
namespace Calranex.Unity.Connection.COBRASExport
{

    public class FormGatherSecureMessagePassword : Form
    {
        private IContainer components;
        private Button ButtonCancel;
        private Button ButtonOk;
        private Label lblProvideA;
        private Label labelWarning;
        private TextBox textPassword;
        private TextBox textConfirmPassword;
        private Label lblEnterPassword;
        private Label labelConfirmPassword;

        public FormGatherSecureMessagePassword()
        {
            InitializeComponent();
        }

        // Properties
        public string SecureMessagePassword { get; private set; }
     
        // Events
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // A failed check returns before DialogResult is set, so the dialog stays open for
            // another try.
            if (this.IsPasswordOk() == false) return;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.SecureMessagePassword = this.textPassword.Text;
        }

        // Private methods
        private bool IsPasswordOk()
        {
            // Both boxes are tested, so text in only one of them still counts as empty.
            if (String.IsNullOrEmpty(this.textPassword.Text) | String.IsNullOrEmpty(this.textConfirmPassword.Text))
            {
                MessageBox.Show("The password cannot be empty");
                return false;
            }

            if (!this.textPassword.Text.Equals(this.textConfirmPassword.Text))
            {
                MessageBox.Show("The two passwords you entered do not match.");
                return false;
            }

            // Both boxes have MaxLength 20, so typed input is already capped at 20 characters.
            if (this.textPassword.Text.Length < 8 | this.textPassword.Text.Length > 20)
            {
                MessageBox.Show("The password must be 8 to 20 characters in length");
                return false;
            }
            // In .NET, \d matches any Unicode decimal digit, not only 0 to 9.
            if (!Regex.IsMatch(textPassword.Text, @"\d"))
            {
                MessageBox.Show("The password must contain at least one digit.");
                return false;
            }
            // Text with no lower case letter is unchanged by ToUpper, so "ABCDEFG1" is rejected
            // here.
            if (textPassword.Text.ToUpper().Equals(textPassword.Text))
            {
                MessageBox.Show("The password must contain at least 1 lower case letter.");
                return false;
            }
            // In the same way, "abcdefg1" is unchanged by ToLower and is rejected.
            if (textPassword.Text.ToLower().Equals(textPassword.Text))
            {
                MessageBox.Show("The password must contain at least 1 upper case letter.");
                return false;
            }

            return true;
        }

        private void FormGatherSecureMessagePassword_Activated(object sender, EventArgs e)
        {
            // Activated fires whenever the form regains focus, for example after a message box
            // closes, so the cursor returns to the first box.
            this.textPassword.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormGatherSecureMessagePassword));
            this.ButtonCancel = new Button();
            this.ButtonOk = new Button();
            this.lblProvideA = new Label();
            this.labelWarning = new Label();
            this.textPassword = new TextBox();
            this.textConfirmPassword = new TextBox();
            this.lblEnterPassword = new Label();
            this.labelConfirmPassword = new Label();
            this.SuspendLayout();
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.x_24;
            this.ButtonCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.ButtonCancel.Location = new Point(184, 191);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new Size(101, 36);
            this.ButtonCancel.TabIndex = 69;
            this.ButtonCancel.Text = "&Cancel      ";
            this.ButtonCancel.TextAlign = ContentAlignment.MiddleRight;
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // ButtonOk
            // 
            this.ButtonOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.ButtonOk.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.ok_24;
            this.ButtonOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.ButtonOk.Location = new Point(291, 191);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new Size(101, 36);
            this.ButtonOk.TabIndex = 70;
            this.ButtonOk.Text = "&Set          ";
            this.ButtonOk.TextAlign = ContentAlignment.MiddleRight;
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new EventHandler(this.ButtonOk_Click);
            // 
            // lblProvideA
            // 
            this.lblProvideA.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lblProvideA.Location = new Point(12, 9);
            this.lblProvideA.Name = "lblProvideA";
            this.lblProvideA.Size = new Size(380, 41);
            this.lblProvideA.TabIndex = 71;
            this.lblProvideA.Text = "Provide a non trivial password of 8 to 20 characters to use when encrypting secure messages.  This must contain at least one lower case letter, one upper case letter and one number.";
            // 
            // labelWarning
            // 
            this.labelWarning.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labelWarning.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelWarning.Location = new Point(12, 54);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new Size(380, 41);
            this.labelWarning.TabIndex = 72;
            this.labelWarning.Text = "NOTE: You must use this password to be able to restore these secure messages!  If you forget this password there is no way to restore secure messages from this backup.";
            // 
            // textPassword
            // 
            this.textPassword.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.textPassword.Location = new Point(127, 118);
            this.textPassword.MaxLength = 20;
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new Size(265, 20);
            this.textPassword.TabIndex = 73;
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // textConfirmPassword
            // 
            this.textConfirmPassword.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.textConfirmPassword.Location = new Point(127, 144);
            this.textConfirmPassword.MaxLength = 20;
            this.textConfirmPassword.Name = "textConfirmPassword";
            this.textConfirmPassword.Size = new Size(265, 20);
            this.textConfirmPassword.TabIndex = 74;
            this.textConfirmPassword.UseSystemPasswordChar = true;
            // 
            // lblEnterPassword
            // 
            this.lblEnterPassword.AutoSize = true;
            this.lblEnterPassword.Location = new Point(37, 121);
            this.lblEnterPassword.Name = "lblEnterPassword";
            this.lblEnterPassword.Size = new Size(84, 13);
            this.lblEnterPassword.TabIndex = 75;
            this.lblEnterPassword.Text = "Enter Password:";
            // 
            // labelConfirmPassword
            // 
            this.labelConfirmPassword.AutoSize = true;
            this.labelConfirmPassword.Location = new Point(27, 147);
            this.labelConfirmPassword.Name = "labelConfirmPassword";
            this.labelConfirmPassword.Size = new Size(94, 13);
            this.labelConfirmPassword.TabIndex = 76;
            this.labelConfirmPassword.Text = "Confirm Password:";
            // 
            // FormGatherSecureMessagePassword
            // 
            this.AcceptButton = this.ButtonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new Size(404, 239);
            this.Controls.Add(this.labelConfirmPassword);
            this.Controls.Add(this.lblEnterPassword);
            this.Controls.Add(this.textConfirmPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelWarning);
            this.Controls.Add(this.lblProvideA);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGatherSecureMessagePassword";
            this.Text = "Set Secure Message Password";
            this.Activated += new EventHandler(this.FormGatherSecureMessagePassword_Activated);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
