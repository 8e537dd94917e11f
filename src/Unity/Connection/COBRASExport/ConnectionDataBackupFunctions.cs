/*
 * Copies selected Connection server data into a Microsoft Access backup file, reading rows over
 * ODBC and writing them through OLE DB. The constructor opens the Access connection and builds the
 * helpers that every export shares. Each export method checks both connections, counts the source
 * rows for the progress display, and reads the rows one at a time. It skips users outside the
 * current backup mode, then commits each row to a named Access table. Between rows it pauses for
 * the processing priority and checks the global cancel flag. The caller must assign
 * LimitedBackupFunctions or TenantBackupFunctions before any export runs in the modes that read
 * them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Threading;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Exports the Connection server's configuration into a backup Access database.  The exports themselves are in
    /// the other parts of this class.
    /// </summary>
    internal partial class ConnectionDataBackupFunctions : IDisposable
    {
        private readonly OleDbConnection _accessConnection;
        private readonly AccessDatabaseHelper _accessDatabaseHelper;
        private readonly ConnectionServer _connectionServer;
        private readonly Action<string, int, int> _progressDisplayUpdate;
        private readonly ConnectionStreamBackupFunctions _streamFilesFunctions;
        /// <summary>
        /// Used as a delay in milliseconds before each row is handled, so a larger value slows the
        /// export and eases load on the server.
        /// </summary>
        private readonly ProcessingPriorityLevels _processingPriority;

        /// <summary>
        /// In hot and limited modes, IsUserInBackup reads this object, so it must be assigned
        /// before exporting in those modes.
        /// </summary>
        internal ConnectionLimitedBackupFunctions LimitedBackupFunctions { get; set; }
        /// <summary>
        /// In tenant mode, IsUserInBackup reads this object, so it must be assigned before a tenant
        /// export.
        /// </summary>
        internal ConnectionTenantBackup TenantBackupFunctions { get; set; }

        internal ConnectionDataBackupFunctions(string pPathToBackupTargetFile, ConnectionServer pConnectionServer, Action<string, int, int> pProgressUpdateFunction,
            ProcessingPriorityLevels pProcessingPriority, FileArchiveHelper pFileArchiveHelper)
        {
            Logger.Log("[debug] Entering ConnectionDataBackupFunctions constructor", true, true, false, true);
            _connectionServer = pConnectionServer;
            _progressDisplayUpdate = pProgressUpdateFunction;
            _processingPriority = pProcessingPriority;
            // The Jet 4.0 provider opens the target file directly, so the file must already exist.
            // The connection stays open for the life of the object, and DatabaseConnectionsOk
            // checks that it is still open.
            _accessConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPathToBackupTargetFile);
            _accessConnection.Open();
            _accessDatabaseHelper = new AccessDatabaseHelper(_accessConnection);
            // The stream helper shares the same Access helper and progress callback, so stream
            // rows go into the same backup file.
            _streamFilesFunctions = new ConnectionStreamBackupFunctions(_accessDatabaseHelper, pConnectionServer, pProgressUpdateFunction,
                pProcessingPriority, pFileArchiveHelper);
        }

        /// <summary>
        /// Both checks are needed because the queue can be empty while the last stream is still
        /// being processed.
        /// </summary>
        internal bool StreamDownloadsFinished => _streamFilesFunctions.IsStreamQueueEmpty() && _streamFilesFunctions.FinishedProcessingStreams;

        private bool DatabaseConnectionsOk(out string pErrorDetails)
        {
            pErrorDetails = "";
            // A null server is tested first so its status is never read. The Access state is
            // checked only when the server is connected, so only the first problem found is
            // reported.
            if (_connectionServer == null || _connectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected)
            {
                pErrorDetails = "Connection server database is not connected";
            }
            else if (_accessConnection.State != ConnectionState.Open)
            {
                pErrorDetails = "Backup Access database is not open";
            }
            // An empty message means both connections are usable.
            return pErrorDetails.Length == 0;
        }

        private bool CancelationRequested()
        {
            // The sleep runs before the flag is read, so every row pays the delay even when no
            // cancel was requested.
            Thread.Sleep((int)_processingPriority);
            return GlobalItems.UserCancelationRequested;
        }

        /// <summary>
        /// The object type that a handler's "go to" action leads to, from the conversation it names.
        /// </summary>
        private UnityObjectType GetObjectIDType(short? pAction, string pTargetConversation)
        {
            // A null action also fails this comparison and returns NullType, since a null short?
            // never equals GoTo.
            if (pAction != (short)UnityActionType.GoTo)
            {
                return UnityObjectType.NullType;
            }
            // The match ignores case. For example, GoTo with "PHGreeting" becomes "phgreeting" and
            // gives CallHandler, while any unlisted name gives NullType.
            switch (pTargetConversation.ToLower())
            {
                case "phinterview":
                    return UnityObjectType.InterviewHandler;
                case "ad":
                    return UnityObjectType.NameLookupHandler;
                case "phgreeting":
                case "phtransfer":
                    return UnityObjectType.CallHandler;
                default:
                    return UnityObjectType.NullType;
            }
        }

        private void AddAlternateNameDataToMdbFile(OdbcDataReader pDataReader)
        {
            Logger.Log("[debug] Entering AddAlternateNameDataToMdbFile in ConnectionDataBackupFunctions.cs", true, false, false, true);
            // Clearing first keeps the previous row's values out of this insert.
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("FirstName", pDataReader["FirstName"]);
            _accessDatabaseHelper.AddValue("LastName", pDataReader["LastName"]);
            _accessDatabaseHelper.AddValue("GlobalUserObjectID", pDataReader["GlobalUserObjectID"]);
            _accessDatabaseHelper.AddValue("DistributionListObjectID", pDataReader["DistributionListObjectID"]);
            _accessDatabaseHelper.AddValue("PersonalGroupObjectID", pDataReader["PersonalGroupObjectID"]);
            // A failed insert is logged and not thrown, so the caller's loop goes on with the next
            // row.
            if (!_accessDatabaseHelper.CommitValues("AlternateNames"))
            {
                Logger.Log("(error) Adding data to AccessMDB file in AddAlternateNameDataToMdbFile on ConnectionDataBackupFunctions.cs");
            }
        }

        /// <summary>
        /// Whether a user is in this backup: every user in a full backup, else the users that the limited or tenant backup chose.
        /// </summary>
        private bool IsUserInBackup(object pUserObjectId)
        {
            // An unrecognised mode excludes every user.
            switch (GlobalItems.BackupMode)
            {
                case COBRASBackupType.FullBackup:
                    return true;
                case COBRASBackupType.HotMode:
                case COBRASBackupType.LimitedBackupMode:
                    // The id is compared in its string form, because the dictionaries use string
                    // keys.
                    return LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(pUserObjectId.ToString());
                case COBRASBackupType.TenantBackup:
                    return TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(pUserObjectId.ToString());
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes each user in the backup into Subscribers with the PIN and web-password credential policies and the mail store
        /// that ExportCredentialPolicy and ExportTenantMailServerData read.
        /// </summary>
        internal void ExportSubscribers()
        {
            Logger.Log("[debug] Entering ExportSubscribers in ConnectionDataBackupFunctions.cs", true, false, false, true);
            if (!DatabaseConnectionsOk(out string additionalInfo))
            {
                Logger.Log("(error) in ExportSubscribers on ConnectionDataBackupFunctions:" + additionalInfo);
                return;
            }
            // The count covers all subscribers, not only those in the backup. Skipped rows still
            // advance the progress, so the display reaches the total.
            int total = _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_Subscriber");
            Logger.Log($"    Exporting {total} users' credential policies and mail stores");
            // The two ? markers are bound in order, PhonePin first and then GuiPassword. The left
            // joins keep users that have no credential or mailbox, and those columns then come
            // back as DBNull.
            DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(
                "SELECT vw_Subscriber.ObjectID, pin.CredentialPolicyObjectID AS PinPolicyObjectID, web.CredentialPolicyObjectID AS WebPolicyObjectID, " +
                "vw_Mailbox.MailboxStoreObjectID FROM vw_Subscriber " +
                "LEFT OUTER JOIN vw_Credential pin ON pin.UserObjectID=vw_Subscriber.ObjectID AND pin.CredentialType=? " +
                "LEFT OUTER JOIN vw_Credential web ON web.UserObjectID=vw_Subscriber.ObjectID AND web.CredentialType=? " +
                "LEFT OUTER JOIN vw_Mailbox ON vw_Mailbox.UserObjectID=vw_Subscriber.ObjectID",
                out OdbcDataReader dataReader, false, (short)UnityCredentialType.PhonePin, (short)UnityCredentialType.GuiPassword);
            // On failure the reader is not used, and the method returns before the loop.
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportSubscribers on ConnectionDataBackupFunctions.cs:\n" + fetchResult);
                return;
            }
            // Read runs before the cancel check, so a cancel request ends the loop after one more
            // row has been read but not written.
            for (int current = 1; dataReader.Read() && !CancelationRequested(); current++)
            {
                _progressDisplayUpdate?.Invoke("", current, total);
                if (!IsUserInBackup(dataReader["ObjectID"]))
                {
                    continue;
                }
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("PWcredentialpolicyid", dataReader["PinPolicyObjectID"]);
                _accessDatabaseHelper.AddValue("Webcredentialpolicyid", dataReader["WebPolicyObjectID"]);
                _accessDatabaseHelper.AddValue("MailStoreObjectID", dataReader["MailboxStoreObjectID"]);
                if (!_accessDatabaseHelper.CommitValues("Subscribers"))
                {
                    Logger.Log("(error) Adding data to AccessMDB file in ExportSubscribers on ConnectionDataBackupFunctions.cs");
                }
            }
            // The reader is closed after a normal end or a cancel, which releases the ODBC result
            // set.
            dataReader.Close();
        }

        /// <summary>
        /// Writes each private list (personal group) that a user in the backup owns into PrivateLists, which
        /// ExportTenantspecificAlternateName reads.
        /// </summary>
        internal void ExportPrivateLists()
        {
            Logger.Log("[debug] Entering ExportPrivateLists in ConnectionDataBackupFunctions.cs", true, false, false, true);
            if (!DatabaseConnectionsOk(out string additionalInfo))
            {
                Logger.Log("(error) in ExportPrivateLists on ConnectionDataBackupFunctions:" + additionalInfo);
                return;
            }
            // All private lists are counted, while only lists whose owner is in the backup are
            // written.
            int total = _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_PersonalGroup");
            Logger.Log($"    Exporting {total} private lists");
            DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectID, Alias, UserObjectID FROM vw_PersonalGroup",
                out OdbcDataReader dataReader);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportPrivateLists on ConnectionDataBackupFunctions.cs:\n" + fetchResult);
                return;
            }
            for (int current = 1; dataReader.Read() && !CancelationRequested(); current++)
            {
                _progressDisplayUpdate?.Invoke("", current, total);
                // Ownership is checked through UserObjectID, so a list follows its owner into or
                // out of the backup.
                if (!IsUserInBackup(dataReader["UserObjectID"]))
                {
                    continue;
                }
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("Alias", dataReader["Alias"]);
                _accessDatabaseHelper.AddValue("ObjectID", dataReader["ObjectID"]);
                if (!_accessDatabaseHelper.CommitValues("PrivateLists"))
                {
                    Logger.Log("(error) Adding data to AccessMDB file in ExportPrivateLists on ConnectionDataBackupFunctions.cs");
                }
            }
            dataReader.Close();
        }

        /// <summary>
        /// Keeps the server's encryption key in the backup where the server's version has the fix for it.
        /// </summary>
        internal void ExportEncryptionKey()
        {
            Logger.Log("[debug] Entering ExportEncryptionKey in ConnectionDataBackupFunctions.cs", true, false, false, true);
            if (!DatabaseConnectionsOk(out string additionalInfo))
            {
                Logger.Log("(error) in ExportEncryptionKey on ConnectionDataBackupFunctions:" + additionalInfo);
                return;
            }
            Logger.Log("    Exporting the encryption key");
            // The using block disposes the helper on every return path, including the early
            // version and key failures.
            using (var keyHelper = new EncryptionKeyHelper(_connectionServer.DatabaseServerName, _connectionServer.DatabaseLoginName,
                       _connectionServer.DatabaseLoginPassword))
            {
                // The server's version test is passed in as a delegate, so the helper decides
                // which versions qualify. On servers below that, only a message naming the source
                // server is logged.
                if (!EncryptionKeyHelper.IsConnectionVersionValid(_connectionServer.IsConnectionVersionAtLeast))
                {
                    Logger.Log(string.Format(keyHelper.BugShowMessage, "Source", _connectionServer.DatabaseServerName));
                    return;
                }
                // A failed key read returns without logging here, and nothing is written to the
                // backup.
                if (!keyHelper.GetCCMEncryptionKey() || CancelationRequested())
                {
                    return;
                }
                // The key is a single item, so the progress is shown as 1 of 1.
                _progressDisplayUpdate?.Invoke("", 1, 1);
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("CCMEncryptionKey", keyHelper.CCMEncryptionKey);
                if (!_accessDatabaseHelper.CommitValues("CCMEncryptionKey"))
                {
                    Logger.Log("(error) Adding the encryption key to AccessMDB file in ExportEncryptionKey on ConnectionDataBackupFunctions.cs");
                }
            }
        }

        /// <summary>
        /// Exports the notification devices of every kind and the notification rules, with one progress count.
        /// </summary>
        internal void ExportNotificationDevicesAndRules()
        {
            // Devices and rules are counted together so the five exports share one progress bar.
            // For example, 10 devices and 5 rules give a total of 15.
            int total = _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_NotificationDevice")
                        + _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_NotificationRule");
            // The counter is passed by reference so each export continues where the last one
            // stopped. In the example above, the rules export would count from 10 on toward 15.
            int current = 0;
            ExportNotificationDevicesHtml(total, ref current);
            ExportNotificationDevicesSmtp(total, ref current);
            ExportNotificationDevicesSms(total, ref current);
            ExportNotificationDevicesPager(total, ref current);
            ExportNotificationRules(total, ref current);
        }
    }
}
