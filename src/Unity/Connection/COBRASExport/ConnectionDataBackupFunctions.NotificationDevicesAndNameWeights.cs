/*
 * Copies notification devices of four kinds (HTML, SMTP, SMS and pager), notification rules, MWI
 * devices and name search weights from the server database into tables of the backup file. Every
 * export method follows the same path: it checks the database connections, opens an ODBC reader on
 * a view, keeps or skips each row according to GlobalItems.BackupMode and the subscriber lookup
 * tables, and hands kept rows to a row writer. Each row writer fills the shared
 * _accessDatabaseHelper column by column and commits the result to one named table. The device and
 * rule exporters take a total and a by-reference counter from their caller, so progress keeps
 * counting across successive calls. The MWI and name-weight exporters count their own rows before
 * reading them.
 */
namespace Calranex.Unity.Connection.COBRASExport {
    #region global
    using System;
    using System.Data.Odbc;
    using Calranex.Utility;
    #endregion
    internal partial class ConnectionDataBackupFunctions : IDisposable {
        #region private functions

        #region Export Html Devices
        /// <summary>
        /// Exports HTML notification devices that are active or have an SMTP address.
        /// pCurrentDevice is passed by reference, so every row read here stays added to the
        /// caller's variable, and a later export given the same variable goes on counting from
        /// there. pTotalDeviceCount is only passed to the progress callback and never checked
        /// against the rows read.
        /// </summary>
        private void ExportNotificationDevicesHtml(int pTotalDeviceCount, ref int pCurrentDevice) {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNotificationDevicesHtml in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            // If the connection check fails, the method returns at once and leaves pCurrentDevice
            // unchanged, so the caller's progress count skips this device type entirely.
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNotificationDevicesHtml on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting active HTML notification devices");

            OdbcDataReader vDataReader;
            // The WHERE clause keeps inactive devices too when they still hold an SMTP address. IS
            // NOT NULL lets empty strings through, so only a true NULL address excludes an
            // inactive row.
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(
                    "SELECT * FROM vw_NotificationDeviceHTML WHERE Active=1 OR (SMTPAddress IS NOT NULL)",
                    out vDataReader);

            // A failed fetch is logged but does not return. The loop below tests
            // vResult.Successful before calling Read, so it never touches the reader in that case,
            // and control falls through to the close.
            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching routing rules in ExportNotificationDevicesHtml on "
                    + "connectionDataBackupFunctions.cs:\n" + vResult);
            }

