using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calranex.Unity.Connection.COBRASExport.Properties;
using Calranex.UnityConnection.RestFunctions;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// The main window: shows the connected server, takes the backup options and runs the backup in the
    /// background, with a progress bar and status line.
    /// </summary>
    public class FormMain : Form
    {
        internal Label labelServer;
        internal ComboBox comboBackupType;
        internal TextBox textBackupFolder;
        internal Button buttonBrowse;
        internal CheckBox checkVoiceNames;
        internal CheckBox checkGreetings;
        internal CheckBox checkLicenseDetails;
        internal TextBox textCliLogin;
        internal TextBox textCliPassword;
        internal CheckBox checkMessages;
        internal CheckBox checkSecureMessages;
        internal CheckBox checkDeletedMessages;
        internal NumericUpDown numericMessageAge;
        internal TextBox textMailboxAliases;
        internal ComboBox comboPriority;
        internal Button buttonStart;
        internal Button buttonCancel;
        internal Button buttonSaveSettings;
        internal Button buttonEmail;
        internal Button buttonHelp;
        internal Button buttonExit;
        internal ProgressBar progressBar;
        internal Label labelStatus;

        private const string BackupTypeFull = "Full";
        private const string BackupTypeTenant = "Tenant";
        private const string BackupTypeLimited = "Limited";

        private readonly BackgroundWorker _backupWorker = new BackgroundWorker();
        internal List<ConnectionUser> _limitedBackupUsers = new List<ConnectionUser>();
        internal List<TenantDetail> _tenants = new List<TenantDetail>();
        private string _secureMessagePassword = "";
        private bool _includeVoiceNames, _includeGreetings, _includeLicenseDetails, _includeMessages, _includeSecureMessages, _includeDeletedMessages;
        private int _messageAge;
        private string _mailboxAliases;
        private ProcessingPriorityLevels _processingPriority;

        /// <summary>
        /// The backup database written by the last run.
        /// </summary>
        internal string LastBackupFilePath { get; private set; }

        /// <summary>
        /// Raised on the UI thread when a backup run ends.
        /// </summary>
        internal event Action BackupCompleted;

        private static FormMain _defaultInstance;

        public FormMain()
        {
            InitializeComponent();
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            _backupWorker.WorkerSupportsCancellation = true;
            _backupWorker.DoWork += (s, e) => RunBackup((string)e.Argument);
            _backupWorker.RunWorkerCompleted += BackupWorker_RunWorkerCompleted;
        }

        public static FormMain Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new FormMain();
                    _defaultInstance.FormClosed += DefaultInstanceFormClosed;
                }
                return _defaultInstance;
            }
        }

        private static void DefaultInstanceFormClosed(object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }

        private static bool CommandLineHas(string pOption)
        {
            return ApplicationCommandLineFunctions.CommandLineArguments.ToLower().Contains(pOption.ToLower());
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            ConnectionServer server = GlobalItems.CurrentConnectionServer;
            labelServer.Text = $"Server: {server.DatabaseServerName}    Version: {server.UnityVersionString}";
            if (CommandLineHas("/LimitedBackup"))
            {
                comboBackupType.Items.Add(BackupTypeLimited);
            }
            comboBackupType.SelectedIndex = 0;
            comboPriority.DataSource = Enum.GetValues(typeof(ProcessingPriorityLevels));
            comboPriority.SelectedItem = ProcessingPriorityLevels.Medium;
            if (ApplicationCommandLineFunctions.CommandLineArguments.Length > 0)
            {
                Logger.Log(ApplicationCommandLineFunctions.GetActiveCommandLineOptions());
            }
            if (GlobalItems.BackupMode != COBRASBackupType.HotMode)
            {
                LoadSettings();
            }
        }

        private void FormMain_Shown(object sender, EventArgs e)
        {
            if (GlobalItems.BackupMode == COBRASBackupType.HotMode)
            {
                BackupCompleted += () => GlobalItems.FinalExit(false);
                StartBackup(FormRemoteLoginForm.Default.HotModeDatabasePath);
            }
            else if (CommandLineHas("/Silent=["))
            {
                BackupCompleted += SilentBackupCompleted;
                ButtonStart_Click(this, EventArgs.Empty);
            }
        }

        #region Settings

        private void LoadSettings()
        {
            Dictionary<string, object> values;
            if (!SettingsAccessDatabaseFunctions.GetBackupSettings(GlobalItems.CurrentConnectionServer.DatabaseServerName, out values))
            {
                return;
            }
            textBackupFolder.Text = values["BackupFolder"].ToString();
            checkVoiceNames.Checked = ToBool(values["IncludeVoiceNames"]);
            checkGreetings.Checked = ToBool(values["IncludeGreetings"]);
            checkMessages.Checked = ToBool(values["IncludeMessages"]);
            checkSecureMessages.Checked = ToBool(values["IncludeSecureMessages"]);
            checkDeletedMessages.Checked = ToBool(values["IncludeDeletedMessages"]);
            numericMessageAge.Value = Math.Min(999, Math.Max(0, Convert.ToInt32(values["MessageAge"] is DBNull ? 0 : values["MessageAge"])));
            _secureMessagePassword = values["SecureMessagePasswordHash"].ToString();
            checkLicenseDetails.Checked = ToBool(values["IncludeLicenseDetails"]);
            textCliLogin.Text = values["CLILoginName"].ToString();
            textCliPassword.Text = values["CLILoginPW"].ToString();
            textMailboxAliases.Text = values["MailboxAliasesToIncludeInBackup"].ToString();
            if (!(values["ProcessingPriority"] is DBNull))
            {
                comboPriority.SelectedItem = (ProcessingPriorityLevels)Convert.ToInt32(values["ProcessingPriority"]);
            }
        }

        private static bool ToBool(object pValue)
        {
            return !(pValue is DBNull) && Convert.ToBoolean(pValue);
        }

        internal void ButtonSaveSettings_Click(object sender, EventArgs e)
        {
            var values = new Dictionary<string, object>
            {
                { "BackupFolder", textBackupFolder.Text },
                { "IncludeVoiceNames", checkVoiceNames.Checked },
                { "IncludeGreetings", checkGreetings.Checked },
                { "IncludeMessages", checkMessages.Checked },
                { "IncludeSecureMessages", checkSecureMessages.Checked },
                { "IncludeDeletedMessages", checkDeletedMessages.Checked },
                { "MessageAge", (int)numericMessageAge.Value },
                { "SecureMessagePasswordHash", _secureMessagePassword },
                { "IncludeLicenseDetails", checkLicenseDetails.Checked },
                { "CLILoginName", textCliLogin.Text },
                { "CLILoginPW", textCliPassword.Text },
                { "MailboxAliasesToIncludeInBackup", textMailboxAliases.Text },
                { "ProcessingPriority", (int)(ProcessingPriorityLevels)comboPriority.SelectedItem }
            };
            if (SettingsAccessDatabaseFunctions.SaveBackupSettings(GlobalItems.CurrentConnectionServer.DatabaseServerName, values))
            {
                labelStatus.Text = "Settings saved";
            }
            else
            {
                MessageBox.Show("The settings could not be saved, see the log for details.");
            }
        }

        #endregion

        #region Options

        private void ComboBackupType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBackupType.Text == BackupTypeTenant)
            {
                using (var form = new FormSelectTenant())
                {
                    _tenants = form.ShowDialog() == DialogResult.OK ? form.TenantList : new List<TenantDetail>();
                }
            }
            else if (comboBackupType.Text == BackupTypeLimited)
            {
                using (var form = new FormSelectUsers("Select users to include in the limited backup", _limitedBackupUsers))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        _limitedBackupUsers = form.UserList;
                    }
                }
            }
        }

        private void CheckSecureMessages_Click(object sender, EventArgs e)
        {
            if (!checkSecureMessages.Checked)
            {
                return;
            }
            using (var form = new FormGatherSecureMessagePassword())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    _secureMessagePassword = form.SecureMessagePassword;
                }
                else
                {
                    checkSecureMessages.Checked = false;
                }
            }
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = textBackupFolder.Text;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    textBackupFolder.Text = dialog.SelectedPath;
                }
            }
        }

        #endregion

        #region Backup run

        internal void ButtonStart_Click(object sender, EventArgs e)
        {
            if (textBackupFolder.Text.Length == 0 || !Directory.Exists(textBackupFolder.Text))
            {
                Logger.Log("You must select an existing folder to write the backup to.", true, true, false, false, true);
                return;
            }
            if (comboBackupType.Text == BackupTypeTenant && _tenants.Count == 0)
            {
                Logger.Log("You must select at least one tenant for a tenant backup.", true, true, false, false, true);
                return;
            }
            if (comboBackupType.Text == BackupTypeLimited && _limitedBackupUsers.Count == 0)
            {
                Logger.Log("You must select at least one user for a limited backup.", true, true, false, false, true);
                return;
            }
            GlobalItems.BackupMode = comboBackupType.Text == BackupTypeTenant ? COBRASBackupType.TenantBackup
                : comboBackupType.Text == BackupTypeLimited ? COBRASBackupType.LimitedBackupMode : COBRASBackupType.FullBackup;
            string target = $"{textBackupFolder.Text}\\UnityData_Backup_{GlobalItems.CurrentConnectionServer.DatabaseServerName}_{DateTime.Now:yyyyMMdd_HH_mm_ss}.MDB";
            try
            {
                File.Copy(Application.StartupPath + "\\emptyBackup.mdb", target);
            }
            catch (Exception ex)
            {
                Logger.Log("(error) unable to copy the blank backup database to " + target + ": " + ex.Message, true, true, false, false, true);
                return;
            }
            StartBackup(target);
        }

        private void StartBackup(string pTargetDatabase)
        {
            LastBackupFilePath = pTargetDatabase;
            GlobalItems.UserCancelationRequested = false;
            GlobalItems.CurrentConnectionServer.CliLoginName = textCliLogin.Text;
            GlobalItems.CurrentConnectionServer.CliLoginPassword = textCliPassword.Text;
            _includeVoiceNames = checkVoiceNames.Checked;
            _includeGreetings = checkGreetings.Checked;
            _includeLicenseDetails = checkLicenseDetails.Checked;
            _processingPriority = (ProcessingPriorityLevels)comboPriority.SelectedItem;
            _includeMessages = checkMessages.Checked;
            _includeSecureMessages = checkSecureMessages.Checked;
            _includeDeletedMessages = checkDeletedMessages.Checked;
            _messageAge = (int)numericMessageAge.Value;
            _mailboxAliases = textMailboxAliases.Text;
            SetRunningState(true);
            _backupWorker.RunWorkerAsync(pTargetDatabase);
        }

        private void SetRunningState(bool pRunning)
        {
            foreach (Control control in Controls)
            {
                control.Enabled = !pRunning;
            }
            buttonCancel.Enabled = pRunning;
            progressBar.Enabled = true;
            labelStatus.Enabled = true;
        }

        internal void ButtonCancel_Click(object sender, EventArgs e)
        {
            GlobalItems.UserCancelationRequested = true;
            labelStatus.Text = "Canceling...";
        }

        /// <summary>
        /// Progress from the backup functions: a status text (empty keeps the current one), the item and the total.
        /// </summary>
        private void UpdateProgress(string pStatus, int pCurrent, int pTotal)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, int, int>(UpdateProgress), pStatus, pCurrent, pTotal);
                return;
            }
            if (pStatus.Length > 0)
            {
                labelStatus.Text = pStatus;
            }
            progressBar.Maximum = Math.Max(1, pTotal);
            progressBar.Value = Math.Max(0, Math.Min(pCurrent, progressBar.Maximum));
        }

        private void RunBackup(string pTargetDatabase)
        {
            ConnectionServer server = GlobalItems.CurrentConnectionServer;
            Logger.Log($"Starting {GlobalItems.BackupMode} backup of {server.DatabaseServerName} into {pTargetDatabase}");
            FileArchiveHelper archive = null;
            if (CommandLineHas("/StoreGreetingsInZip"))
            {
                try
                {
                    archive = new FileArchiveHelper(0, "", Path.ChangeExtension(pTargetDatabase, ".zip"));
                    archive.OpenNewArchive(Path.ChangeExtension(pTargetDatabase, ".zip"));
                }
                catch (Exception ex)
                {
                    Logger.Log("(error) greetings cannot be stored in a ZIP archive, they are stored in the backup database instead: " + ex.Message);
                }
            }
            ConnectionLimitedBackupFunctions limited = null;
            ConnectionTenantBackup tenant = null;
            using (var functions = new ConnectionDataBackupFunctions(pTargetDatabase, server, UpdateProgress, _processingPriority, archive))
            {
                if (GlobalItems.BackupMode == COBRASBackupType.HotMode || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                {
                    limited = new ConnectionLimitedBackupFunctions(pTargetDatabase, server, UpdateProgress);
                    if (GlobalItems.BackupMode == COBRASBackupType.HotMode)
                    {
                        limited.GatherDependencyInformation();
                    }
                    else
                    {
                        limited.AddUsersToBackup(_limitedBackupUsers);
                    }
                    functions.LimitedBackupFunctions = limited;
                }
                else if (GlobalItems.BackupMode == COBRASBackupType.TenantBackup)
                {
                    tenant = new ConnectionTenantBackup(pTargetDatabase, server, UpdateProgress);
                    tenant.AddTenantsToBackup(_tenants);
                    functions.TenantBackupFunctions = tenant;
                }
                if (!CommandLineHas("/JustMessages"))
                {
                    ExportData(functions);
                }
            }
            if (_includeMessages && !GlobalItems.UserCancelationRequested)
            {
                BackupMessages(Path.GetDirectoryName(pTargetDatabase.Replace('\\', Path.DirectorySeparatorChar)), limited, tenant);
            }
            archive?.Dispose();
            limited?.Dispose();
            tenant?.Dispose();
        }

        /// <summary>
        /// Runs every export into the backup database, then downloads the queued voice names and greetings.
        /// </summary>
        private void ExportData(ConnectionDataBackupFunctions pFunctions)
        {
            bool tenantBackup = GlobalItems.BackupMode == COBRASBackupType.TenantBackup;
            var exports = new List<Action>
            {
                pFunctions.ExportLocations, pFunctions.ExportSwitches, pFunctions.ExportPartitions, pFunctions.ExportSearchSpaces,
                pFunctions.ExportCosInfo, pFunctions.ExportTimzones,
                tenantBackup ? (Action)pFunctions.ExportTenantRestrictionTables : pFunctions.ExportRestrictionTables,
                pFunctions.ExportSchedules, pFunctions.ExportRoutingRules,
                () => pFunctions.ExportPublicDistributionLists(_includeVoiceNames),
                pFunctions.ExportPublicDistributionListMembership, pFunctions.ExportInterviewHandlers, pFunctions.ExportNameLookupHandlers,
                pFunctions.ExportNotificationDevicesAndRules, pFunctions.ExportMwiDevices, pFunctions.ExportNameWeights,
                pFunctions.ExportAlternateExtensionConversationOverrides, pFunctions.ExportSmtpProxyAddresses,
                pFunctions.ExportCustomKeyMapSettings, pFunctions.ExportConfigurationSettings, pFunctions.ExportFaxServerData,
                pFunctions.ExportExternalServiceMap, pFunctions.ExportExternalServicesData, pFunctions.ExportSmppProviderData,
                pFunctions.ExportSubscribers, pFunctions.ExportPrivateLists,
                tenantBackup ? (Action)pFunctions.ExportTenantMailServerData : pFunctions.ExportMailServerData,
                pFunctions.ExportCredentialPolicy, pFunctions.LoadVideoTableEntries, pFunctions.BackupVideoService,
                () => pFunctions.ExportLicenseDetails(_includeLicenseDetails),
                pFunctions.ExportEncryptionKey
            };
            if (tenantBackup)
            {
                exports.Add(pFunctions.ExportTenantspecificAlternateName);
            }
            if (_includeGreetings)
            {
                exports.Add(() => pFunctions.LoadGreetingsToDownloadForAllHandlers(true));
                exports.Add(() => pFunctions.LoadGreetingsToDownloadForAllHandlers(false));
            }
            for (int i = 0; i < exports.Count && !GlobalItems.UserCancelationRequested; i++)
            {
                UpdateProgress($"Exporting data ({i + 1} of {exports.Count})", i, exports.Count);
                exports[i]();
            }
            if (GlobalItems.UserCancelationRequested)
            {
                return;
            }
            UpdateProgress("Downloading voice names and greetings", 0, 1);
            pFunctions.StartStreamFileDownloads();
            while (!pFunctions.StreamDownloadsFinished && !GlobalItems.UserCancelationRequested)
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// The users whose messages are backed up: those in the limited or tenant backup, or all users, narrowed to
        /// the mailbox aliases given.
        /// </summary>
        private List<DataRow> MailboxesToBackup(ConnectionLimitedBackupFunctions pLimited, ConnectionTenantBackup pTenant)
        {
            DataTable users;
            GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT ObjectID, Alias, DisplayName FROM vw_Subscriber", out users);
            var aliases = new HashSet<string>(_mailboxAliases.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim().ToLower()));
            return users.Rows.Cast<DataRow>().Where(user =>
                (aliases.Count == 0 || aliases.Contains(user["Alias"].ToString().ToLower()))
                && (pLimited == null || pLimited.SubscribersToBackup_ByUserId.ContainsKey(user["ObjectID"].ToString()))
                && (pTenant == null || pTenant.SubscribersToBackup_ByUser.ContainsKey(user["ObjectID"].ToString()))).ToList();
        }

        /// <summary>
        /// Backs up the users' messages into message databases in the backup folder, over IMAP or, with /UseCUMI, over
        /// the REST interface.
        /// </summary>
        private void BackupMessages(string pFolder, ConnectionLimitedBackupFunctions pLimited, ConnectionTenantBackup pTenant)
        {
            ConnectionServer server = GlobalItems.CurrentConnectionServer;
            string tenantAlias = pTenant != null ? _tenants[0].TenantAlias : "";
            List<DataRow> users = MailboxesToBackup(pLimited, pTenant);
            UpdateProgress("Backing up messages", 0, 1);
            if (CommandLineHas("/UseCUMI"))
            {
                if (!ConnectionCUMIMessageFunctions.CanConnectViaCumi(_includeSecureMessages, server))
                {
                    Logger.Log("(error) messages cannot be fetched over the REST interface, they are not backed up.");
                    return;
                }
                using (var messages = new ConnectionCUMIMessageFunctions(pFolder, server, UpdateProgress, _includeSecureMessages, _secureMessagePassword, _processingPriority, tenantAlias))
                {
                    var rest = new ConnectionServerRest(server.DatabaseServerName, server.DatabaseLoginName, server.DatabaseLoginPassword, true, true);
                    foreach (DataRow user in users)
                    {
                        QueueRestMessages(messages, rest, user);
                    }
                    messages.StartProcessingMessages();
                    while (!(messages.IsMessageQueueEmpty() && messages.FinishedProcessingMessages) && !GlobalItems.UserCancelationRequested)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
            else
            {
                if (!ConnectionIMAPMessageFunctions.CanConnectViaImap(_includeSecureMessages, server))
                {
                    Logger.Log("(error) messages cannot be fetched over IMAP, they are not backed up.");
                    return;
                }
                using (var messages = new ConnectionIMAPMessageFunctions(pFolder, server, UpdateProgress, _includeSecureMessages, _includeDeletedMessages,
                           _secureMessagePassword, _messageAge, _processingPriority, tenantAlias))
                {
                    foreach (DataRow user in users)
                    {
                        messages.AddMailboxToDownload(user["Alias"].ToString(), user["DisplayName"].ToString(), user["ObjectID"].ToString());
                    }
                    messages.StartProcessingMailboxes();
                    while (!(messages.IsMailboxQueueEmpty() && messages.FinishedProcessingMessages) && !GlobalItems.UserCancelationRequested)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
        }

        /// <summary>
        /// Queues each message that the REST interface lists for a user, within the message age when one is set.
        /// </summary>
        private void QueueRestMessages(ConnectionCUMIMessageFunctions pMessages, ConnectionServerRest pRest, DataRow pUser)
        {
            WebCallResult result = pRest.GetCupiResponse($"{pRest.BaseUrl}messages?userobjectid={pUser["ObjectID"]}", MethodType.Get, "", true);
            if (!result.Success || result.JsonDictionary == null || !result.JsonDictionary.ContainsKey("Message"))
            {
                Logger.Log($"(warning) no messages listed for {pUser["Alias"]}: {result.ResponseText}");
                return;
            }
            foreach (Dictionary<string, object> message in ((IEnumerable<object>)result.JsonDictionary["Message"]).Cast<Dictionary<string, object>>())
            {
                var detail = new ConnectionCUMIMessageFunctions.MessageDetail
                {
                    RecipientAlias = pUser["Alias"].ToString(),
                    RecipientObjectId = pUser["ObjectID"].ToString(),
                    MessageObjectId = message["MessageObjectId"].ToString(),
                    SenderSmtpAddress = message["SenderSmtpAddress"].ToString(),
                    Subject = message["Subject"].ToString(),
                    AttachmentCount = Convert.ToInt32(message["AttachmentCount"]),
                    ArrivalTime = DateTime.Parse(message["ArrivalTime"].ToString()),
                    Private = Convert.ToBoolean(message["Private"]),
                    Read = Convert.ToBoolean(message["Read"]),
                    Urgent = Convert.ToBoolean(message["Urgent"]),
                    Secure = Convert.ToBoolean(message["Secure"]),
                    CallerAni = message["CallerAni"].ToString(),
                    Rfc822MessageId = message["Rfc822MessageId"].ToString()
                };
                if (_messageAge == 0 || detail.ArrivalTime >= DateTime.Now.AddDays(-_messageAge))
                {
                    pMessages.AddMessageToDownload(detail);
                }
            }
        }

        private void BackupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetRunningState(false);
            if (e.Error != null)
            {
                Logger.Log("(error) backup failed: " + e.Error, true, true, false, false, true);
                labelStatus.Text = "Backup failed";
            }
            else
            {
                labelStatus.Text = GlobalItems.UserCancelationRequested ? "Backup canceled" : "Backup complete: " + LastBackupFilePath;
                Logger.Log(labelStatus.Text);
            }
            BackupCompleted?.Invoke();
        }

        /// <summary>
        /// Ends a scheduled run: mails the notification with the log attached when notifications are enabled, and exits.
        /// </summary>
        private void SilentBackupCompleted()
        {
            if (SettingsAccessDatabaseFunctions.GetEmailNotificationSettings(out string server, out string user, out string password, out int port,
                    out string subject, out string from, out string to, out bool enabled, out bool ssl) && enabled)
            {
                if (!EmailNotifications.SendMail(server, user, password, port, to,
                        subject.Replace("%Connection_Server%", GlobalItems.CurrentConnectionServer.DatabaseServerName), labelStatus.Text, from, Logger.CurrentLogFileName, out string details, ssl))
                {
                    Logger.Log("(error) sending the notification mail failed: " + details);
                }
            }
            GlobalItems.FinalExit(false);
        }

        #endregion

        private void ButtonEmail_Click(object sender, EventArgs e)
        {
            FrmEmailConfiguration.Default.ShowDialog();
        }

        private void ButtonHelp_Click(object sender, EventArgs e)
        {
            GlobalItems.OpenHelpFile();
        }

        private void ButtonExit_Click(object sender, EventArgs e)
        {
            GlobalItems.FinalExit(true);
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            GlobalItems.FinalExit(false);
        }

        private static T Place<T>(T pControl, int pLeft, int pTop, int pWidth, string pText = null) where T : Control
        {
            pControl.Left = pLeft;
            pControl.Top = pTop;
            pControl.Width = pWidth;
            if (pText != null)
            {
                pControl.Text = pText;
            }
            return pControl;
        }

        private void InitializeComponent()
        {
            labelServer = Place(new Label(), 12, 12, 560);
            comboBackupType = Place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 140, 40, 150);
            comboBackupType.Items.AddRange(new object[] { BackupTypeFull, BackupTypeTenant });
            comboBackupType.SelectionChangeCommitted += ComboBackupType_SelectionChangeCommitted;
            textBackupFolder = Place(new TextBox(), 140, 70, 340);
            buttonBrowse = Place(new Button(), 490, 68, 80, "Browse...");
            buttonBrowse.Click += ButtonBrowse_Click;
            checkVoiceNames = Place(new CheckBox { Checked = true }, 12, 100, 200, "Include voice names");
            checkGreetings = Place(new CheckBox { Checked = true }, 220, 100, 200, "Include greetings");
            checkLicenseDetails = Place(new CheckBox(), 12, 130, 200, "Include license details");
            textCliLogin = Place(new TextBox(), 300, 128, 110);
            textCliPassword = Place(new TextBox { PasswordChar = '*' }, 460, 128, 110);
            checkMessages = Place(new CheckBox(), 12, 160, 140, "Include messages");
            checkSecureMessages = Place(new CheckBox(), 160, 160, 130, "Secure messages");
            checkSecureMessages.Click += CheckSecureMessages_Click;
            checkDeletedMessages = Place(new CheckBox(), 300, 160, 130, "Deleted messages");
            numericMessageAge = Place(new NumericUpDown { Minimum = 0, Maximum = 999 }, 520, 158, 50);
            textMailboxAliases = Place(new TextBox(), 220, 188, 350);
            comboPriority = Place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 140, 218, 150);
            progressBar = Place(new ProgressBar(), 12, 254, 560);
            labelStatus = Place(new Label { AutoEllipsis = true }, 12, 284, 560, "Ready");
            buttonStart = Place(new Button { Image = Resources.go_24, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 12, 314, 80, "&Start");
            buttonStart.Click += ButtonStart_Click;
            buttonCancel = Place(new Button { Enabled = false, Image = Resources.x_24, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 100, 314, 80, "&Cancel");
            buttonCancel.Click += ButtonCancel_Click;
            buttonSaveSettings = Place(new Button { Image = Resources.disk_24, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 188, 314, 110, "Save settings");
            buttonSaveSettings.Click += ButtonSaveSettings_Click;
            buttonEmail = Place(new Button { Image = Resources.mail_box_24, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 306, 314, 110, "Email notifications");
            buttonEmail.Click += ButtonEmail_Click;
            buttonHelp = Place(new Button { Image = Resources.help_24, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 424, 314, 70, "&Help");
            buttonHelp.Click += ButtonHelp_Click;
            buttonExit = Place(new Button { Image = Resources.door_32, ImageAlign = System.Drawing.ContentAlignment.MiddleRight }, 502, 314, 70, "E&xit");
            buttonExit.Click += ButtonExit_Click;
            Controls.AddRange(new Control[]
            {
                labelServer, Place(new Label(), 12, 43, 120, "Backup type"), comboBackupType,
                Place(new Label(), 12, 73, 120, "Backup folder"), textBackupFolder, buttonBrowse, checkVoiceNames, checkGreetings,
                checkLicenseDetails, Place(new Label(), 220, 131, 80, "CLI login"), textCliLogin,
                Place(new Label(), 415, 131, 45, "CLI PW"), textCliPassword, checkMessages, checkSecureMessages, checkDeletedMessages,
                Place(new Label(), 435, 161, 85, "Max age (days)"), numericMessageAge,
                Place(new Label(), 12, 191, 200, "Mailbox aliases to include"), textMailboxAliases,
                Place(new Label(), 12, 221, 120, "Processing priority"), comboPriority, progressBar, labelStatus,
                buttonStart, buttonCancel, buttonSaveSettings, buttonEmail, buttonHelp, buttonExit
            });
            ClientSize = new System.Drawing.Size(584, 352);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "FormMain";
            Text = "Calranex Unity Connection Backup";
            StartPosition = FormStartPosition.CenterScreen;
            Load += FormMain_Load;
            Shown += FormMain_Shown;
            FormClosing += FormMain_FormClosing;
        }
    }
}
