/*
 * Login dialog that either takes server, user and proxy credentials from the user or, when started
 * with command-line switches, logs in with no input. On first display RemoteLogin_Shown chooses
 * the path: a hot mode target given on the command line, a silent run whose credentials come from
 * the settings database, or the interactive form. In the interactive path, Ok_Click validates the
 * fields, locks the controls, subscribes OdbcConnectionStatusChange to the shared connection
 * server and starts a background login. That handler then saves the credentials and opens the main
 * form on success, or unlocks the controls and shows the error on failure. A static instance lets
 * other code reach one shared form through Default.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Calranex.Utility;
using Microsoft.VisualBasic;
using System.Security.Principal;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Calranex.Unity.Connection.COBRASExport
{
    public class FormRemoteLoginForm : System.Windows.Forms.Form
    {

#region Windows Form Designer generated code

        //Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base form is disposed even if disposing the
            // component container throws.
            try {
                if (disposing && components != null) {
                    components.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.Container components = null;
        internal System.Windows.Forms.PictureBox LogoPictureBox;
        internal System.Windows.Forms.Label UsernameLabel;
        internal System.Windows.Forms.Label PasswordLabel;
        internal System.Windows.Forms.TextBox txtUserName;
        internal System.Windows.Forms.TextBox txtPassword;
        internal System.Windows.Forms.Button buttonOK;
        internal System.Windows.Forms.Button buttonCancel;
       internal System.Windows.Forms.TextBox txtPort;
       internal System.Windows.Forms.Label Label1;
       internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.Button buttonHelp;
        /// <summary>
        /// Despite its prefix this is a ComboBox; RemoteLogin_Shown fills its list from the
        /// settings database, and picking an entry fills in the rest of the form.
        /// </summary>
        internal System.Windows.Forms.ComboBox txtServerName;
        /// <summary>
        /// Gates the proxy credential boxes: they are enabled and required only while this is
        /// checked.
        /// </summary>
        private System.Windows.Forms.CheckBox checkWebProxy;
        internal System.Windows.Forms.TextBox txtProxyPassword;
        internal System.Windows.Forms.TextBox txtProxyUserName;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Label label4;


        /// <summary>
        /// Shared instance handed out by Default; the constructor also stores the first form built
        /// by any route here if the field is empty.
        /// </summary>
        private static FormRemoteLoginForm _defaultInstance;

        public FormRemoteLoginForm()
        {
            InitializeComponent();
            if (_defaultInstance == null) {
                _defaultInstance = this;
            }
        }

        /// <summary>
        /// Set only on the hot mode path, from the database name parsed off the command line; the
        /// private setter keeps other classes from changing it.
        /// </summary>
        public String HotModeDatabasePath { get; private set; }

        /// <summary>
        /// Lazily creates the shared form on first access and hooks FormClosed so that closing it
        /// clears the field; the next access then builds a fresh form.
        /// </summary>
        public static FormRemoteLoginForm Default
        {
            get
            {
                if (_defaultInstance == null) {
                    _defaultInstance = new FormRemoteLoginForm();
                    // Only the instance created by this getter gets the handler that clears the
                    // shared field when it closes.
                    _defaultInstance.FormClosed += new FormClosedEventHandler(DefaultInstanceFormClosed);
                }
                return _defaultInstance;
            }
        }

        private static void DefaultInstanceFormClosed(object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }
        /// <summary>
        /// Also runs when Esc is pressed, because the designer makes buttonCancel the form's
        /// CancelButton. Answering No leaves the dialog open; Yes ends the application through
        /// FinalExit.
        /// </summary>
        public void Cancel_Click(System.Object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to abort the login?  This will exit the application.", "Cancel login", MessageBoxButtons.YesNo) == DialogResult.No) {
                return;
            }
            GlobalItems.FinalExit(false);

        }

        #region Database Connections

        /// <summary>
        /// Runs on the OK button or on Enter, since buttonOK is the AcceptButton. The checks run in
        /// screen order (server, port, numeric port, user, password, then proxy user and password
        /// only when the proxy box is checked). The first failure focuses its field, shows a
        /// message and returns before any control is locked. For example, a port of "abc" fails
        /// TryParse and stops here, while "20532" passes.
        /// </summary>
        public void Ok_Click(System.Object sender, System.EventArgs e)
        {
            if (txtServerName.Text.Length == 0) {
                txtServerName.Focus();
                MessageBox.Show("You must provide a server name");
                return;
            }

            if (txtPort.Text.Length == 0) {
                txtPort.Focus();
                MessageBox.Show("You must provide a port number");
                return;
            }

            int portNumber;
            if (int.TryParse(txtPort.Text,out portNumber) == false) {
                txtPort.Focus();
                MessageBox.Show("The port must be a number");
                return;
            }
            if (txtUserName.Text.Length == 0) {
                txtUserName.Focus();
                MessageBox.Show("You must provide a user name");
                return;
            }
            if (txtPassword.Text.Length == 0) {
                txtPassword.Focus();
                MessageBox.Show("You must provide a password");
                return;
            }
            // When the proxy box is unchecked, CheckWebProxy_CheckedChanged has already emptied
            // both proxy boxes, so the empty strings passed to the login below are expected.
            if (checkWebProxy.Checked) {
                if (txtProxyUserName.Text.Length == 0) {
                    txtProxyUserName.Focus();
                    MessageBox.Show("You must provide a proxy user name or uncheck the option for seperate proxy credentials");
                    return;
                }
                if (txtProxyPassword.Text.Length == 0) {
                    txtProxyPassword.Focus();
                    MessageBox.Show("You must provide a proxy password or uncheck the option for seperate proxy credentials");
                    return;
                }
            }


            // Controls are locked before the login starts so the fields cannot be edited or OK
            // pressed again while the attempt runs. They are unlocked only by EnableAllControls,
            // which the status handler calls on failure.
            DisableAllControls();

            // do this in the background so we don't stop the UI
            GlobalItems.CurrentConnectionServer.ConnectionStatusChange += OdbcConnectionStatusChange;
            // The handler is subscribed before the background login starts so that no status
            // change can be missed. Because each click adds one subscription, the handler removes
            // itself on both success and failure, which keeps a retry from stacking duplicate
            // handlers.
            GlobalItems.CurrentConnectionServer.LoginDatabaseBackground(txtUserName.Text, txtPassword.Text, txtServerName.Text, txtProxyUserName.Text,
                txtProxyPassword.Text,"");

        }

        /// <summary>
        /// May be called from a thread other than the one that owns the controls. In that case it
        /// calls itself again through Invoke on buttonOK and returns, and that second call, now on
        /// the UI thread, does the work. The proxy boxes are re-enabled only while the proxy box is
        /// checked, the same rule CheckWebProxy_CheckedChanged keeps. txtPort is left alone because
        /// the designer makes it permanently disabled and read-only.
        /// </summary>
        public void EnableAllControls()
        {

            if (buttonOK.InvokeRequired) {
                //We're not in the UI thread, so we need to call Invoke
                this.buttonOK.Invoke(new EnableAllControlsDelegate(EnableAllControls), new Object[] { });
                return;
            }

            checkWebProxy.Enabled = true;
            if (checkWebProxy.Checked) {
                txtProxyUserName.Enabled = true;
                txtProxyPassword.Enabled = true;
            }


            this.Cursor = Cursors.Default;
            buttonOK.Enabled = true;
            txtServerName.Enabled = true;
            txtPassword.Enabled = true;
            txtUserName.Enabled = true;
        }

        public void DisableAllControls()
        {
            buttonOK.Enabled = false;
            txtServerName.Enabled = false;
            txtPassword.Enabled = false;
            txtUserName.Enabled = false;
            txtProxyUserName.Enabled = false;
            txtProxyPassword.Enabled = false;
            checkWebProxy.Enabled = false;

            // Forces an immediate repaint so the disabled state shows before the login call that
            // follows in Ok_Click.
            this.Refresh();
        }
        /// <summary>
        /// Signature used to marshal EnableAllControls onto the UI thread through Invoke.
        /// </summary>
        delegate void EnableAllControlsDelegate();

        /// <summary>
        /// Reacts to each status change of the connection server started by Ok_Click. Connected and
        /// FailedWithError are the final outcomes, and the handler unsubscribes itself in both.
        /// Connecting leaves the form locked and keeps listening. NotConnected unlocks the form but
        /// stays subscribed.
        /// </summary>
        private void OdbcConnectionStatusChange(ConnectionServer oConnectionServer)
        {
            if (oConnectionServer.DatabaseConnectionStatus == ConnectionStatus.Connected) {

                // AXL credentials are the same as the Informix credentials
                SettingsAccessDatabaseFunctions.AddServerLoginInfo(oConnectionServer.DatabaseServerName, oConnectionServer.DatabaseLoginName,
                    ConnectionServer.DatabasePort, oConnectionServer.DatabaseLoginPassword, false, oConnectionServer.HttpProxyLoginName, oConnectionServer.HttpProxyPassword, checkWebProxy.Checked);
                // Credentials are saved before unsubscribing and switching forms, so a later run
                // can offer this server from the drop-down with its user and proxy details filled
                // in.
                oConnectionServer.ConnectionStatusChange -= OdbcConnectionStatusChange;
                // Logging is started per server, so the log is named after the server that
                // actually connected.
                Logger.StartLogging("Diag", oConnectionServer.DatabaseServerName, 0);
                FormMain.Default.Show();
                this.Hide();

            } else if (oConnectionServer.DatabaseConnectionStatus == ConnectionStatus.FailedWithError) {
                // Controls are unlocked before the error popup so the form is usable again as soon
                // as the message is dismissed.
                EnableAllControls();
                oConnectionServer.ConnectionStatusChange -= OdbcConnectionStatusChange;

                // An empty last error shows no popup and simply leaves the form ready for another
                // try.
                if (oConnectionServer.DatabaseLastError.Length > 0) {
                    MessageBox.Show(oConnectionServer.DatabaseLastError);
                }
            } else if (oConnectionServer.DatabaseConnectionStatus == ConnectionStatus.NotConnected) {
                Debugger.Break();
                EnableAllControls();
            } else if (oConnectionServer.DatabaseConnectionStatus == ConnectionStatus.Connecting) {
                // see UI code page for status bar updates
            } else {
                Debugger.Break();
            }
        }

        #endregion
        /// <summary>
        /// Runs once, when the form is first shown. A command line containing "/HotModeTarget=["
        /// logs in with a blocking call and returns on success, so the silent and interactive steps
        /// below never run. A command line containing "/Silent=[" hides the form, looks up the
        /// stored credentials for the named server and logs in the same way. Otherwise the
        /// interactive form is prepared.
        /// </summary>
        public void RemoteLogin_Shown(System.Object sender, System.EventArgs e)
        {


            //First thing is to see if this is a hot mode backup and to look for teh Connection server and initialize the network stuff before we do anything else.
            string targetServer;
            if (ApplicationCommandLineFunctions.CommandLineArguments.Contains("/HotModeTarget=[")) {
                string username, password, databaseName, proxyUsername, proxyPassword;
                // All six values, including the proxy credentials, come from the command line, so
                // this path never reads the settings database.
                if (ApplicationCommandLineFunctions.ParseHotModeCliParams(ApplicationCommandLineFunctions.CommandLineArguments, out databaseName, out targetServer, out username, out password, out proxyUsername, out proxyPassword) == false) {
                    Logger.Log("(error) Unable to parse out hot mode command line details", true, true, false, false, true);
                    GlobalItems.FinalExit(false);
                }
                GlobalItems.BackupMode = COBRASBackupType.HotMode;
                HotModeDatabasePath = databaseName;
                // The blocking login is used here instead of the background one because there is
                // no user waiting on the form; it returns true only on a successful connection.
                if (GlobalItems.CurrentConnectionServer.LoginDatabaseBlocking(username, password, targetServer, proxyUsername, proxyPassword) == true) {
                    Logger.StartLogging("Diag", targetServer, 0);
                    Logger.Log(String.Format("Starting hot mode export with COBRAS Export of Connection server:{0} logged in as Windows user={1}", targetServer, Environment.UserName));
                    FormMain.Default.Show();
                    this.Visible = false;
                    return;
                } else {
                    Logger.Log(String.Format("(error) Failed attaching to Connection server passed in on command line.Server={0}, current Windows user={1}", targetServer, Environment.UserName), true, true, false, false, true);
                    GlobalItems.FinalExit(false);
                }
            }

            //See if we're doing a silent operation running and exit when done (scheduled backups, checkups, etc.)
            if (ApplicationCommandLineFunctions.CommandLineArguments.Contains("/Silent=[")) {
                // hide the UI since this should be quick
                this.Visible = false;
                // Suppressing popups keeps the unattended run from stopping on a message box that
                // nobody will answer.
                Logger.SuppressPopups = true;

                // Extracts the value inside the Silent switch, which is used as the server name;
                // true from GetCliChunk means a value was found.
                if (ApplicationCommandLineFunctions.GetCliChunk(ApplicationCommandLineFunctions.CommandLineArguments, "Silent", out targetServer, true) == false) {
                    Logger.Log(String.Format("(error) parsing command line out looking for server.  CLI={0}", ApplicationCommandLineFunctions.CommandLineArguments));
                    GlobalItems.FinalExit(false);
                }
                Logger.StartLogging("Diag", targetServer, 0);
                Logger.DebugMode = true;  // need this since we're not done loading the main UI and it's not able to set this variable
                Logger.Log(String.Format("Starting COBRAS with /silent flag for scheduled backup with CLI:{0}", ApplicationCommandLineFunctions.CommandLineArguments));



                Logger.Log("[debug] opening Access DB with settings", true, true, false, true);

                // open the settings.mdb file in the install folder
                if (SettingsAccessDatabaseFunctions.OpenDatabase("") == false) {
                    Logger.Log("(error) unable to open the settings.mdb database in the applciation installation folder.  Cannot continue, exiting.");
                    GlobalItems.FinalExit(false);
                }

                String username, password, proxyUsername, proxyPassword;
                long port;
                Logger.Log("[debug] getting target server information", true, true, false, true);
                // The server must already have a row in the settings database; username, port and
                // both proxy values come from that row rather than from the command line.
                if (SettingsAccessDatabaseFunctions.GetServerLoginInfo(targetServer, false, out username, out port, out password, out proxyUsername, out proxyPassword)) {
                    // Now, with the server details and settings file, get moving
                    Logger.Log("[debug] attaching to Connection server", true, true, false, true);
                    if (GlobalItems.CurrentConnectionServer.LoginDatabaseBlocking(username, password, targetServer, proxyUsername, proxyPassword) == true) {
                        Logger.Log(String.Format("Starting scheduled export with COBRAS Export of Connection server:{0} logged in as Windows user={1}", targetServer, Environment.UserName));
                        FormMain.Default.Show();
                        return;
                    } else {
                        Logger.Log(String.Format("(error) Failed attaching to Connection server passed in on command line.CLI={0}, current Windows user={1}", ApplicationCommandLineFunctions.CommandLineArguments, Environment.UserName));
                        GlobalItems.FinalExit(false);
                    }
                } else {
                    Logger.Log(String.Format("(error) Connection server passed in on command line is not found in the settings.MDB database with the current Windows user.CLI={0}, current Windows user={1}", ApplicationCommandLineFunctions.CommandLineArguments, Environment.UserName));
                    GlobalItems.FinalExit(false);
                }
            }

            // Checked before the settings database is opened, so a folder that cannot take log
            // files ends the run before anything else is touched.
            if (Logger.CanCreateLogFile() == false) {
                Logger.Log("Error!  Unable to create log files in the Logs folder under the install directory for this tool.  Make sure you are running using an account that has permissions necessary for this or use the 'Run As Administrator' option if you're on a Windows 7/Vista/Win2008 or similiar client.", true, true, false, false, true);
                GlobalItems.FinalExit(false);
            }

            // On the interactive path the schema is brought up to date before the server list is
            // loaded, so later reads of the new columns find them.
            if (SettingsAccessDatabaseFunctions.OpenDatabase("")) {
                AddNewSettingsColumnsIfNecessary();
                SettingsAccessDatabaseFunctions.FillInDropDownServerList(txtServerName, false);
            } else {
                Logger.Log("Failed to open settings.mdb file - cannot run without this functionality.  Exiting application");
                GlobalItems.FinalExit(false);
            }


            // Focus goes to the first empty field among server, user and password. If a server
            // entry was filled in through the drop-down, focus can move straight to the password.
            if (txtServerName.Text.Length == 0) {
                txtServerName.Focus();
            } else if (txtUserName.Text.Length == 0) {
                txtUserName.Focus();
            } else if (txtPassword.Text.Length == 0) {
                txtPassword.Focus();
            }

        }

        /// <summary>
        /// Brings an older settings database up to the current schema. Each column is checked first
        /// and added only if missing, so running this on every start changes nothing once the
        /// schema is current. A failed add is logged as a warning and the remaining columns are
        /// still tried.
        /// </summary>
        private void AddNewSettingsColumnsIfNecessary()
        {
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("Servers", "RootLogin") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("Servers", "RootLogin", "BIT") == false) {
                    Logger.Log("(warning) unable to add RootLogin to the Servers table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("Servers", "HTTPProxyLogin") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("Servers", "HTTPProxyLogin", "TEXT(64)") == false) {
                    Logger.Log("(warning) unable to add HTTPProxyLogin to the Servers table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("Servers", "HTTPProxyPWHash") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("Servers", "HTTPProxyPWHash", "TEXT(64)") == false) {
                    Logger.Log("(warning) unable to add HTTPProxyPWHash to the Servers table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }

            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "SecureMessagePasswordHash") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "SecureMessagePasswordHash", "TEXT(64)") == false) {
                    Logger.Log("(warning) unable to add SecureMEssagePasswordHash to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "IncludeLicenseDetails") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "IncludeLicenseDetails", "BIT") == false) {
                    Logger.Log("(warning) unable to add IncludeLicenseDetails to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "ProcessingPriority") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "ProcessingPriority", "INTEGER") == false) {
                    Logger.Log("(warning) unable to add ProcessingPriority to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "CLILoginName") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "CLILoginName", "TEXT(255)") == false) {
                    Logger.Log("(warning) unable to add CLILoginName to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "CLILoginPW") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "CLILoginPW", "TEXT(255)") == false) {
                    Logger.Log("(warning) unable to add CLILoginPW to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "MailboxAliasesToIncludeInBackup") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "MailboxAliasesToIncludeInBackup", "MEMO") == false) {
                    Logger.Log("(warning) unable to add MailboxAliasesToIncludeInBackup to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }
            
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("BackupSettings", "IncludeDeletedMessages") == false) {
                if (SettingsAccessDatabaseFunctions.AddColumnToAccessTable("BackupSettings", "IncludeDeletedMessages", "BIT") == false) {
                    Logger.Log("(warning) unable to add IncludeDeletedMessages to the BackupSettings table - you may want to delete your Settings.mdb file and use a new blank file.");
                }
            }


            // email notification
            if (SettingsAccessDatabaseFunctions.DoesTableExist("EmailNotification") == false) {
                // The results of these calls are not checked: a new table gets all of its columns
                // in one pass, and any failure here is silent.
                SettingsAccessDatabaseFunctions.AddTableToAccessDatabase("EmailNotification");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "SMTPServer", "TEXT(255)");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "SMTPLogin", "TEXT(255)");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "SMTPPassword", "TEXT(255)");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "Subject", "TEXT(255)");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "FromAddress", "TEXT(255)");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "ToAddress", "MEMO");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "SMTPPort", "INTEGER");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "EmailNotificationEnabled", "BIT");
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "UseSSL", "YESNO");
            }

            // Covers an EmailNotification table created before UseSSL was part of it. For a table
            // made just above, the column already exists and nothing is added.
            if (SettingsAccessDatabaseFunctions.DoesColumnExists("EmailNotification", "UseSSL") == false) {
                SettingsAccessDatabaseFunctions.AddColumnToAccessTable("EmailNotification", "UseSSL", "YESNO");
            }

        }
        /// <summary>
        /// Opens the help file and leaves the dialog state unchanged.
        /// </summary>
        public void ButtonHelp_Click(object sender, EventArgs e)
        {
            GlobalItems.OpenHelpFile();

        }
        /// <summary>
        /// When a known server is picked, fills the port, user name and the stored password value
        /// from its saved row. If the lookup fails, all fields are left as they were. A non-empty
        /// stored proxy user turns the proxy box on, and through CheckWebProxy_CheckedChanged
        /// enables its two fields. An empty one turns the box off and blanks both proxy fields.
        /// </summary>
        public void TxtServerName_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            String storedPasswordHash, storedUsername, proxyUsername, proxyPasswordHash;
            long port;
            if (SettingsAccessDatabaseFunctions.GetServerLoginInfo(txtServerName.Text, false, out storedUsername, out port, out storedPasswordHash, out proxyUsername, out proxyPasswordHash) == true) {
                txtPassword.Text = storedPasswordHash;
                txtPort.Text = port.ToString();
                txtUserName.Text = storedUsername;
                if (proxyUsername.Length > 0) {
                    // The box is set before the proxy text so that, on the way to unchecked, its
                    // handler cannot wipe values written afterwards; the same order is used in the
                    // other branch.
                    checkWebProxy.Checked = true;
                    txtProxyUserName.Text = proxyUsername;
                    txtProxyPassword.Text = proxyPasswordHash;
                } else {
                    checkWebProxy.Checked = false;
                    txtProxyUserName.Text = "";
                    txtProxyPassword.Text = "";
                }
            }
        }

        /// <summary>
        /// Keeps both proxy fields enabled only while the box is checked. Unchecking also blanks
        /// them, so stale proxy credentials are never sent by Ok_Click or saved on a successful
        /// login.
        /// </summary>
        private void CheckWebProxy_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            txtProxyPassword.Enabled = checkWebProxy.Checked;
            txtProxyUserName.Enabled = checkWebProxy.Checked;
            if (checkWebProxy.Checked == false) {
                txtProxyPassword.Text = "";
                txtProxyUserName.Text = "";
            }

        }

        /// <summary>
        /// Builds and lays out the controls. txtPort is disabled, read-only and pre-filled, so the
        /// port cannot be edited on the form. The handlers for OK, Cancel, Help, the server
        /// drop-down, the proxy box and the form's Shown event are wired up here.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRemoteLoginForm));
            this.UsernameLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.LogoPictureBox = new System.Windows.Forms.PictureBox();
            this.txtServerName = new System.Windows.Forms.ComboBox();
            this.checkWebProxy = new System.Windows.Forms.CheckBox();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.txtProxyUserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // UsernameLabel
            // 
            this.UsernameLabel.Location = new System.Drawing.Point(133, 69);
            this.UsernameLabel.Name = "UsernameLabel";
            this.UsernameLabel.Size = new System.Drawing.Size(220, 23);
            this.UsernameLabel.TabIndex = 0;
            this.UsernameLabel.Text = "&User name";
            this.UsernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.Location = new System.Drawing.Point(133, 106);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(220, 23);
            this.PasswordLabel.TabIndex = 1;
            this.PasswordLabel.Text = "Password";
            this.PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(135, 89);
            this.txtUserName.MaxLength = 40;
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(221, 20);
            this.txtUserName.TabIndex = 4;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(135, 126);
            this.txtPassword.MaxLength = 40;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(221, 20);
            this.txtPassword.TabIndex = 5;
            // 
            // txtPort
            // 
            this.txtPort.Enabled = false;
            this.txtPort.Location = new System.Drawing.Point(135, 52);
            this.txtPort.MaxLength = 8;
            this.txtPort.Name = "txtPort";
            this.txtPort.ReadOnly = true;
            this.txtPort.Size = new System.Drawing.Size(90, 20);
            this.txtPort.TabIndex = 2;
            this.txtPort.TabStop = false;
            this.txtPort.Text = "20532";
            // 
            // Label1
            // 
            this.Label1.Location = new System.Drawing.Point(133, 32);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(220, 23);
            this.Label1.TabIndex = 11;
            this.Label1.Text = "Port";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Label2
            // 
            this.Label2.Location = new System.Drawing.Point(133, -4);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(220, 23);
            this.Label2.TabIndex = 12;
            this.Label2.Text = "&Server Name";
            this.Label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOK.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.ok_24;
            this.buttonOK.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonOK.Location = new System.Drawing.Point(152, 274);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(100, 30);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "&OK";
            this.buttonOK.Click += new System.EventHandler(this.Ok_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.x_24;
            this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonCancel.Location = new System.Drawing.Point(258, 274);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(100, 30);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonHelp.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.help_24;
            this.buttonHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonHelp.Location = new System.Drawing.Point(12, 274);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(100, 30);
            this.buttonHelp.TabIndex = 13;
            this.buttonHelp.Text = "&Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.ButtonHelp_Click);
            // 
            // LogoPictureBox
            // 
            this.LogoPictureBox.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.authentication_lock_128;
            this.LogoPictureBox.Location = new System.Drawing.Point(-3, 12);
            this.LogoPictureBox.Name = "LogoPictureBox";
            this.LogoPictureBox.Size = new System.Drawing.Size(128, 129);
            this.LogoPictureBox.TabIndex = 0;
            this.LogoPictureBox.TabStop = false;
            // 
            // txtServerName
            // 
            this.txtServerName.FormattingEnabled = true;
            this.txtServerName.Location = new System.Drawing.Point(135, 15);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.Size = new System.Drawing.Size(221, 21);
            this.txtServerName.TabIndex = 3;
            this.txtServerName.SelectedIndexChanged += new System.EventHandler(this.TxtServerName_SelectedIndexChanged);
            // 
            // checkWebProxy
            // 
            this.checkWebProxy.AutoSize = true;
            this.checkWebProxy.Location = new System.Drawing.Point(12, 163);
            this.checkWebProxy.Name = "checkWebProxy";
            this.checkWebProxy.Size = new System.Drawing.Size(246, 17);
            this.checkWebProxy.TabIndex = 6;
            this.checkWebProxy.Text = "HTTP Proxy Requires Seperate Authentication";
            this.checkWebProxy.UseVisualStyleBackColor = true;
            this.checkWebProxy.CheckedChanged += new System.EventHandler(this.CheckWebProxy_CheckedChanged);
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Enabled = false;
            this.txtProxyPassword.Location = new System.Drawing.Point(134, 240);
            this.txtProxyPassword.MaxLength = 40;
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.PasswordChar = '*';
            this.txtProxyPassword.Size = new System.Drawing.Size(221, 20);
            this.txtProxyPassword.TabIndex = 8;
            // 
            // txtProxyUserName
            // 
            this.txtProxyUserName.Enabled = false;
            this.txtProxyUserName.Location = new System.Drawing.Point(134, 203);
            this.txtProxyUserName.MaxLength = 40;
            this.txtProxyUserName.Name = "txtProxyUserName";
            this.txtProxyUserName.Size = new System.Drawing.Size(221, 20);
            this.txtProxyUserName.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(132, 220);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(220, 23);
            this.label3.TabIndex = 15;
            this.label3.Text = "Proxy password";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(132, 183);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(220, 23);
            this.label4.TabIndex = 14;
            this.label4.Text = "Proxy user name";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormRemoteLoginForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(370, 316);
            this.Controls.Add(this.txtProxyPassword);
            this.Controls.Add(this.txtProxyUserName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.checkWebProxy);
            this.Controls.Add(this.txtServerName);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.UsernameLabel);
            this.Controls.Add(this.LogoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormRemoteLoginForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calranex Unity Connection Remote Login";
            this.Shown += new System.EventHandler(this.RemoteLogin_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#endregion
    }
}
