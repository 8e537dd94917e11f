/*
 * Copies settings rows from the server's database views, read over ODBC, into tables of the Access
 * MDB backup file, and queues greeting audio streams for download. Most export and load methods
 * first check DatabaseConnectionsOk, then read a view with FillDataReader. Per-user and
 * per-handler rows are kept only when GlobalItems.BackupMode and the LimitedBackupFunctions or
 * TenantBackupFunctions lookup sets allow it. Each kept row is cleared, staged column by column
 * and committed to a named table through the shared _accessDatabaseHelper, so rows are written one
 * at a time. The greeting loader inserts rows into CUC_GreetingStreams and queues their stream
 * files in _streamFilesFunctions, and StartStreamFileDownloads later works through that queue, so
 * it has to run after the loaders.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    partial class ConnectionDataBackupFunctions : IDisposable
    {
        /// <summary>
        /// Writes one MRU row from a reader row supplied by its caller. The target is either a
        /// subscriber or a distribution list, chosen by which target column holds a value, and the
        /// row's weight is kept with it.
        /// </summary>
        private void AddNameWeightDataToMdbFile(OdbcDataReader pDataReader)
        {
            Logger.Log("[debug] Entering AddNameWeightDataToMdbFile in ConnectionDataBackupFunctions.cs", true, false, false, true);
            // Clears anything staged for an earlier row, so its columns are not committed again
            // with this one.
            _accessDatabaseHelper.ClearValues();
            // A non-empty Target_GlobalUserOBjectID marks a subscriber target. For example, a row
            // whose user id column is empty (DBNull gives an empty string) takes the else branch
            // and stores Target_DistributionListObjectID with type DistributionList.
            if (pDataReader["Target_GlobalUserOBjectID"].ToString().Length > 0)
            {
                _accessDatabaseHelper.AddValue("TargetObjectID", pDataReader["Target_GlobalUserOBjectID"]);
                _accessDatabaseHelper.AddValue("TargetObjectType", UnityObjectType.Subscriber);
            }
            else
            {
                _accessDatabaseHelper.AddValue("TargetObjectID", pDataReader["Target_DistributionListObjectID"]);
                _accessDatabaseHelper.AddValue("TargetObjectType", UnityObjectType.DistributionList);
            }
            _accessDatabaseHelper.AddValue("ParentObjectID", pDataReader["SubscriberObjectID"]);
            _accessDatabaseHelper.AddValue("Weight", pDataReader["Weight"]);

            // CommitValues reports failure as false rather than throwing. A failure is only
            // logged, and the caller goes on to its next row.
            if (_accessDatabaseHelper.CommitValues("MRU"))
                return;
            Logger.Log("(error) Adding data to AccessMDB file in AddNameWeightDataToMdbFile on ConnectionDataBackupFunctions.cs");
        }

        /// <summary>
        /// Exports per-device conversation setting overrides from
        /// vw_devicecustomconvsetting_override into CUC_DeviceCustomConvSettings, keeping only rows
        /// whose subscriber is in scope for the current backup mode.
        /// </summary>
        internal void ExportAlternateExtensionConversationOverrides()
        {
            Logger.Log("[debug] Entering ExportAlternateExtensionConversationOverrides in ConnectionDataBackupFunctions.cs", true, false, false, true);

            // Stops before any query when the database connections are not usable. The reason
            // comes back in lError and is logged.
            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in ExportAlternateExtensionConversationOverrides on ConnectionDataBackuFunctions:" + lError);
                return;
            }
            Logger.Log("    Exporting alternate extension conversation overrides");

            // The row count comes from its own query and is used only as the progress total. It is
            // not a limit on the loop below.
            var lSql = "SELECT COUNT(*) FROM vw_devicecustomconvsetting_override";
            var lTotalRows = _connectionServer.DatabaseFunctions.GetCount(lSql);
            var reportIndex = 0;
            Logger.Log($"    Exporting {lTotalRows} conversation ovrrides");

            lSql = "SELECT * FROM vw_devicecustomconvsetting_override";
            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportAlternateExtensionConversationOverrides on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                // Counts every row read, including rows the filter skips, so progress reflects how
                // far through the whole view the loop has got.
                reportIndex++;
                // A full backup keeps every row. Hot and limited modes keep a row only if its
                // SubscriberObjectID is a key in
                // LimitedBackupFunctions.SubscribersToBackup_ByUserId, and tenant mode checks
                // TenantBackupFunctions.SubscribersToBackup_ByUser instead. Any other mode keeps
                // nothing.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                    ((GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                      GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode) &&
                     LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(lDataReader["SubscriberObjectID"]
                         .ToString())) ||
                    (GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                     TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(lDataReader["SubscriberObjectID"]
                         .ToString())))
                {
                    // Progress is reported only for kept rows. With 100 rows where the first match
                    // is row 40, the first update shows 40 of 100.
                    _progressDisplayUpdate?.Invoke("", reportIndex, lTotalRows);
                    AddAlternateExtensionConversationOverrideDataToMdbFile(lDataReader);
                }
            }

            // Close runs whether or not the fetch succeeded. Any exception it raises is logged as
            // a warning and not passed on.
            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportAlternateExtensionConversationOverrides:" + pEx.Message);
            }
        }

        /// <summary>
        /// Writes one CUC_DeviceCustomConvSettings row from the current reader row. It copies the
        /// subscriber and DTMF access ids as they are and stores -1 for every setting column that
        /// has no value.
        /// </summary>
        private void AddAlternateExtensionConversationOverrideDataToMdbFile(OdbcDataReader pDataReader)
        {
            Logger.Log("[debug] Entering AddAlternateExtensionConversationOverrideDataToMdbFile in ConnectionDataBackupFunctions.cs", true, false, false, true);
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("SubscriberObjectId", pDataReader["SubscriberObjectId"]);
            _accessDatabaseHelper.AddValue("DTMFAccessIDObjectID", pDataReader["device_dtmfaccessidobjectid"]);
            // A setting whose text form is empty is stored as -1, and otherwise the raw value is
            // stored. A DBNull AddressMode becomes -1, while an AddressMode of 2 is stored as 2.
            // The same rule applies to each setting column below.
            _accessDatabaseHelper.AddValue("AddressMode", pDataReader["AddressMode"].ToString().Length == 0 ? -1 : pDataReader["AddressMode"]);
            _accessDatabaseHelper.AddValue("CommandDigitTimeOut", pDataReader["CommandDigitTimeOut"].ToString().Length == 0 ? -1 : pDataReader["CommandDigitTimeOut"]);
            _accessDatabaseHelper.AddValue("confirmationconfidencethreshold", pDataReader["confirmationconfidencethreshold"].ToString().Length == 0 ? -1 : pDataReader["confirmationconfidencethreshold"]);
            _accessDatabaseHelper.AddValue("confirmdeletemessage", pDataReader["confirmdeletemessage"].ToString().Length == 0 ? -1 : pDataReader["confirmdeletemessage"]);
            _accessDatabaseHelper.AddValue("continuousaddmode", pDataReader["continuousaddmode"].ToString().Length == 0 ? -1 : pDataReader["continuousaddmode"]);
            _accessDatabaseHelper.AddValue("firstdigittimeout", pDataReader["firstdigittimeout"].ToString().Length == 0 ? -1 : pDataReader["firstdigittimeout"]);
            _accessDatabaseHelper.AddValue("interdigitdelay", pDataReader["interdigitdelay"].ToString().Length == 0 ? -1 : pDataReader["interdigitdelay"]);
            _accessDatabaseHelper.AddValue("jumptomessagesonlogin", pDataReader["jumptomessagesonlogin"].ToString().Length == 0 ? -1 : pDataReader["jumptomessagesonlogin"]);
            _accessDatabaseHelper.AddValue("messagespeed", pDataReader["messagespeed"].ToString().Length == 0 ? -1 : pDataReader["messagespeed"]);
            _accessDatabaseHelper.AddValue("messagevolume", pDataReader["messagevolume"].ToString().Length == 0 ? -1 : pDataReader["messagevolume"]);
            _accessDatabaseHelper.AddValue("nameconfirmation", pDataReader["nameconfirmation"].ToString().Length == 0 ? -1 : pDataReader["nameconfirmation"]);
            _accessDatabaseHelper.AddValue("promptspeed", pDataReader["promptspeed"].ToString().Length == 0 ? -1 : pDataReader["promptspeed"]);
            _accessDatabaseHelper.AddValue("promptvolume", pDataReader["promptvolume"].ToString().Length == 0 ? -1 : pDataReader["promptvolume"]);
            _accessDatabaseHelper.AddValue("repeatmenu", pDataReader["repeatmenu"].ToString().Length == 0 ? -1 : pDataReader["repeatmenu"]);
            _accessDatabaseHelper.AddValue("savemessageonhangup", pDataReader["savemessageonhangup"].ToString().Length == 0 ? -1 : pDataReader["savemessageonhangup"]);
            _accessDatabaseHelper.AddValue("sendmessageonhangup", pDataReader["sendmessageonhangup"].ToString().Length == 0 ? -1 : pDataReader["sendmessageonhangup"]);
            _accessDatabaseHelper.AddValue("skipforwardtime", pDataReader["skipforwardtime"].ToString().Length == 0 ? -1 : pDataReader["skipforwardtime"]);
            _accessDatabaseHelper.AddValue("skippasswordforknowndevice", pDataReader["skippasswordforknowndevice"].ToString().Length == 0 ? -1 : pDataReader["skippasswordforknowndevice"]);
            _accessDatabaseHelper.AddValue("skipreversetime", pDataReader["skipreversetime"].ToString().Length == 0 ? -1 : pDataReader["skipreversetime"]);
            _accessDatabaseHelper.AddValue("speechincompletetimeout", pDataReader["speechincompletetimeout"].ToString().Length == 0 ? -1 : pDataReader["speechincompletetimeout"]);
            _accessDatabaseHelper.AddValue("speechsensitivity", pDataReader["speechsensitivity"].ToString().Length == 0 ? -1 : pDataReader["speechsensitivity"]);
            _accessDatabaseHelper.AddValue("UseVUI", pDataReader["UseVUI"].ToString().Length == 0 ? -1 : pDataReader["UseVUI"]);
            
            // A failed commit is logged and the method returns normally, so the export loop
            // continues with the next row.
            if (_accessDatabaseHelper.CommitValues("CUC_DeviceCustomConvSettings"))
                return;
            Logger.Log("(error) Adding data to AccessMDB file in AddAlternateExtensionConversationOverrideDataToMdbFile on ConnectionDataBackupFunctions.cs");
        }

        /// <summary>
        /// Exports each subscriber's SMTP proxy addresses into the SMTPProxy table, filtered by
        /// backup mode in the same way as the conversation overrides.
        /// </summary>
        internal void ExportSmtpProxyAddresses()
        {
            Logger.Log("[debug] Entering ExportSmtpProxyAddresses in ConnectionDataBackupFunctions.cs", true, false, false, true);

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in ExportSmtpProxyAddresses on ConnectionDataBackuFunctions:" + lError);
                return;
            }
            Logger.Log("    Exporting SMTP proxy addresses");

            // The inner join with vw_subscriber keeps only proxy addresses whose owner object id
            // matches a subscriber ObjectID. The data query below uses the same join, so the count
            // and the rows cover the same set.
            var lSql = "SELECT COUNT(*) FROM vw_SMTPProxyAddress INNER JOIN vw_subscriber ON vw_smtpproxyaddress.object_globaluserobjectid=vw_subscriber.objectid";
            var lTotalRows = _connectionServer.DatabaseFunctions.GetCount(lSql);
            var reportIndex = 0;
            Logger.Log($"    Exporting {lTotalRows} SMTP proxies");

            lSql = "SELECT vw_SMTPProxyAddress.object_globaluserobjectid, vw_SMTPProxyAddress.smtpaddress FROM vw_SMTPProxyAddress INNER JOIN vw_subscriber ON vw_smtpproxyaddress.object_globaluserobjectid=vw_subscriber.objectid";
            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportSmtpProxyAddresses on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                // Incremented for every row read, whether or not it is exported, so it stays
                // comparable with lTotalRows.
                reportIndex++;
                // Scope is checked on object_globaluserobjectid, the proxy owner's id, against the
                // same limited and tenant lookup sets used for the other per-subscriber exports.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                    ((GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                      GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode) &&
                     LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(lDataReader["object_globaluserobjectid"]
                         .ToString())) ||
                    (GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                     TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(lDataReader["object_globaluserobjectid"]
                         .ToString())))
                {
                    _progressDisplayUpdate?.Invoke("", reportIndex, lTotalRows);
                    AddSmtpProxyAddressDataToMdbFile(lDataReader);
                }
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportSmtpProxyAddresses:" + pEx.Message);
            }
        }

        /// <summary>
        /// Stores one proxy address row, keyed by the owning subscriber.
        /// </summary>
        private void AddSmtpProxyAddressDataToMdbFile(OdbcDataReader pDataReader)
        {
            Logger.Log("[debug] Entering AddSmtpProxyAddressDataToMdbFile in ConnectionDataBackupFunctions.cs", true, false, false, true);
            _accessDatabaseHelper.ClearValues();
            // The view's object_globaluserobjectid column is saved under the name
            // SubscriberObjectID in the MDB table.
            _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["object_globaluserobjectid"]);
            _accessDatabaseHelper.AddValue("SMTPAddress", pDataReader["SMTPAddress"]);
            
            if (_accessDatabaseHelper.CommitValues("SMTPProxy"))
                return;
            Logger.Log("(error) Adding data to AccessMDB file in AddSmtpProxyAddressDataToMdbFile on ConnectionDataBackupFunctions.cs");
        }

        /// <summary>
        /// Copies custom key-mapping entries from vw_KeyMapAction into CUC_KeyMapAction. This
        /// export applies no backup-mode filter and reports no progress.
        /// </summary>
        internal void ExportCustomKeyMapSettings()
        {
            Logger.Log("[debug] Entering ExportCustomKeyMapSettings in ConnectionDataBackupFunctions.cs", true, false, false, true);

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in ExportCustomKeyMapSettings on ConnectionDataBackuFunctions:" + lError);
                return;
            }
            Logger.Log("    Exporting custom key mapping data");

            // Only language code 1033 rows are read, only conversations whose name starts with
            // SubMenu_Alternate_Custom, and only actions with a non-empty KeyAssignment.
            var lSql = "SELECT ActionTag, ConversationName, IsVoiced, KeyAssignment, OrderInMenu " +
                       "FROM vw_KeyMapAction " +
                       "WHERE LanguageCode=1033 AND conversationname LIKE 'SubMenu_Alternate_Custom%' AND LENGTH(KeyAssignment) > 0";

            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader, true);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportCustomKeyMapSettings on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                // Every row returned is written, whatever the backup mode.
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("ActionTag", lDataReader["ActionTag"]);
                _accessDatabaseHelper.AddValue("ConversationName", lDataReader["ConversationName"]);
                _accessDatabaseHelper.AddValue("IsVoiced", lDataReader["IsVoiced"]);
                _accessDatabaseHelper.AddValue("KeyAssignment", lDataReader["KeyAssignment"]);
                _accessDatabaseHelper.AddValue("OrderInMenu", lDataReader["OrderInMenu"]);

                // A successful commit moves on to the next row. A failed commit falls through to
                // the log and the break, which ends the export and leaves any remaining rows
                // unwritten.
                if (_accessDatabaseHelper.CommitValues("CUC_KeyMapAction"))
                    continue;
                Logger.Log("(error) Adding data to AccessMDB file in ExportCustomKeyMapSettings on ConnectionDataBackupFunctions.cs");
                break;
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportCustomKeyMapSettings:" + pEx.Message);
            }
        }

        /// <summary>
        /// Copies configuration entries from vw_Configuration into CUC_Configuration, with no
        /// backup-mode filter.
        /// </summary>
        internal void ExportConfigurationSettings()
        {
            Logger.Log("[debug] Entering ExportConfigurationSettings in ConnectionDataBackupFunctions.cs", true, false, false, true);

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in ExportConfigurationSettings on ConnectionDataBackuFunctions:" + lError);
                return;
            }
            Logger.Log("    Exporting configuration settings");

            // Only entries flagged usersetting = 1 are read, and entries of type 1 are left out.
            var lSql = "SELECT Value, FullName, Type " +
                       "FROM vw_Configuration " +
                       "WHERE type<>1 AND usersetting = 1";

            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader, true);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportConfigurationSettings on connectionDataBackupFunctions.cs:\n" + lFetchResult);
                // Returns right away when the fetch fails, so the Close below is reached only
                // after a successful fetch.
                return;
            }

            while (lDataReader.Read())
            {
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("Type", lDataReader["Type"]);
                _accessDatabaseHelper.AddValue("FullName", lDataReader["FullName"]);
                // The view's value column is stored in the MDB column ValueString.
                _accessDatabaseHelper.AddValue("ValueString", lDataReader["value"]);

                // On the first failed commit the error is logged and the loop stops, so later
                // configuration rows are not written.
                if (_accessDatabaseHelper.CommitValues("CUC_Configuration"))
                    continue;
                Logger.Log("(error) Adding data to AccessMDB file in ExportConfigurationSettings on ConnectionDataBackupFunctions.cs");
                break;
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportConfigurationSettings:" + pEx.Message);
            }
        }

        /// <summary>
        /// For each greeting stream of in-scope call handlers, records a row in CUC_GreetingStreams
        /// and queues the stream file for download. pPrimaryHandlers picks handlers with IsPrimary
        /// = 1, logged as system users, or IsPrimary = 0, logged as call handlers.
        /// </summary>
        internal void LoadGreetingsToDownloadForAllHandlers(bool pPrimaryHandlers)
        {
            Logger.Log("[debug] Entering LoadGreetingsToDownloadForAllHandlers in ConnectionDataBackupFunctions.cs", true, false, false, true);

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in LoadGreetingsToDownloadForAllHandlers on ConnectionDataBackuFunctions:" + lError);
                return;
            }

            // Builds the FROM and WHERE part once, so the count query and the data query read the
            // same rows.
            string lFrom;
            if (pPrimaryHandlers)
            {
                Logger.Log("    Loading up greeting streams for system users.");
                lFrom = "FROM vw_GreetingStreamFile INNER JOIN vw_CallHandler ON vw_GreetingStreamFile.CallHandlerObjectID=vw_CallHandler.ObjectID WHERE vw_CallHandler.IsPrimary=1";
            }
            else
            {
                Logger.Log("    Loading up greeting streams for system call handlers.");
                lFrom = "FROM vw_GreetingStreamFile INNER JOIN vw_CallHandler ON vw_GreetingStreamFile.CallHandlerObjectID=vw_CallHandler.ObjectID WHERE vw_CallHandler.IsPrimary=0";
            }

            var lSql = "SELECT COUNT(*) " + lFrom;
            var lTotalRows = _connectionServer.DatabaseFunctions.GetCount(lSql);
            var reportIndex = 0;

            // Adds the handler's IsPrimary and DisplayName to each greeting stream row.
            // DisplayName is used in the log lines and in the download queue entry.
            lSql = "SELECT vw_GreetingStreamFile.*, vw_CallHandler.IsPrimary, vw_CallHandler.DisplayName " + lFrom;
            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching greetings in LoadGreetingsToDownloadForAllHandlers on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                // Counts every row read, so the progress value tracks position in the full result.
                reportIndex++;
                // Scope is keyed on CallHandlerObjectId. Full backup keeps all rows, and tenant
                // mode needs the handler in TenantBackupFunctions.CallHandlersToBackup. Limited
                // and hot modes accept a handler found in either
                // LimitedBackupFunctions.SubscribersToBackup_ByCallHandlerId or
                // LimitedBackupFunctions.CallHandlersToBackup.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                    ((GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                      TenantBackupFunctions.CallHandlersToBackup.ContainsKey(lDataReader["CallHandlerObjectId"]
                          .ToString())) ||
                     ((GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                       GlobalItems.BackupMode == COBRASBackupType.HotMode) &&
                      (LimitedBackupFunctions.SubscribersToBackup_ByCallHandlerId.ContainsKey(lDataReader["CallHandlerObjectId"]
                           .ToString()) ||
                       LimitedBackupFunctions.CallHandlersToBackup.ContainsKey(lDataReader["CallHandlerObjectId"]
                           .ToString())))))
                {
                    Logger.Log(
                        $"        Adding stream to queue for {lDataReader["GreetingType"]} greeting on call handler [{lDataReader["DisplayName"]}] [language={lDataReader["LanguageCode"]}]", true, false);
                    _progressDisplayUpdate?.Invoke("", reportIndex, lTotalRows);

                    // A greeting with no stream file is skipped after progress is reported. No
                    // table row is added and nothing is queued for it.
                    if (lDataReader["StreamFile"].ToString().Length == 0)
                    {
                        Logger.Log("        No file found for this stream", true, false);
                        continue;
                    }

                    // LanguageCode is unboxed with an int cast, so the column has to come back as
                    // a boxed int for this line to succeed.
                    var lIndex = AddGreetingStreamRow(lDataReader["CallHandlerObjectID"].ToString(),lDataReader["GreetingType"].ToString(),(int)lDataReader["LanguageCode"],lDataReader["streamfile"].ToString());
                    // An index of 0 is taken as a failed insert. The loop stops, and greetings
                    // after this one are neither recorded nor queued.
                    if (lIndex == 0)
                    {
                        Logger.Log("(error) insertion of new row in CUC_GreetingStreams table failed in LoadGreetingsToDownloadForAllHandlers");
                        break;
                    }

                    // The new row's index is passed as "index=N", with the table name
                    // CUC_GreetingStreams and field Greeting, so the queued download carries the
                    // key of the row just inserted.
                    var lExtra = "index=" + lIndex.ToString();
                    _streamFilesFunctions.AddStreamToDownload(StreamObjectType.Greeting, lDataReader["GreetingType"].ToString(), UnityObjectType.CallHandler, lDataReader["DisplayName"].ToString(), lExtra, "CUC_GreetingStreams", "Greeting", lDataReader["StreamFile"].ToString());
                    Logger.Log($"    Greeting stream added to the queue for download: {lDataReader["StreamFile"]}", true, false);
                }
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in LoadGreetingsToDownloadForAllHandlers:" + pEx.Message);
            }
        }

        /// <summary>
        /// Inserts one CUC_GreetingStreams row and returns the int from AddSingleRowToAccessTable.
        /// The caller uses that value as the row's index and treats 0 as failure.
        /// </summary>
        private int AddGreetingStreamRow(string pCallHandlerObjectId, string pGreetingType, int pLanguageCode, string pStreamName)
        {
            return _accessDatabaseHelper.AddSingleRowToAccessTable("INSERT INTO CUC_GreetingStreams (CallHandlerObjectId, GreetingType, LanguageCode, StreamName)",
                                                                   pCallHandlerObjectId, pGreetingType, pLanguageCode, pStreamName);
        }

        /// <summary>
        /// Starts processing the queued stream files, so it should be called after the loaders have
        /// queued their streams. An empty queue is logged and nothing is started.
        /// </summary>
        public void StartStreamFileDownloads()
        {
            Logger.Log("[debug] Entering StartStreamFileDownloads in ConnectionDataBackupFunctions.cs", true, false, false, true);
            if (_streamFilesFunctions.IsStreamQueueEmpty())
            {
                Logger.Log("    Stream file queue is empty, no WAV files to download");
                return;
            }

            Logger.Log("    Starting processing of WAV files.  Streams in queue to process=" + _streamFilesFunctions.StreamsLeftToProcess());
            _streamFilesFunctions.StartProcessingStreams();
        }

        /// <summary>
        /// Copies video greeting entries, taken from vw_Video joined with vw_GreetingVideo, into
        /// the VideoEntries table for call handlers in scope. It reports no progress.
        /// </summary>
        internal void LoadVideoTableEntries()
        {
            Logger.Log("[debug] Entering LoadVideoTableEntries in ConnectionDataBackupFunctions.cs", true, false, false, true);
            Logger.Log("    Exporting video greeting data");

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in LoadVideoTableEntries on ConnectionDataBackuFunctions:" + lError);
                return;
            }

            // The inner join on VideoObjectId keeps only videos linked to a greeting, so each row
            // carries the CallHandlerObjectId used by the scope check.
            var lSql = "SELECT *FROM vw_Video INNER JOIN vw_GreetingVideo ON vw_Video.VideoObjectId=vw_GreetingVideo.VideoObjectId ";
            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching tbl_Video and tbl_GreetingVideo in LoadVideoTableEntries on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                // Uses the same call-handler scope rules as the greeting loader.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                    ((GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                      TenantBackupFunctions.CallHandlersToBackup.ContainsKey(lDataReader["CallHandlerObjectId"]
                          .ToString())) ||
                     ((GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                       GlobalItems.BackupMode == COBRASBackupType.HotMode) &&
                      (LimitedBackupFunctions.SubscribersToBackup_ByCallHandlerId.ContainsKey(lDataReader["CallHandlerObjectId"]
                           .ToString()) ||
                       LimitedBackupFunctions.CallHandlersToBackup.ContainsKey(lDataReader["CallHandlerObjectId"]
                           .ToString())))))
                {
                                    AddVideoDataToMdb(lDataReader);
                }
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in  LoadVideoTableEntries:" + pEx.Message);
            }
        }

        /// <summary>
        /// Stages the video and greeting columns of one joined row and commits them to
        /// VideoEntries.
        /// </summary>
        private void AddVideoDataToMdb(IDataReader pVideoDataReader)
        {
            Logger.Log("[debug] Entering AddVideoDataToMdb in ConnectionDataBackupFunctions.cs", true, false, false, true);

            // Any exception here, such as from a missing column, is caught and logged. The method
            // then returns normally, and the caller's loop goes on with the next row.
            try
            {
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("VideoObjectId", pVideoDataReader["VideoObjectId"]);
                _accessDatabaseHelper.AddValue("Live", pVideoDataReader["Live"]);
                _accessDatabaseHelper.AddValue("MediaServerObjectId", pVideoDataReader["MediaServerObjectId"]);
                _accessDatabaseHelper.AddValue("SessionId", pVideoDataReader["SessionId"]);
                _accessDatabaseHelper.AddValue("RecordedDuration", pVideoDataReader["RecordedDuration"]);
                _accessDatabaseHelper.AddValue("CallHandlerObjectId", pVideoDataReader["CallHandlerObjectId"]);
                _accessDatabaseHelper.AddValue("GreetingType", pVideoDataReader["GreetingType"]);
                _accessDatabaseHelper.AddValue("LanguageCode", pVideoDataReader["LanguageCode"]);
                if (!_accessDatabaseHelper.CommitValues("VideoEntries"))
                {
                    Logger.Log("(error) Adding data to AccessMDB file in AddVideoDataToMdb on ConnectionDataBackupFunctions.cs");
                }
            }
            catch (Exception pEx)
            {
                Logger.Log("(error) in AddGreetingRuleDataToMdbFile:" + pEx);
            }
        }

        /// <summary>
        /// Copies every row of vw_ConnectorFactory into CUC_MediaServer, whatever the backup mode,
        /// saving only the media server name, primary host name and user name.
        /// </summary>
        internal void BackupVideoService()
        {
            Logger.Log("[debug] Entering BackupVideoService in ConnectionDataBackupFunctions.cs", true, false, false, true);

            Logger.Log("    Exporting video service data");

            if (!DatabaseConnectionsOk(out var lError))
            {
                Logger.Log("(error) in BackupVideoService on ConnectionDataBackuFunctions:" + lError);
                return;
            }

            const string lSql = "SELECT * FROM vw_ConnectorFactory";
            var lFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(lSql, out var lDataReader);
            if (!lFetchResult.Successful)
            {
                Logger.Log("(error) fetching video service in BackupVideoService on connectionDataBackupFunctions.cs:\n" + lFetchResult);
            }
            else while (lDataReader.Read())
            {
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("MediaServerName", lDataReader["MediaServerName"]);
                _accessDatabaseHelper.AddValue("MediaServerPrimaryHostName", lDataReader["MediaServerPrimaryHostName"]);
                _accessDatabaseHelper.AddValue("UserName", lDataReader["UserName"]);

                // Unlike the key-map and configuration exports, a failed commit here is only
                // logged and the loop continues with the next row.
                if (!_accessDatabaseHelper.CommitValues("CUC_MediaServer"))
                {
                    Logger.Log("(error) applying data to AccessMDB file in BackupVideoService on ConnectionDataBackupFunctions.cs");
                }
            }

            try
            {
                lDataReader.Close();
            }
            catch (Exception lEx)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in BackupVideoService:" + lEx.Message);
            }
        }
    }
}