            // The counter goes up for every row read, before the backup-mode filter. Skipped rows
            // therefore still advance progress: with rows 1 to 5 where rows 3 and 4 belong to
            // subscribers outside the backup, the callback sees 1, 2 and then 5.
            while (vResult.Successful && vDataReader.Read()) {
                pCurrentDevice++;
                // FullBackup keeps every row. HotMode and LimitedBackupMode keep a row only if its
                // SubscriberObjectID, as a string, is a key in
                // LimitedBackupFunctions.SubscribersToBackup_ByUserId. TenantBackup checks
                // TenantBackupFunctions.SubscribersToBackup_ByUser instead. Under any other
                // BackupMode value no row passes, and nothing is written.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    // The callback is optional. It is checked for null on each row and called only
                    // for rows that are written. Its first argument is always an empty string, and
                    // only the numbers change.
                    if (_progressDisplayUpdate != null) {
                        _progressDisplayUpdate("", pCurrentDevice, pTotalDeviceCount);
                    }
                    // The reader is still on the current row, so the writer reads its columns by
                    // name straight from it.
                    AddNotificationDeviceHtmlDataToMdbFile(vDataReader);
                }
            }
            // Close is wrapped in its own try block, so a failure there becomes a logged warning
            // instead of an exception that ends the backup run.
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log(
                    "(warning) failed to close/dispose of data reader in ExportNotificationDevicesHtml:"
                    + e.Message);
            }
        }

        /// <summary>
        /// Writes the current HTML device row to CUC_NotificationDeviceHTML. Each column is copied
        /// under the same name it has in the view.
        /// </summary>
        private void AddNotificationDeviceHtmlDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddNotificationDeviceHtmlDataToMdbFile in ConnectionDataBackupFunctions.cs");
            // A single helper instance serves every table in this class. It is cleared before the
            // values are added so the commit carries only this row's columns.
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("Active", pDataReader["Active"]);
            _accessDatabaseHelper.AddValue("CallbackNumber", pDataReader["CallbackNumber"]);
            _accessDatabaseHelper.AddValue("DeviceName", pDataReader["DeviceName"]);
            _accessDatabaseHelper.AddValue("DisplayName", pDataReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("MaxBody", pDataReader["MaxBody"]);
            _accessDatabaseHelper.AddValue("MaxSubject", pDataReader["MaxSubject"]);
            _accessDatabaseHelper.AddValue("ObjectID", pDataReader["ObjectID"]);
            _accessDatabaseHelper.AddValue("SMTPAddress", pDataReader["SMTPAddress"]);
            _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["SubscriberObjectID"]);

            // The two Pca flags and NotificationTemplateId are read with no version check, so the
            // HTML view must expose these columns on every server this runs against. Reading a
            // missing column by name makes the reader's indexer throw.
            _accessDatabaseHelper.AddValue("DisableMobileNumberFromPca",
                                           pDataReader["DisableMobileNumberFromPca"]);
            _accessDatabaseHelper.AddValue("DisableTemplateSelectionFromPca",
                                           pDataReader["DisableTemplateSelectionFromPca"]);
            _accessDatabaseHelper.AddValue("NotificationTemplateId", pDataReader["NotificationTemplateId"]);
            _accessDatabaseHelper.AddValue("Undeletable", pDataReader["Undeletable"]);
            // A false result from CommitValues is only logged. The row is lost from the backup,
            // and the export loop carries on with the next row.
            if (!_accessDatabaseHelper.CommitValues("CUC_NotificationDeviceHTML")) {
                Calranex.Utility.Logger.Log(
                    "(error) Adding data to AccessMDB file in AddNotificationDeviceHtmlDataToMdbFile on "
                    + "ConnectionDataBackupFunctions.cs");
            }
        }
        #endregion

        #region Export SMTP Devices
        /// <summary>
        /// Exports SMTP notification devices. It uses the same filter, progress and close handling
        /// as the HTML export and shares its by-reference counter rule, so rows read here add to
        /// the caller's running count.
        /// </summary>
        private void ExportNotificationDevicesSmtp(int pTotalDeviceCount, ref int pCurrentDevice) {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNotificationDevicesSmtp in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNotificationDevicesSMTP on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting active SMTP notification devices");

            OdbcDataReader vDataReader;
            // Like the HTML query, this keeps inactive devices that still have an SMTP address.
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(
                    "SELECT * FROM vw_NotificationDeviceSMTP WHERE Active=1 OR (SMTPAddress IS NOT NULL)",
                    out vDataReader);

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching routing rules in ExportNotificationDevicesSMTP on "
                    + "connectionDataBackupFunctions.cs:\n" + vResult);
            }

            // Every row read counts toward progress, but only rows that pass the backup-mode test
            // below are written.
            while (vResult.Successful && vDataReader.Read()) {
                pCurrentDevice++;
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        _progressDisplayUpdate("", pCurrentDevice, pTotalDeviceCount);
                    }
                    // The row is written while the reader is still on it, so the writer can read
                    // FooterText and HeaderText from the same row when the server version allows.
                    AddNotificationDeviceSmtpDataToMdbFile(vDataReader);
                }
            }
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log(
                    "(warning) failed to close/dispose of data reader in ExportNotificationDevicesSMTP:"
                    + e.Message);
            }
        }

        /// <summary>
        /// Writes an SMTP device row to CUC_NotificationDeviceSMTP. The base columns are written on
        /// every server, and two text columns are added only on newer ones.
        /// </summary>
        private void AddNotificationDeviceSmtpDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddNotificationDeviceSmtpDataToMdbFile in ConnectionDataBackupFunctions.cs");
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("Active", pDataReader["Active"]);
            _accessDatabaseHelper.AddValue("DeviceName", pDataReader["DeviceName"]);
            _accessDatabaseHelper.AddValue("DisplayName", pDataReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("MaxBody", pDataReader["MaxBody"]);
            _accessDatabaseHelper.AddValue("MaxSubject", pDataReader["MaxSubject"]);
            _accessDatabaseHelper.AddValue("ObjectID", pDataReader["ObjectID"]);
            _accessDatabaseHelper.AddValue("PhoneNumber", pDataReader["PhoneNumber"]);
            _accessDatabaseHelper.AddValue("SendCallerID", pDataReader["SendCallerID"]);
            _accessDatabaseHelper.AddValue("SendCount", pDataReader["SendCount"]);
            _accessDatabaseHelper.AddValue("SendPCALink", pDataReader["SendPCALink"]);
            _accessDatabaseHelper.AddValue("SMTPAddress", pDataReader["SMTPAddress"]);
            _accessDatabaseHelper.AddValue("StaticText", pDataReader["StaticText"]);
            _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["SubscriberObjectID"]);
            _accessDatabaseHelper.AddValue("Undeletable", pDataReader["Undeletable"]);

            // FooterText and HeaderText are read only when the server is at least 8.0.3. Asking an
            // older server's reader for a column it lacks would throw from the indexer, and this
            // writer has no try block. On those servers the committed row simply has no values for
            // these two columns.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 0, 3, 0, 0)) {
                _accessDatabaseHelper.AddValue("FooterText", pDataReader["FooterText"]);
                _accessDatabaseHelper.AddValue("HeaderText", pDataReader["HeaderText"]);
            }
            // The failure is logged and the row skipped. The loop is not stopped.
            if (!_accessDatabaseHelper.CommitValues("CUC_NotificationDeviceSMTP")) {
                Calranex.Utility.Logger.Log(
                    "(error) Adding data to AccessMDB file in AddNotificationDeviceSMTPDataToMdbFile on "
                    + "ConnectionDataBackupFunctions.cs");
            }
        }
        #endregion

        #region Export SMS Devices
        /// <summary>
        /// Exports SMS notification devices. The flow matches the other device exports: connection
        /// check, filtered read, per-row progress, write and guarded close.
        /// </summary>
        private void ExportNotificationDevicesSms(int pTotalDeviceCount, ref int pCurrentDevice) {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNotificationDevicesSms in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNotificationDevicesSMS on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting active SMS notification devices");

            OdbcDataReader vDataReader;
            // Unlike the HTML, SMTP and pager queries, this one has no second condition, so
            // inactive SMS devices are never exported whatever their addresses hold.
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(
                    "SELECT * FROM vw_NotificationDeviceSMS WHERE Active=1",
                    out vDataReader);

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching routing rules in ExportNotificationDevicesSMS on "
                    + "connectionDataBackupFunctions.cs:\n" + vResult);
            }

            // The counter moves for every active SMS row, including rows the backup-mode test
            // below rejects.
            while (vResult.Successful && vDataReader.Read()) {
                pCurrentDevice++;
                // This test is identical to the other device exports: full backups keep all rows,
                // limited and hot modes use the limited subscriber table, and tenant backups use
                // the tenant table.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        _progressDisplayUpdate("", pCurrentDevice, pTotalDeviceCount);
                    }
                    AddNotificationDeviceSmsDataToMdbFile(vDataReader);
                }
            }
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log(
                    "(warning) failed to close/dispose of data reader in ExportNotificationDevicesSMS:"
                    + e.Message);
            }
        }

        /// <summary>
        /// Writes an SMS device row to CUC_NotificationDeviceSMS. There is no version check, so
        /// every column named here must exist in the SMS view.
        /// </summary>
        private void AddNotificationDeviceSmsDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddNotificationDeviceSmsDataToMdbFile in ConnectionDataBackupFunctions.cs");
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("Active", pDataReader["Active"]);
            _accessDatabaseHelper.AddValue("DeviceName", pDataReader["DeviceName"]);
            _accessDatabaseHelper.AddValue("DisplayName", pDataReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("MaxBody", pDataReader["MaxBody"]);
            _accessDatabaseHelper.AddValue("MaxSubject", pDataReader["MaxSubject"]);
            _accessDatabaseHelper.AddValue("ObjectID", pDataReader["ObjectID"]);
            _accessDatabaseHelper.AddValue("RecipientAddress", pDataReader["RecipientAddress"]);
            _accessDatabaseHelper.AddValue("SendCallerID", pDataReader["SendCallerID"]);
            _accessDatabaseHelper.AddValue("SendCount", pDataReader["SendCount"]);
            _accessDatabaseHelper.AddValue("SenderAddress", pDataReader["SenderAddress"]);
            // SMPPProviderObjectID is copied as stored. No lookup is done, so the value in the
            // backup matches the source row exactly.
            _accessDatabaseHelper.AddValue("SMPPProviderObjectID", pDataReader["SMPPProviderObjectID"]);
            _accessDatabaseHelper.AddValue("StaticText", pDataReader["StaticText"]);
            _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["SubscriberObjectID"]);
            _accessDatabaseHelper.AddValue("Undeletable", pDataReader["Undeletable"]);
            if (!_accessDatabaseHelper.CommitValues("CUC_NotificationDeviceSMS")) {
                Calranex.Utility.Logger.Log(
                    "(error) Adding data to AccessMDB file in AddNotificationDeviceSMSDataToMdbFile on "
                    + "ConnectionDataBackupFunctions.cs");
            }
        }
        #endregion

        #region Export Pager Devices
        /// <summary>
        /// Exports pager notification devices. It adds to the caller's counter by reference in the
        /// same way as the other device exports.
        /// </summary>
        private void ExportNotificationDevicesPager(int pTotalDeviceCount, ref int pCurrentDevice) {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNotificationDevicesPager in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNotificationDevicesPager on ConnectionDataBackuFunctions:"
                    + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting active pager notification devices");

            OdbcDataReader vDataReader;
            // Inactive pagers are kept when they still have a phone number. This mirrors the
            // SMTP-address condition used for the HTML and SMTP devices.
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(
                    "SELECT * FROM vw_NotificationDevicePager WHERE Active=1 or (PhoneNumber IS NOT NULL)",
                    out vDataReader);

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching routing rules in ExportNotificationDevicesPager on "
                    + "connectionDataBackupFunctions.cs:\n" + vResult);
            }

            // Each row read advances pCurrentDevice, and rows outside the backup are skipped
            // without being written.
            while (vResult.Successful && vDataReader.Read()) {
                pCurrentDevice++;
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        _progressDisplayUpdate("", pCurrentDevice, pTotalDeviceCount);
                    }
                    // Because the pager writer catches its own exceptions, a bad row here is
                    // logged and the loop goes on to the next pager.
                    AddNotificationDevicePagerDataToMdbFile(vDataReader);
                }
            }
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log(
                    "(warning) failed to close/dispose of data reader in ExportNotificationDevicesPager:"
                    + e.Message);
            }
        }

        /// <summary>
        /// Writes a pager row to CUC_NotificationDevicePager. This is the only device writer in the
        /// class whose whole body sits inside a try block.
        /// </summary>
        private void AddNotificationDevicePagerDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddNotificationDevicePagerDataToMdbFile in ConnectionDataBackupFunctions.cs");
            // Any exception while reading a column or committing is caught below. Unlike the other
            // row writers, a failure on one pager row therefore never reaches the export loop.
            try {
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("Active", pDataReader["Active"]);
                _accessDatabaseHelper.AddValue("AfterDialDigits", pDataReader["AfterDialDigits"]);
                _accessDatabaseHelper.AddValue("BusyRetryInterval", pDataReader["BusyRetryInterval"]);
                _accessDatabaseHelper.AddValue("DeviceName", pDataReader["DeviceName"]);
                _accessDatabaseHelper.AddValue("DialDelay", pDataReader["DialDelay"]);
                _accessDatabaseHelper.AddValue("DisplayName", pDataReader["DisplayName"]);
                _accessDatabaseHelper.AddValue("MaxBody", pDataReader["MaxBody"]);
                _accessDatabaseHelper.AddValue("MaxSubject", pDataReader["MaxSubject"]);
                _accessDatabaseHelper.AddValue("MediaSwitchObjectID", pDataReader["MediaSwitchObjectID"]);
                _accessDatabaseHelper.AddValue("ObjectID", pDataReader["ObjectID"]);
                _accessDatabaseHelper.AddValue("PhoneNumber", pDataReader["PhoneNumber"]);
                _accessDatabaseHelper.AddValue("RetriesOnBusy", pDataReader["RetriesOnBusy"]);
                _accessDatabaseHelper.AddValue("RetriesOnRNA", pDataReader["RetriesOnRNA"]);
                _accessDatabaseHelper.AddValue("SuccessRetryInterval", pDataReader["SuccessRetryInterval"]);
                _accessDatabaseHelper.AddValue("RingsToWait", pDataReader["RingsToWait"]);
                _accessDatabaseHelper.AddValue("RNARetryInterval", pDataReader["RNARetryInterval"]);
                _accessDatabaseHelper.AddValue("SendCallerID", pDataReader["SendCallerID"]);
                _accessDatabaseHelper.AddValue("SendCount", pDataReader["SendCount"]);
                _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["SubscriberObjectID"]);
                _accessDatabaseHelper.AddValue("TransmitForcedAuthorizationCode",
                                               pDataReader["TransmitForcedAuthorizationCode"]);
                _accessDatabaseHelper.AddValue("Undeletable", pDataReader["Undeletable"]);
                _accessDatabaseHelper.AddValue("WaitConnect", pDataReader["WaitConnect"]);
                // RetriesOnSuccess is read only on servers at version 7.0.2 or later. Older views
                // lack it, and asking for it there would throw into the catch below and lose the
                // whole row.
                if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(7, 0, 2, 0, 0)) {
                    _accessDatabaseHelper.AddValue("RetriesOnSuccess", pDataReader["RetriesOnSuccess"]);
                }
                // A false commit is logged here. An exception thrown by the commit is logged by
                // the catch block instead.
                if (!_accessDatabaseHelper.CommitValues("CUC_NotificationDevicePager")) {
                    Calranex.Utility.Logger.Log(
                        "(error) Adding data to AccessMDB file in AddNotificationDevicePagerDataToMdbFile on"
                        + " ConnectionDataBackupFunctions.cs");
                }
            }
            catch (Exception exc) {
                // The whole exception is logged, not just its message, so the log entry also shows
                // which column or step failed.
                Calranex.Utility.Logger.Log(
                    "(error) in AddNotificationDevicePagerDataToMdbFile:" + exc);
            }
        }
        #endregion

        #region Export Notification Rules
        /// <summary>
        /// Exports notification rules and advances the same by-reference counter as the device
        /// exports. Each joined row counts once, whether it is written or not.
        /// </summary>
        private void ExportNotificationRules(int pTotalDeviceCount, ref int pCurrentDevice) {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNotificationRules in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNotificationRules on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting active pager notification devices");

            OdbcDataReader vDataReader;
            // The rules are joined to their device and to their criteria. The inner join to
            // vw_NotificationRuleCriteria drops rules with no criteria row. A rule with several
            // criteria rows comes back once per criteria row, and each of those rows is counted
            // and written separately. A rule is kept when its device is active or has a phone
            // number or SMTP address, which covers the device filters above. SMS devices match
            // only through Active.
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(
                    @"SELECT vw_NotificationRule.*, vw_NotificationRuleCriteria.NotificationCriteria "+
                    @"FROM (vw_NotificationRule INNER JOIN vw_NotificationDevice ON vw_NotificationRule.NotificationDeviceObjectID=vw_NotificationDevice.ObjectID) "+
                    @"INNER JOIN vw_NotificationRuleCriteria ON vw_NotificationRuleCriteria.NotificationRuleObjectId=vw_NotificationRule.ObjectID "+
                    @"WHERE vw_NotificationDevice.Active = 1 OR (vw_NotificationDevice.PhoneNumber IS NOT NULL) OR (vw_NotificationDevice.SMTPAddress IS NOT NULL)",
                    out vDataReader);
            

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching data in ExportNotificationRules on "
                    + "connectionDataBackupFunctions.cs:\n" + vResult);
            }

            // Rows are filtered on the rule's SubscriberObjectID, the same key the device exports
            // use.
            while (vResult.Successful && vDataReader.Read()) {
                pCurrentDevice++;
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        _progressDisplayUpdate("", pCurrentDevice, pTotalDeviceCount);
                    }
                    // NotificationCriteria comes from the joined criteria view, so the row writer
                    // receives it next to the rule's own columns.
                    AddNotificationRuleDataToMdbFile(vDataReader);
                }
            }
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log(
                    "(warning) failed to close/dispose of data reader in ExportNotificationRules:"
                    + e.Message);
            }
        }

        /// <summary>
        /// Writes one joined rule row to CUC_NotifierRules. The criteria column is stored with the
        /// rule.
        /// </summary>
        private void AddNotificationRuleDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddNotificationRuleDataToMdbFile in ConnectionDataBackupFunctions.cs");
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("DisplayName", pDataReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("EventMask", pDataReader["EventMask"]);
            // FailRuleObjectID and NotificationDeviceObjectID are copied as they are. Nothing here
            // checks that the rule or device they point to was itself kept by the backup-mode
            // filter.
            _accessDatabaseHelper.AddValue("FailRuleObjectID", pDataReader["FailRuleObjectID"]);
            _accessDatabaseHelper.AddValue("InitialDelay", pDataReader["InitialDelay"]);
            _accessDatabaseHelper.AddValue("NotificationDeviceObjectID", pDataReader["NotificationDeviceObjectID"]);
            _accessDatabaseHelper.AddValue("ObjectID", pDataReader["ObjectID"]);
            _accessDatabaseHelper.AddValue("RepeatInterval", pDataReader["RepeatInterval"]);
            _accessDatabaseHelper.AddValue("RepeatNotify", pDataReader["RepeatNotify"]);
            _accessDatabaseHelper.AddValue("ScheduleSetObjectID", pDataReader["ScheduleSetObjectID"]);
            _accessDatabaseHelper.AddValue("SubscriberObjectID", pDataReader["SubscriberObjectID"]);
            // This is the only column that comes from the criteria view and not from the rule
            // view.
            _accessDatabaseHelper.AddValue("NotificationCriteria", pDataReader["NotificationCriteria"]);

            // A failed commit is logged, and the rule is left out of the backup.
            if (!_accessDatabaseHelper.CommitValues("CUC_NotifierRules")) {
                Calranex.Utility.Logger.Log(
                    "(error) Adding data to AccessMDB file in AddNotificationDevicePagerDataToMdbFile on "
                    + "ConnectionDataBackupFunctions.cs");
            }
        }
        #endregion
        #endregion

        #region internal functions
        #region MWI Devices
        /// <summary>
        /// Exports every MWI device that passes the backup-mode filter. Unlike the private
        /// exporters, it counts its own total first and keeps a local counter, so its progress
        /// starts from zero.
        /// </summary>
        internal void ExportMwiDevices() {
            Calranex.Utility.Logger.Log("[debug] Entering ExportMwiDevices in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportMwiDevices on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting MWI devices");

            // The count query and the data query below both read vw_NotificationMWI with no WHERE
            // clause, so the total matches the number of rows read as long as the view does not
            // change between the two queries.
            const String vCountQuery = "SELECT COUNT(*) FROM vw_NotificationMWI";
            // The count is taken before the reader opens and is used only for logging and the
            // progress callback. For example, with 40 MWI rows the callback goes from 1 of 40 up
            // to 40 of 40, with skipped rows showing as gaps.
            Int32 vTotalDevicesToExport = _connectionServer.DatabaseFunctions.GetCount(vCountQuery);
            Int32 vDevicesExportedCount = 0;

            Calranex.Utility.Logger.Log("    Exporting " + vTotalDevicesToExport + " MWI devices");

            String         vExportDataQuery = "SELECT * FROM vw_NotificationMWI";
            OdbcDataReader vDataReader;
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(vExportDataQuery, out vDataReader);

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching data in ExportMwiDevices on connectionDataBackupFunctions.cs:\n"
                    + vResult);
            }

            // vDevicesExportedCount counts rows read, not rows written, despite its name. It only
            // reaches the total when the whole reader is consumed.
            while (vResult.Successful && vDataReader.Read()) {
                vDevicesExportedCount++;
                // This is the same backup-mode test as the device exports, keyed on the MWI row's
                // SubscriberObjectID.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.HotMode
                         || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        // Progress reports the local counter against the count from the COUNT(*)
                        // query, not the caller's shared device counter.
                        _progressDisplayUpdate("", vDevicesExportedCount, vTotalDevicesToExport);
                    }
                    AddMwiDeviceDataToMdbFile(vDataReader);
                }
            }
            // The reader is closed even when the fetch failed, and any error from Close is logged
            // as a warning only.
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportMwiDevices:"
                                         + e.Message);
            }
        }

        /// <summary>
        /// Writes an MWI row to the MWIDevices table. Unlike the device writers, several columns
        /// are renamed on the way.
        /// </summary>
        private void AddMwiDeviceDataToMdbFile(OdbcDataReader pDataReader) {
            Calranex.Utility.Logger.Log("[debug] Entering AddMwiDeviceDataToMdbFile in ConnectionDataBackupFunctions.cs");
            _accessDatabaseHelper.ClearValues();
            // DisplayName is stored as Alias and MWIExtension as Extension, so restores and
            // lookups must use the backup's column names and not the view's.
            _accessDatabaseHelper.AddValue("Alias", pDataReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("Extension", pDataReader["MWIExtension"]);
            _accessDatabaseHelper.AddValue("MWIOn", pDataReader["MWIOn"]);
            _accessDatabaseHelper.AddValue("MediaSwitchObjectID", pDataReader["MediaSwitchObjectID"]);
            // SubscriberObjectID becomes ParentObjectID. It is the same value that the backup-mode
            // filter tested in ExportMwiDevices.
            _accessDatabaseHelper.AddValue("ParentObjectID", pDataReader["SubscriberObjectID"]);
            _accessDatabaseHelper.AddValue("UsePrimaryExtension", pDataReader["UsePrimaryExtension"]);

            // On failure only a log entry is written, and the row is missing from MWIDevices.
            if (!_accessDatabaseHelper.CommitValues("MWIDevices")) {
                Calranex.Utility.Logger.Log(
                    "(error) Adding data to AccessMDB file in AddMwiDeviceDataToMdbFile on "
                    + "ConnectionDataBackupFunctions.cs");
            }
        }
        #endregion

        #region Name Weights
        /// <summary>
        /// Exports name search weights that target a user or a distribution list. Like the MWI
        /// export, it takes its own count first and reports progress from a local counter.
        /// </summary>
        internal void ExportNameWeights() {
            Calranex.Utility.Logger.Log("[debug] Entering ExportNameWeights in ConnectionDataBackupFunctions.cs");
            String vErrorMessage;
            if (!DatabaseConnectionsOk(out vErrorMessage)) {
                Calranex.Utility.Logger.Log(
                    "(error) in ExportNameWeights on ConnectionDataBackuFunctions:" + vErrorMessage);
                return;
            }
            Calranex.Utility.Logger.Log("    Exporting name search weights");

            // Both queries share this WHERE clause, so the count covers the same rows the reader
            // will return: rows with neither target set are left out of both.
            const String vCountQuery =
                "SELECT COUNT(*) FROM vw_NameSearchWeight WHERE Target_GlobalUserObjectID IS NOT NULL" +
                " OR Target_DistributionListObjectID IS NOT NULL";
            // The total feeds only the log line and the progress callback. It does not limit how
            // many rows are read.
            Int32 vTotalWeightsToExport = _connectionServer.DatabaseFunctions.GetCount(vCountQuery);
            Int32 vWeightsExportedCount = 0;

            Calranex.Utility.Logger.Log("    Exporting " + vTotalWeightsToExport + " name weights");

            // Only four columns are selected, so the row writer may read only SubscriberObjectID,
            // the two target IDs and Weight.
            const String vExportDataQuery =
                "SELECT SubscriberObjectID, Target_DistributionListObjectID, Target_GlobalUserObjectID," +
                        " Weight FROM vw_NameSearchWeight WHERE Target_GlobalUserObjectID IS NOT NULL OR " +
                        "Target_DistributionListObjectID IS NOT NULL";
            OdbcDataReader vDataReader;
            DbFetchResult  vResult =
                _connectionServer.DatabaseFunctions.FillDataReader(vExportDataQuery, out vDataReader);

            if (!vResult.Successful) {
                Calranex.Utility.Logger.Log(
                    "(error) fetching data in ExportNameWeights on connectionDataBackupFunctions.cs:\n"
                    + vResult);
            }

            // Every row read counts toward progress, including rows rejected by the backup-mode
            // test.
            while (vResult.Successful && vDataReader.Read()) {
                vWeightsExportedCount++;
                // The test lists LimitedBackupMode before HotMode, but it keeps the same rows as
                // the other exports, keyed on the weight's SubscriberObjectID.
                if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                    || ((GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode
                         || GlobalItems.BackupMode == COBRASBackupType.HotMode)
                        && LimitedBackupFunctions.SubscribersToBackup_ByUserId.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))
                    || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup
                        && TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(
                            vDataReader["SubscriberObjectID"].ToString()))) {
                    if (_progressDisplayUpdate != null) {
                        // For example, with 12 weights where the first 5 belong to subscribers
                        // outside the backup, the first call reports 6 of 12.
                        _progressDisplayUpdate("", vWeightsExportedCount, vTotalWeightsToExport);
                    }
                    // The row writer gets the reader while it is still on this row, so the row's
                    // columns must be read before the loop moves on.
                    AddNameWeightDataToMdbFile(vDataReader);
                }
            }
            // The same guarded close as the other exports: a failure is logged as a warning, and
            // the method returns normally.
            try { vDataReader.Close(); }
            catch (Exception e) {
                Calranex.Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportNameWeights:"
                                         + e.Message);
            }
        }
        #endregion
        #endregion
    }
}
