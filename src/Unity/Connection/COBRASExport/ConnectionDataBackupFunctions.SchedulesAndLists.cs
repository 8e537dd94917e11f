/*
 * Copies configuration data from the Connection server database into tables of an Access MDB file.
 * The data covered is classes of service, time zones, locations, restriction tables and patterns,
 * schedules, public distribution lists and interview handlers. Each export method first checks
 * DatabaseConnectionsOk and then opens a reader with
 * _connectionServer.DatabaseFunctions.FillDataReader. For every row it runs ClearValues, AddValue
 * per column and CommitValues with the target table name on the shared _accessDatabaseHelper; a
 * failed commit is logged and the loop goes on. GlobalItems.BackupMode decides which rows are
 * kept, using id dictionaries on LimitedBackupFunctions and TenantBackupFunctions, so in filtered
 * modes a row is written only if those dictionaries already hold its id. Distribution list voice
 * names are not copied here but queued on _streamFilesFunctions for a later download.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Calranex.Unity.Connection.COBRASExport
{
    internal partial class ConnectionDataBackupFunctions : IDisposable
    {
        /// <summary>
        /// Uses the given data reader to add its fields to a row in the cos table
        /// </summary>
        /// <param name="pCosReader">the odbc data reader which we will take our firld data from</param>
        private void AddCosToMdbFile(OdbcDataReader pCosReader)
        {
            Utility.Logger.Log("[debug] Entering AddCosToMdbFile in ConnectionDataBackupFunctions.cs");

            // Values left on the shared helper by the previous row are cleared first, so only the
            // columns added below go into this COS row. The caller must already have moved the
            // reader onto a row, because every column is read from its current position.
            _accessDatabaseHelper.ClearValues();

            // The first argument is the MDB column name and the indexer key is the reader column
            // name; both sides must change together or the value lands in the wrong column or the
            // read throws.
            _accessDatabaseHelper.AddValue("ObjectID", pCosReader["ObjectID"]);
            _accessDatabaseHelper.AddValue("DisplayName", pCosReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("XferRestrictionObjectID", pCosReader["XferRestrictionObjectID"]);
            _accessDatabaseHelper.AddValue("FaxRestrictionObjectID", pCosReader["FaxRestrictionObjectID"]);
            _accessDatabaseHelper.AddValue("OutcallRestrictionObjectID", pCosReader["OutcallRestrictionObjectID"]);
            _accessDatabaseHelper.AddValue("AccessAdvancedUserFeatures", pCosReader["AccessAdvancedUserFeatures"]);
            _accessDatabaseHelper.AddValue("AccessCallRoutingRules", pCosReader["AccessCallRoutingRules"]);
            _accessDatabaseHelper.AddValue("AccessFaxMail", pCosReader["AccessFaxMail"]);
            _accessDatabaseHelper.AddValue("AccessIMAP", pCosReader["AccessIMAP"]);
            _accessDatabaseHelper.AddValue("AccessLiveReply", pCosReader["AccessLiveReply"]);
            _accessDatabaseHelper.AddValue("AccessOutsideLiveReply", pCosReader["AccessOutsideLiveReply"]);
            _accessDatabaseHelper.AddValue("AccessTts", pCosReader["AccessTts"]);
            _accessDatabaseHelper.AddValue("AccessUnifiedClient", pCosReader["AccessUnifiedClient"]);
            _accessDatabaseHelper.AddValue("AccessVmi", pCosReader["AccessVmi"]);
            _accessDatabaseHelper.AddValue("AccessVui", pCosReader["AccessVui"]);
            _accessDatabaseHelper.AddValue("CallHoldAvailable", pCosReader["CallHoldAvailable"]);
            _accessDatabaseHelper.AddValue("CallScreenAvailable", pCosReader["CallScreenAvailable"]);
            _accessDatabaseHelper.AddValue("CanRecordName", pCosReader["CanRecordName"]);
            _accessDatabaseHelper.AddValue("CanSendToPublicDl", pCosReader["CanSendToPublicDl"]);
            _accessDatabaseHelper.AddValue("EnableEnhancedSecurity", pCosReader["EnableEnhancedSecurity"]);
            _accessDatabaseHelper.AddValue("ImapCanFetchMessageBody", pCosReader["ImapCanFetchMessageBody"]);
            _accessDatabaseHelper.AddValue("ImapCanFetchPrivateMessageBody", pCosReader["ImapCanFetchPrivateMessageBody"]);
            _accessDatabaseHelper.AddValue("ListInDirectoryStatus", pCosReader["ListInDirectoryStatus"]);
            _accessDatabaseHelper.AddValue("LocationObjectId", pCosReader["LocationObjectId"]);
            _accessDatabaseHelper.AddValue("MaxGreetingLength", pCosReader["MaxGreetingLength"]);
            _accessDatabaseHelper.AddValue("MaxMembersPVL", pCosReader["MaxMembersPVL"]);
            _accessDatabaseHelper.AddValue("MaxMsgLength", pCosReader["MaxMsgLength"]);
            _accessDatabaseHelper.AddValue("MaxNameLength", pCosReader["MaxNameLength"]);
            _accessDatabaseHelper.AddValue("MaxPrivateDlists", pCosReader["MaxPrivateDlists"]);
            _accessDatabaseHelper.AddValue("MovetoDeleteFolder", pCosReader["MovetoDeleteFolder"]);
            _accessDatabaseHelper.AddValue("PersonalAdministrator", pCosReader["PersonalAdministrator"]);
            _accessDatabaseHelper.AddValue("ReadOnly", pCosReader["ReadOnly"]);
            _accessDatabaseHelper.AddValue("RequireSecureMessages", pCosReader["RequireSecureMessages"]);
            _accessDatabaseHelper.AddValue("SendBroadcastMessage", pCosReader["SendBroadcastMessage"]);
            _accessDatabaseHelper.AddValue("UaAlternateExtensionAccess", pCosReader["UaAlternateExtensionAccess"]);
            _accessDatabaseHelper.AddValue("Undeletable", pCosReader["Undeletable"]);
            _accessDatabaseHelper.AddValue("UpdateBroadcastMessage", pCosReader["UpdateBroadcastMessage"]);
            _accessDatabaseHelper.AddValue("WarnIntervalMsgEnd", pCosReader["WarnIntervalMsgEnd"]);
            _accessDatabaseHelper.AddValue("WarnMinMsgLength", pCosReader["WarnMinMsgLength"]);

            // Columns that only newer servers have are read only when the server passes the
            // version check, so older servers are never asked for them. A server that passes the
            // 8.5 check but not the 8.6.2 one gets the 8.0 group and MessagePlaybackRestriction,
            // but no SttType and none of the 10.0 columns.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 0, 0, 0, 0))
            {
                _accessDatabaseHelper.AddValue("AccessSTT", pCosReader["AccessSTT"]);
                _accessDatabaseHelper.AddValue("AutoAlternateExtension", pCosReader["AutoAlternateExtension"]);
                _accessDatabaseHelper.AddValue("EnableSTTSecureMessage", pCosReader["EnableSTTSecureMessage"]);
            }

            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 5, 0, 0, 0))
            {
                _accessDatabaseHelper.AddValue("MessagePlaybackRestriction", pCosReader["MessagePlaybackRestriction"]);
            }

			// Only servers passing the 8.6.2 check add SttType, on top of every group from the
			// lower checks above.
			if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 6, 2, 0, 0))
            {
                _accessDatabaseHelper.AddValue("SttType", pCosReader["SttType"]);
            }

            // Five further columns are added only when the server passes the 10.0 check; a row
            // from such a server carries every optional group in this method.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 0, 0, 0, 0))
            {
                _accessDatabaseHelper.AddValue("EnableVideoMessaging", pCosReader["EnableVideoMessaging"]);
                _accessDatabaseHelper.AddValue("OutsideCallers", pCosReader["OutsideCallers"]);
                _accessDatabaseHelper.AddValue("PlaybackMessageAndGreetings", pCosReader["PlaybackMessageAndGreetings"]);
                _accessDatabaseHelper.AddValue("PromptForVideoVsAudio", pCosReader["PromptForVideoVsAudio"]);
                _accessDatabaseHelper.AddValue("RecordMessage", pCosReader["RecordMessage"]);
            }

            // CommitValues reports failure by returning false. This method only logs it, so the
            // COS row is dropped and its caller gets no signal.
            if (!_accessDatabaseHelper.CommitValues("COS"))
            {
                Utility.Logger.Log("(error) applying data to AccessMDB file in AddCosToMdbFile on ConnectionDataBackupFunctions.cs", true);
            }
        }

        /// <summary>
        /// Pulls the timezone data from the database, dissects it, then adds the accessmdb lookup table 'cuc_timezone' with its contents.
        /// </summary>
        internal void ExportTimzones()
        {
            Utility.Logger.Log("[debug] Entering ExportTimzones in ConnectionDataBackupFunctions.cs");
            // error is filled by DatabaseConnectionsOk and is only used in the log line when the
            // check fails; nothing is written to the MDB in that case.
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportTimzones on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting Timezone data", true);
            //get the data we need
            var objectId = "";
            OdbcDataReader timezoneReader;
            // The query orders by timezoneid so that rows sharing an id arrive one after another,
            // which is what the compare below depends on to write each id once.
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("select TimezoneId, tzname, localizationkey from vw_Timezone order by timezoneid", out timezoneReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportTimzones on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (timezoneReader.Read())
                {
                    // This is string.Equals(object), which is true only when the reader returns
                    // the id as a string with the same text. In that case a row repeating the
                    // previous id is skipped; otherwise the row is written.
                    if (!objectId.Equals(timezoneReader["timezoneid"]))
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("TimezoneId", timezoneReader["timezoneid"]);
                        _accessDatabaseHelper.AddValue("localizationkey", timezoneReader["localizationkey"]);
                        _accessDatabaseHelper.AddValue("tzname", timezoneReader["tzname"]);

                        if (!_accessDatabaseHelper.CommitValues("CUC_Timezone"))
                        {
                            Utility.Logger.Log("(error) applying data to AccessMDB file in ExportTimzones on ConnectionDataBackupFunctions.cs", true);
                        }

                        // The id is recorded after the commit attempt whether or not it succeeded,
                        // so later rows with the same id are not retried after a failed commit.
                        objectId = timezoneReader["timezoneid"].ToString();
                    }
                }
            }

            try
            {
                // The close sits after the if/else so it also runs when the fetch failed. A close
                // exception is only logged as a warning and does not stop the caller.
                timezoneReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportTimzones:" + e.Message, true);
            }
        }

        /// <summary>
        /// Gets the base connection locations ready for dial validation
        /// </summary>
        internal void ExportLocations()
        {
            Utility.Logger.Log("[debug] Entering ExportLocations in ConnectionDataBackupFunctions.cs");
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportLocations on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting Location data", true);
            OdbcDataReader locationsReader;
            // Every location in the view is exported; no backup-mode filter is applied here,
            // unlike the schedule, list and handler exports.
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("select DisplayName, ObjectID, DTMFAccessID from vw_LocationVMS", out locationsReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportLocations on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (locationsReader.Read())
                {
                    // The helper is cleared per row so each Locations row holds exactly the three
                    // columns added next.
                    _accessDatabaseHelper.ClearValues();

                    _accessDatabaseHelper.AddValue("ObjectID", locationsReader["ObjectID"]);
                    _accessDatabaseHelper.AddValue("DisplayName", locationsReader["DisplayName"]);
                    _accessDatabaseHelper.AddValue("DTMFAccessID", locationsReader["DTMFAccessID"]);

                    // A failed commit is logged and the loop moves on to the next location, so one
                    // bad row does not stop the export.
                    if (!_accessDatabaseHelper.CommitValues("Locations"))
                    {
                        Utility.Logger.Log("(error) applying data to AccessMDB file in ExportLocations on ConnectionDataBackupFunctions.cs", true);
                    }
                }
            }
            try
            {
                // The reader is closed in a try so a failure to close is logged as a warning
                // rather than thrown to the caller.
                locationsReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportLocations:" + e.Message, true);
            }
        }

        /// <summary>
        /// A limited set of restriction tables that help identify if dialing to an external number is correct are exported here
        /// </summary>
        internal void ExportRestrictionTables()
        {
            Utility.Logger.Log("[debug] Entering ExportRestrictionTables in ConnectionDataBackupFunctions.cs");
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportRestrictionTables on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting restriction table data", true);

            //get restriction tables
            var sqlQuery = "select DefaultBlocked, MaxDigits, MinDigits, ObjectID, DisplayName FROM vw_RestrictionTable";
            OdbcDataReader restrictionReader;
            // This is the first of two queries that share restrictionReader: tables first, then
            // their patterns. No backup-mode filter is applied to either.
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out restrictionReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (restrictionReader.Read())
                {
                    // Clearing per row keeps values of one restriction table from carrying into
                    // the next committed row.
                    _accessDatabaseHelper.ClearValues();

                    //add data
                    _accessDatabaseHelper.AddValue("ObjectID", restrictionReader["ObjectID"]);
                    _accessDatabaseHelper.AddValue("DefaultBlocked", restrictionReader["DefaultBlocked"]);
                    _accessDatabaseHelper.AddValue("MaxDigits", restrictionReader["MaxDigits"]);
                    _accessDatabaseHelper.AddValue("DisplayName", restrictionReader["DisplayName"]);
                    _accessDatabaseHelper.AddValue("MinDigits", restrictionReader["MinDigits"]);

                    if (!_accessDatabaseHelper.CommitValues("RestrictionTables"))
                    {
                        Utility.Logger.Log("(error) applying data to RestrictionTables AccessMDB file in ExportRestrictionTables on ConnectionDataBackupFunctions.cs", true);
                    }
                }
            }
            
            // The reader is closed here because the next FillDataReader call reassigns the same
            // variable. An exception from this close is not caught here and would leave the method
            // before any patterns are exported.
            restrictionReader.Close();

            //get patterns
            sqlQuery = "select Blocked, NumberPattern, SequenceNumber, RestrictionTableObjectID FROM vw_RestrictionPattern";
            // Patterns link back to their table through RestrictionTableObjectID, which is copied
            // as is. Every pattern is exported, including any whose table failed to commit above.
            fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out restrictionReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (restrictionReader.Read())
                {
                    _accessDatabaseHelper.ClearValues();

                    //add data
                    _accessDatabaseHelper.AddValue("Blocked", restrictionReader["Blocked"]);
                    _accessDatabaseHelper.AddValue("NumberPattern", restrictionReader["NumberPattern"]);
                    _accessDatabaseHelper.AddValue("RestrictionTableObjectID", restrictionReader["RestrictionTableObjectID"]);
                    _accessDatabaseHelper.AddValue("SequenceNumber", restrictionReader["SequenceNumber"]);

                    // Each failed pattern commit is logged on its own, and the loop continues with
                    // the next pattern.
                    if (!_accessDatabaseHelper.CommitValues("RestrictionPatterns"))
                    {
                        Utility.Logger.Log("(error) applying data to RestrictionPatterns AccessMDB file in ExportRestrictionTables on ConnectionDataBackupFunctions.cs", true);
                    }
                }
            }

            try
            {
                restrictionReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportRestrictionTables:" + e.Message, true);
            }
        }

        /// <summary>
        /// Exports schedule data in five passes over one reused reader: location-owned schedule
        /// sets, schedules, schedule details, all schedule sets, and the set-to-schedule member
        /// map. In TenantBackup mode each pass keeps a row only when its key is in a
        /// TenantBackupFunctions dictionary; every other mode keeps all rows. Each reader is closed
        /// before the next query reassigns the variable.
        /// </summary>
        internal void ExportSchedules()
        {
            Utility.Logger.Log("[debug] Entering ExportSchedules in ConnectionDataBackupFunctions.cs");
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportSchedules on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting Schedule data", true);
            //get scheduleset
            var sqlQuery = "select ObjectID, DisplayName from vw_ScheduleSet WHERE Owner_LocationObjectID IS NOT NULL";
            OdbcDataReader scheduleSetReader;
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out scheduleSetReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportSchedules on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                // In TenantBackup mode a set is written only when its ObjectID is a key of
                // TenantBackupFunctions.SchedulesetId; in any other mode every row from the query
                // is written.
                while (scheduleSetReader.Read())
                {
                    // ignore records self generated by the replication process which are not in the download.
                    if (GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.SchedulesetId.ContainsKey(scheduleSetReader["ObjectID"].ToString()))
                    { 
                        //add data
                        // schedules can belong to nothing but the holiday schedules so these dont need to be dealt with.
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", scheduleSetReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", scheduleSetReader["DisplayName"]);

                        if (!_accessDatabaseHelper.CommitValues("Schedules"))
                        {
                            Utility.Logger.Log("(error) applying data to Schedules AccessMDB file in ExportSchedules on ConnectionDataBackupFunctions.cs", true);
                        }
                    }
                }
            }
            // The reader must be closed here because the next FillDataReader call reuses the same
            // variable.
            scheduleSetReader.Close();

            //get schedule
            sqlQuery = "select * from vw_Schedule WHERE Owner_LocationObjectID IS NOT NULL or Owner_SubscriberObjectID IS NOT NULL AND DisplayName <> 'Sync Schedule'";
            // In this WHERE clause AND binds tighter than OR. A row owned by a location is
            // selected whatever its DisplayName, and the 'Sync Schedule' exclusion only applies to
            // rows selected by the subscriber owner test.
            fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out scheduleSetReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportSchedules on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {

                // Schedules are filtered by their own ObjectID against
                // TenantBackupFunctions.ScheduleToBackup in TenantBackup mode; other modes keep
                // every selected schedule.
                while (scheduleSetReader.Read())
                {
                    // ignore records self generated by the replication process which are not in the download.
                    if (GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.ScheduleToBackup.ContainsKey(scheduleSetReader["ObjectID"].ToString()))
                    {
                        //add data
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", scheduleSetReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", scheduleSetReader["DisplayName"]);
                        _accessDatabaseHelper.AddValue("EndDate", scheduleSetReader["EndDate"]);
                        _accessDatabaseHelper.AddValue("IsHoliday", scheduleSetReader["IsHoliday"]);
                        _accessDatabaseHelper.AddValue("Owner_LocationObjectID", scheduleSetReader["Owner_LocationObjectID"]);
                        _accessDatabaseHelper.AddValue("Owner_PersonalRuleSetObjectID", scheduleSetReader["Owner_PersonalRuleSetObjectID"]);
                        _accessDatabaseHelper.AddValue("Owner_SubscriberObjectID", scheduleSetReader["Owner_SubscriberObjectID"]);
                        _accessDatabaseHelper.AddValue("StartDate", scheduleSetReader["StartDate"]);

                        if (!_accessDatabaseHelper.CommitValues("CUC_Schedules"))
                        {
                            Utility.Logger.Log("(error) applying data to CUC_Schedules AccessMDB file in ExportSchedules on ConnectionDataBackupFunctions.cs", true);
                        }
                    }
                }
            }

            scheduleSetReader.Close();

            //get scheduledetail
            sqlQuery = "select * from vw_ScheduleDetail";
            // Every schedule detail is selected; filtering happens per row in the loop below.
            fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out scheduleSetReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportSchedules on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                // Details are matched on their parent ScheduleObjectID rather than their own id.
                // In TenantBackup mode a detail is therefore kept exactly when its schedule passed
                // the ScheduleToBackup check in the previous pass.
                while (scheduleSetReader.Read())
                {
                    // ignore records self generated by the replication process which are not in the download.
                    if (GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.ScheduleToBackup.ContainsKey(scheduleSetReader["ScheduleObjectID"].ToString()))
                    {
                        //add data
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", scheduleSetReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("ScheduleObjectID", scheduleSetReader["ScheduleObjectID"]);
                        _accessDatabaseHelper.AddValue("StartTime", scheduleSetReader["StartTime"]);
                        _accessDatabaseHelper.AddValue("EndTime", scheduleSetReader["EndTime"]);
                        _accessDatabaseHelper.AddValue("StartDate", scheduleSetReader["StartDate"]);
                        _accessDatabaseHelper.AddValue("EndDate", scheduleSetReader["EndDate"]);
                        _accessDatabaseHelper.AddValue("Subject", scheduleSetReader["Subject"]);
                        _accessDatabaseHelper.AddValue("IsActiveMonday", scheduleSetReader["IsActiveMonday"]);
                        _accessDatabaseHelper.AddValue("IsActiveTuesday", scheduleSetReader["IsActiveTuesday"]);
                        _accessDatabaseHelper.AddValue("IsActiveWednesday", scheduleSetReader["IsActiveWednesday"]);
                        _accessDatabaseHelper.AddValue("IsActiveThursday", scheduleSetReader["IsActiveThursday"]);
                        _accessDatabaseHelper.AddValue("IsActiveFriday", scheduleSetReader["IsActiveFriday"]);
                        _accessDatabaseHelper.AddValue("IsActiveSaturday", scheduleSetReader["IsActiveSaturday"]);
                        _accessDatabaseHelper.AddValue("IsActiveSunday", scheduleSetReader["IsActiveSunday"]);

                        if (!_accessDatabaseHelper.CommitValues("CUC_ScheduleDetail"))
                        {
                            Utility.Logger.Log("(error) applying data to CUC_ScheduleDetail AccessMDB file in ExportSchedules on ConnectionDataBackupFunctions.cs", true);
                        }
                    }
                }
            }

            // Closed before the reader variable is reused for the schedule set query.
            scheduleSetReader.Close();

            //get scheduleset
            sqlQuery = "select * from vw_ScheduleSet";
            // Unlike the first pass, this query has no owner condition, so sets without a location
            // owner are included and written with their three owner columns.
            fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out scheduleSetReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportSchedules on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {

                // The same SchedulesetId check as the first pass applies in TenantBackup mode,
                // keyed on the set's ObjectID.
                while (scheduleSetReader.Read())
                {
                    // ignore records self generated by the replication process which are not in the download.
                    if (GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.SchedulesetId.ContainsKey(scheduleSetReader["ObjectID"].ToString()))
                    {
                        //add data
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", scheduleSetReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", scheduleSetReader["DisplayName"]);
                        _accessDatabaseHelper.AddValue("Owner_LocationObjectID", scheduleSetReader["Owner_LocationObjectID"]);
                        _accessDatabaseHelper.AddValue("Owner_PersonalRuleSetObjectID", scheduleSetReader["Owner_PersonalRuleSetObjectID"]);
                        _accessDatabaseHelper.AddValue("Owner_SubscriberObjectID", scheduleSetReader["Owner_SubscriberObjectID"]);

                        if (!_accessDatabaseHelper.CommitValues("CUC_ScheduleSets"))
                        {
                            Utility.Logger.Log("(error) applying data to CUC_ScheduleSets AccessMDB file in ExportSchedules on ConnectionDataBackupFunctions.cs", true);
                        }
                    }
                }
            }
            // Closed before the final member map query reuses the reader variable.
            scheduleSetReader.Close();

            //get ScheduleSetMemberMap
            sqlQuery = "select * from vw_ScheduleSetMemberMap";
            // The member map links a schedule set to its schedules. The Exclude flag is copied as
            // is and is not acted on here.
            fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(sqlQuery, out scheduleSetReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportSchedules on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                // Rows are kept in TenantBackup mode when the owning set's ScheduleSetObjectID is
                // in SchedulesetId; the schedule side of the link is not checked.
                while (scheduleSetReader.Read())
                {
                    // ignore records self generated by the replication process which are not in the download.
                    if (GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.SchedulesetId.ContainsKey(scheduleSetReader["ScheduleSetObjectID"].ToString()))
                    {
                        //add data
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("Exclude", scheduleSetReader["Exclude"]);
                        _accessDatabaseHelper.AddValue("ScheduleObjectID", scheduleSetReader["ScheduleObjectID"]);
                        _accessDatabaseHelper.AddValue("ScheduleSetObjectID", scheduleSetReader["ScheduleSetObjectID"]);

                        if (!_accessDatabaseHelper.CommitValues("CUC_ScheduleSetMemberMap"))
                        {
                            Utility.Logger.Log("(error) applying data to CUC_ScheduleSetMemberMap AccessMDB file in ExportSchedules on ConnectionDataBackupFunctions.cs", true);
                        }
                    }
                }
            }

            try
            {
                // Only this last close is wrapped in a try; its failure is logged as a warning.
                scheduleSetReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportSchedules:" + e.Message, true);
            }
        }

        /// <summary>
        /// Pulls the top level data from the database for the public distribution lists and adds rows with the data to the access database,
        /// it also queues the sublists for a later download.
        /// </summary>
        /// <param name="pIncludeVoiceNames"></param>
        internal void ExportPublicDistributionLists(bool pIncludeVoiceNames)
        {
            Utility.Logger.Log("[debug] Entering ExportPublicDistributionLists in ConnectionDataBackupFunctions.cs");
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportPublicDistributionLists on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting Distribution List data", true);
            OdbcDataReader distributionListReader;
            // All distribution lists are read, and the backup mode decides per row which are
            // written.
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("select * from vw_DistributionList", out distributionListReader, true);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportPublicDistributionLists on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (distributionListReader.Read())
                {
                    // The display name is logged before the mode check, so lists that are skipped
                    // still show up in the log.
                    Utility.Logger.Log(string.Format("** Processing distribution list display name[{0}] **", distributionListReader["DisplayName"]));
                    // FullBackup writes every list. HotMode and LimitedBackupMode write a list
                    // only if its ObjectId is a key of
                    // LimitedBackupFunctions.DistributionListsToBackup. TenantBackup writes it
                    // only if its PartitionObjectId is a key of
                    // TenantBackupFunctions.PartitionObjectId. Any mode not named here writes
                    // nothing.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                        || ((GlobalItems.BackupMode == COBRASBackupType.HotMode || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                            && LimitedBackupFunctions.DistributionListsToBackup.ContainsKey(distributionListReader["ObjectId"].ToString()))
                        || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup && TenantBackupFunctions.PartitionObjectId.ContainsKey(distributionListReader["PartitionObjectId"].ToString())))
                    {
                        // The reader is passed while it is still on the current row, and
                        // pIncludeVoiceNames is handed on unchanged.
                        AddDistributionListDataToMdbFile(distributionListReader, pIncludeVoiceNames);
                    }
                }
            }

            try
            {
                // The reader is closed after the if/else, so it is also closed when the fetch
                // failed.
                distributionListReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportLocations:" + e.Message, true);
            }
        }

        /// <summary>
        /// Using the row we took off the database, add it to the access database in the public distribution list section
        /// </summary>
        /// <param name="pPublicListReader">a row from the vw_DistributionList table from cuc. gotten via a select all statement</param>
        /// <param name="pIncludeVoiceNames">do we want to include voice names?</param>
        private void AddDistributionListDataToMdbFile(OdbcDataReader pPublicListReader, bool pIncludeVoiceNames)
        {
            Utility.Logger.Log("[debug] Entering AddDistributionListDataToMdbFile in ConnectionDataBackupFunctions.cs");
            
            try
            {
                // The try covers the column reads and the commit. An exception is logged and
                // execution falls through to the voice-name step, while a false commit result
                // returns early instead.
                _accessDatabaseHelper.ClearValues();

                _accessDatabaseHelper.AddValue("Alias", pPublicListReader["Alias"]);
                _accessDatabaseHelper.AddValue("AllowContacts", pPublicListReader["AllowContacts"]);
                _accessDatabaseHelper.AddValue("AllowForeignMessages", pPublicListReader["AllowForeignMessage"]);
                _accessDatabaseHelper.AddValue("DisplayName", pPublicListReader["DisplayName"]);
                _accessDatabaseHelper.AddValue("DTMFAccessID", pPublicListReader["DTMFAccessID"]);
                _accessDatabaseHelper.AddValue("ObjectID", pPublicListReader["ObjectID"]);
                _accessDatabaseHelper.AddValue("PartitionObjectID", pPublicListReader["PartitionObjectID"]);

                // When the commit returns false the method returns, so no voice name is queued for
                // a list whose row was not written.
                if (!_accessDatabaseHelper.CommitValues("PublicDistributionLists"))
                {
                    Utility.Logger.Log("(error) Adding handler to AccessMDB file in AddDistributionListDataToMDBFile on ConnectionDataBackupFunctions.cs", true);
                    return;
                }
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(error) in AddDistributionListDataToMdbFile:" + e, true);
            }

            // This line is reached after a successful commit and also after a caught exception.
            Utility.Logger.Log("    Top level distribution list details added to MDB");

            if (pIncludeVoiceNames)
            {
                // An empty VoiceName means there is nothing to fetch, so no stream is queued. A
                // database null also ends here, because DBNull.ToString returns an empty string.
                if (pPublicListReader["VoiceName"].ToString().Length == 0)
                {
                    Utility.Logger.Log("    No voice name recorded for this list");
                    return;
                }

                // The where clause picks this list's row by id. A list whose ObjectID is abc gives
                // ObjectId='abc'.
                var whereClause = string.Format("ObjectId='{0}'", pPublicListReader["ObjectID"]);

                // The voice name stream is only queued here, not downloaded. The call passes the
                // target table PublicDistributionLists, the column VoiceName and the stored stream
                // name, so the later download knows where its result belongs.
                _streamFilesFunctions.AddStreamToDownload(StreamObjectType.VoiceName, "Voice Name", Utility.UnityObjectType.DistributionList,
                                                          pPublicListReader["DisplayName"].ToString(), whereClause, "PublicDistributionLists",
                                                          "VoiceName", pPublicListReader["VoiceName"].ToString(), 0);
                Utility.Logger.Log("    Voice name added to the queue for download:." + pPublicListReader["VoiceName"]);
            }
        }
        
        /// <summary>
        /// Pulls the top level data from the database for the public interview handlers and adds rows with the data to the access database,
        /// it also queues the sublists for a later download.
        /// </summary>
        internal void ExportInterviewHandlers()
        {
            Utility.Logger.Log("[debug] Entering ExportInterviewHandlers in ConnectionDataBackupFunctions.cs");
            string error;
            if (!DatabaseConnectionsOk(out error))
            {
                Utility.Logger.Log("(error) in ExportInterviewHandlers on ConnectionDataBackuFunctions:" + error, true);
                return;
            }

            Utility.Logger.Log("    Exporting Interview Handler data", true);
            OdbcDataReader interviewHandlerReader;
            // All interview handlers are read, and the backup mode decides per row which are
            // exported.
            var fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("select * from vw_InterviewHandler", out interviewHandlerReader, false);

            if (!fetchResult.Successful)
            {
                Utility.Logger.Log("(error) fetching data in ExportInterviewHandlers on connectionDataBackupFunctions.cs:\n" + fetchResult, true);
            }
            else
            {
                while (interviewHandlerReader.Read())
                {

                    // FullBackup exports every handler, and HotMode and LimitedBackupMode need the
                    // ObjectId in LimitedBackupFunctions.InterviewHandlersToBackup. TenantBackup
                    // checks TenantBackupFunctions.InterviewHandlersToBackup by handler id, not by
                    // partition as distribution lists do.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup
                        || ((GlobalItems.BackupMode == COBRASBackupType.HotMode || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode)
                            && LimitedBackupFunctions.InterviewHandlersToBackup.ContainsKey(interviewHandlerReader["ObjectId"].ToString()))
                        || (GlobalItems.BackupMode == COBRASBackupType.TenantBackup && TenantBackupFunctions.InterviewHandlersToBackup.ContainsKey(interviewHandlerReader["ObjectID"].ToString())))
                    {
                        // Unlike distribution lists, only handlers that pass the mode check are
                        // logged.
                        Utility.Logger.Log(string.Format("** Processing interview handler display name[{0}] **", interviewHandlerReader["DisplayName"]));

                        // The handler row is written from the reader's current row. The questions
                        // export then runs before the next Read, taking the handler's ObjectID and
                        // DisplayName as strings while this reader is still open.
                        AddInterviewHandlerToMdbFile(interviewHandlerReader);
                        ExportInterviewHandlerQuestions(interviewHandlerReader["ObjectID"].ToString(), interviewHandlerReader["DisplayName"].ToString());
                    }
                }
            }

            try
            {
                // The close is wrapped in a try so that a close failure is logged as a warning and
                // not thrown.
                interviewHandlerReader.Close();
            }
            catch (Exception e)
            {
                Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportInterviewHandlers:" + e.Message, true);
            }
        }
    }
}
