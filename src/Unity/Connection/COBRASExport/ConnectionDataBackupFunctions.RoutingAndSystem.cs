/*
 * Copies routing rules with their conditions, phone system switches, licence figures, partitions,
 * search spaces with their members, and classes of service from the Connection database into
 * tables of the backup file, one method per area. Each export method first checks the database
 * connections. It then reads a view row by row through an ODBC reader. For each row it keeps, it
 * fills the shared _accessDatabaseHelper through ClearValues and AddValue, and CommitValues writes
 * that row to a named table. The global backup mode decides which rows are kept: tenant backups
 * filter by ID sets held in TenantBackupFunctions, while full, hot and limited backups keep every
 * row. Licence export also gathers a host ID and MAC address by logging into the server command
 * line.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;
using Calranex.Utility;

#endregion

namespace Calranex.Unity.Connection.COBRASExport
{
    internal partial class ConnectionDataBackupFunctions : IDisposable
    {
        #region Methods

        /// <summary>
        /// Exports routing rules first, then only those conditions whose RoutingRuleObjectID
        /// belongs to a rule exported in the first pass, so tenant filtering of rules carries over
        /// to their conditions. If the rule fetch fails, routingIds stays empty and the condition
        /// pass writes nothing.
        /// </summary>
        internal void ExportRoutingRules()
        {
            Logger.Log("[debug] Entering ExportRoutingRules in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            // Holds the ObjectIDs of the rules handed to CUC_RoutingRules; only the keys are
            // looked up later, and the value is a fixed label. Dictionary.Add throws on a repeated
            // key, so this relies on the view returning each rule once.
            Dictionary<string, string> routingIds = new Dictionary<string, string>();

            // ReSharper disable once InvertIf
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportRoutingRules on ConnectionDataBackuFunctions:" + errorDetail);
                // Returning here skips both passes; no reader has been opened yet, so there is
                // nothing to close.
                return;
            }
            Logger.Log("    Exporting routing rules");
            string query = "SELECT * FROM vw_RoutingRule";
            OdbcDataReader recordsetToRead;
            // Success is reported through the returned DbFetchResult and the reader comes back
            // through the out parameter; on failure the result object itself is appended to the
            // log text.
            DbFetchResult recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out recordsetToRead);
            if (!recordsetQueryResult.Successful)
            {
                // A failed fetch skips the loop but still falls through to the close, the
                // cancellation check and the conditions pass.
                Logger.Log("(error) fetching routing rules in ExportRoutingRules on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetToRead.Read())
                {
                    // && binds tighter than ||, so full, hot and limited modes keep every rule,
                    // tenant mode keeps a rule only when its SearchSpaceObjectId is a key of
                    // SearchSpaceToBackup, and a mode outside these four keeps none. Example: in
                    // tenant mode a rule whose search space is not in that set is neither written
                    // nor added to routingIds, so its conditions are dropped too.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                        GlobalItems.BackupMode == COBRASBackupType.TenantBackup && TenantBackupFunctions.SearchSpaceToBackup.ContainsKey(recordsetToRead["SearchSpaceObjectId"].ToString()))
                    {
                        // The helper is shared by every export, so the previous row's values are
                        // cleared before this row's columns are added; CommitValues then writes
                        // the collected columns as one row of the named table.
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("CallType", recordsetToRead["CallType"]);
                        _accessDatabaseHelper.AddValue("DisplayName", recordsetToRead["DisplayName"]);
                        _accessDatabaseHelper.AddValue("LanguageCode", recordsetToRead["LanguageCode"]);
                        _accessDatabaseHelper.AddValue("ObjectID", recordsetToRead["ObjectID"]);
                        _accessDatabaseHelper.AddValue("Route_Action", recordsetToRead["Route_Action"]);
                        _accessDatabaseHelper.AddValue("Route_TargetConversation", recordsetToRead["Route_TargetConversation"]);
                        _accessDatabaseHelper.AddValue("Route_TargetHandlerObjectId", recordsetToRead["Route_TargetHandlerObjectId"]);
                        _accessDatabaseHelper.AddValue("Route_TargetHandlerObjectType", recordsetToRead["Route_TargetHandlerObjectType"]);
                        _accessDatabaseHelper.AddValue("RuleIndex", recordsetToRead["RuleIndex"]);
                        _accessDatabaseHelper.AddValue("State", recordsetToRead["State"]);
                        _accessDatabaseHelper.AddValue("Type", recordsetToRead["Type"]);
                        _accessDatabaseHelper.AddValue("UseCallLanguage", recordsetToRead["UseCallLanguage"]);
                        _accessDatabaseHelper.AddValue("UseDefaultLanguage", recordsetToRead["UseDefaultLanguage"]);
                        _accessDatabaseHelper.AddValue("SearchSpaceObjectId", recordsetToRead["SearchSpaceObjectId"]);
                        // Undeletable is read and written only when the server is at version 7.1.1
                        // or later; on older servers the row is committed without it.
                        if (_connectionServer.IsConnectionVersionAtLeast(7, 1, 1, 0, 0))
                        {
                            _accessDatabaseHelper.AddValue("Undeletable", recordsetToRead["Undeletable"]);
                        }
                        // A failed write is only logged and the loop goes on; the ID is still
                        // recorded below, so this rule's conditions are exported even when the
                        // rule row itself was not written.
                        if (!_accessDatabaseHelper.CommitValues("CUC_RoutingRules"))
                        {
                            Logger.Log("(error) applying data to AccessMDB file in ExportRoutingRules on ConnectionDataBackupFunctions.cs");
                        }
                        routingIds.Add(recordsetToRead["ObjectID"].ToString(), "Routingrule");
                    }
                }
            }
            // The close runs whether or not the fetch succeeded, so the try stops any exception
            // from it from ending the export and logs it as a warning instead.
            try
            {
                recordsetToRead.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportRoutingRules:" + ex.Message);
            }
            // Checked between the two passes: a cancellation here skips the conditions entirely
            // and leaves the rules already written in place.
            if (CancelationRequested())
            {
                return;
            }
            query = "SELECT * FROM vw_RoutingRuleCondition";
            Logger.Log("    Exporting routing rule conditions");
            // Repeats the fetch-and-copy pattern for conditions, reusing the query and reader
            // variables from the rule pass.
            recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out recordsetToRead, false);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching routing rules in ExportRoutingRules on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetToRead.Read())
                {
                    // Conditions are tied to rules only through routingIds, so the whole condition
                    // view is read and filtered in memory, not in the query.
                    if (routingIds.ContainsKey(recordsetToRead["RoutingRuleObjectID"].ToString()))
                    {
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("MediaPortObjectID", recordsetToRead["MediaPortObjectID"]);
                        _accessDatabaseHelper.AddValue("MediaSwitchObjectID", recordsetToRead["MediaSwitchObjectID"]);
                        _accessDatabaseHelper.AddValue("OperandValue", recordsetToRead["OperandValue"]);
                        _accessDatabaseHelper.AddValue("Operator", recordsetToRead["Operator"]);
                        _accessDatabaseHelper.AddValue("Parameter", recordsetToRead["Parameter"]);
                        _accessDatabaseHelper.AddValue("RoutingRuleObjectID", recordsetToRead["RoutingRuleObjectID"]);
                        if (!_accessDatabaseHelper.CommitValues("CUC_RoutingRuleConditions"))
                        {
                            Logger.Log("(error) applying data to AccessMDB file in ExportRoutingRules for conditions on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
            }
            try
            {
                recordsetToRead.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportRoutingRules:" + ex.Message);
            }
        }

        /// <summary>
        /// Exports each switch's ObjectID and DisplayName to the Switches table; in tenant mode a
        /// switch is written only when its ObjectID is a key of
        /// TenantBackupFunctions.PhonesystemId.
        /// </summary>
        internal void ExportSwitches()
        {
            Logger.Log("[debug] Entering ExportSwitches in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            // ReSharper disable once InvertIf
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportSwitches on ConnectionDataBackuFunctions:" + errorDetail);
                return;
            }
            Logger.Log("    Exporting switch details");
            OdbcDataReader recordsetResults;
            DbFetchResult recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT * FROM vw_MediaSwitch", out recordsetResults);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching switch details in ExportSwitches on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetResults.Read())
                {
                    // This uses the same precedence as the routing rule filter: the tenant test is
                    // a single && term, so a mode outside the four listed writes no switches.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                        GlobalItems.BackupMode == COBRASBackupType.TenantBackup && TenantBackupFunctions.PhonesystemId.ContainsKey(recordsetResults["ObjectID"].ToString()))
                    {
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", recordsetResults["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", recordsetResults["DisplayName"]);

                        if (!_accessDatabaseHelper.CommitValues("Switches"))
                        {
                            Logger.Log("(error) applying data to AccessMDB file in ExportSwitches on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
            }
            try
            {
                recordsetResults.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportSwitches:" + ex.Message);
            }
        }
        
        /// <summary>
        /// Builds a single LicenseInfo row from server properties and licence counts. When
        /// pIncludeHostId is set, it also adds the host ID and MAC address gathered over the
        /// command line. Unlike the other exports, it writes one row and does not consult the
        /// backup mode.
        /// </summary>
        internal void ExportLicenseDetails(bool pIncludeHostId)
        {
            Logger.Log("[debug] Entering ExportLicenseDetails in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            // ReSharper disable once InvertIf
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportLicenseDetails on ConnectionDataBackuFunctions:" + errorDetail);
                return;
            }
            Logger.Log("    Exporting licensing data");
            // Both stay empty when pIncludeHostId is false or when gathering fails, because the
            // two helpers return an empty string on every failure path.
            string macAddress = string.Empty;
            string hostId = string.Empty;
            if (pIncludeHostId)
            {
                // On a 7.0 server the MAC address is used as the host ID, so only one command-line
                // lookup runs and both columns hold the same value. Other versions run both
                // lookups, and each helper logs into the command line on its own.
                if (GlobalItems.CurrentConnectionServer.UnityVersionMajor == 7 && GlobalItems.CurrentConnectionServer.UnityVersionMinor == 0)
                {
                    macAddress = GetMacAddress();
                    hostId = macAddress;
                }
                else
                {
                    hostId = GetHostId();
                    macAddress = GetMacAddress();
                }
            }
            // The ObjectID of the local location, returned as a string and stored as it comes
            // back.
            string primaryLocationObjectId = _connectionServer.DatabaseFunctions.GetSingleValueFromQuery("SELECT ObjectID FROM vw_LocalVMS");
            _accessDatabaseHelper.ClearValues();
            _accessDatabaseHelper.AddValue("ServerName", _connectionServer.DatabaseServerName);
            _accessDatabaseHelper.AddValue("ProductType", 1);
            // ProductType is written as a fixed value; Version comes from the server's version
            // string.
            _accessDatabaseHelper.AddValue("Version", _connectionServer.UnityVersionString);
            _accessDatabaseHelper.AddValue("PrimaryLocationObjectId", primaryLocationObjectId);
            _accessDatabaseHelper.AddValue("MAC", macAddress);
            _accessDatabaseHelper.AddValue("HostID", hostId);
            // The Max and Used columns share one licence tag and differ only in pGetUsedCount:
            // false reads the tag's limit column, true its count column. Example:
            // LicSubscribersMax with false gives the subscriber limit, and with true the number in
            // use.
            _accessDatabaseHelper.AddValue("LicSubscribersMax", GetCountFromLicenseTable("LicSubscribersMax", false));
            _accessDatabaseHelper.AddValue("LicSubscribersUsed", GetCountFromLicenseTable("LicSubscribersMax", true));
            _accessDatabaseHelper.AddValue("Ports", GetCountFromLicenseTable("LicVoicePortsMax", false));
            _accessDatabaseHelper.AddValue("LicUnityVoiceRecSessionsMax", GetCountFromLicenseTable("LicUnityVoiceRecSessionsMax", false));
            _accessDatabaseHelper.AddValue("SpeechViewStandardMax", GetCountFromLicenseTable("LicSTTSubscribersMax", false));
            _accessDatabaseHelper.AddValue("SpeechViewStandardUsed", GetCountFromLicenseTable("LicSTTSubscribersMax", true));
            _accessDatabaseHelper.AddValue("SpeechViewProMax", GetCountFromLicenseTable("LicSTTProSubscribersMax", false));
            _accessDatabaseHelper.AddValue("SpeechViewProUsed", GetCountFromLicenseTable("LicSTTProSubscribersMax", true));
            // Stored as a boolean that is true only when the tag's limit is exactly 1; a missing
            // or non-numeric value maps to 0 and so to false.
            _accessDatabaseHelper.AddValue("LicVMNIsLicensed", GetCountFromLicenseTable("LicVMNIsLicensed", false) == 1);

            // One commit covers the whole licence row, so a failure here leaves no LicenseInfo row
            // from this call.
            if (!_accessDatabaseHelper.CommitValues("LicenseInfo"))
            {
                Logger.Log("(error) applying data to AccessMDB file in ExportLicenseDetails on ConnectionDataBackupFunctions.cs");
            }
        }



        /// <summary>
        /// Logs into the server command line and runs show status. It returns the 12 characters
        /// after the first ': ' that follows 'License MAC ', trimmed. Every failure, from missing
        /// credentials to the label not being found, is logged and returns an empty string, which
        /// the caller stores unchanged.
        /// </summary>
        private string GetHostId()
        {
            Logger.Log("    Gathering host ID data from Connection. This may take a minute...");
            // Without a CLI login name no session is attempted at all.
            if (string.IsNullOrEmpty(_connectionServer.CliLoginName))
            {
                Logger.Log("(warning) GetHostId on ConnectionDataBackupFunctions.cs called with no CLI login/PW values set.  Skipping host Id gathering");
                return "";
            }

            if (!ConnectionCommandLineFunctions.AttachToCli(_connectionServer.DatabaseServerName, _connectionServer.CliLoginName, _connectionServer.CliLoginPassword))
            {
                Logger.Log("(warning) unable to log into Connection server with CLI login credentials provided.  Skipping Host Id gathering.");
                return "";
            }
            string response;
            if (!ConnectionCommandLineFunctions.ExecuteCommand("show status", "Uptime:", out response, 50000))
            {
                Logger.Log("(warning) Command line call failed gathering HostId on GetHostId in ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.");
                return "";
            }
            if (string.IsNullOrEmpty(response))
            {
                Logger.Log("(warning) empty string returned from CLI call to gather Host Id in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.");
                return "";
            }
            // The search starts at index 1 and ignores case, and a hit at index 0 would also fail
            // the < 1 test, so the label only counts when it is not at the very start of the
            // response.
            int startPos = response.IndexOf("License MAC ", 1, StringComparison.InvariantCultureIgnoreCase);
            if (startPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.  String returned=" + response);
                return "";
            }
            // Finds the separator after the label; IndexOf returns -1 when it is absent, which the
            // < 1 test catches.
            startPos = response.IndexOf(": ", startPos);
            if (startPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.  String returned=" + response);
                return "";
            }
            // Skips the colon and space. Example: with ': ' at index 40, startPos becomes 42 and
            // endPos 54, so Substring takes indexes 42 through 53, and Trim removes any padding
            // inside those 12 characters.
            startPos += 2;
            int endPos = startPos + 12;
            if (endPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.  String returned=" + response);
                return "";
            }
            return response.Substring(startPos, endPos - startPos).Trim();
        }

        /// <summary>
        /// Follows the same steps as GetHostId but runs show network eth0 detail. It takes the 17
        /// characters after the first ': ' that follows 'MAC Address', trims them and strips the
        /// colons. Example: a colon-separated address of six byte pairs is 17 characters long and
        /// becomes 12 once its five colons are removed.
        /// </summary>
        private string GetMacAddress()
        {
            Logger.Log("    Gathering Hardware Mac Address from Connection. This may take a minute...");
            if (string.IsNullOrEmpty(_connectionServer.CliLoginName))
            {
                Logger.Log("(warning) GetMacAddress on ConnectionDataBackupFunctions.cs called with no CLI login/PW values set.  Skipping Hardware MAC gathering");
                return "";
            }

            if (!ConnectionCommandLineFunctions.AttachToCli(_connectionServer.DatabaseServerName, _connectionServer.CliLoginName, _connectionServer.CliLoginPassword))
            {
                Logger.Log("(warning) unable to log into Connection server with CLI login credentials provided.  Skipping Hardware MAC gathering.");
                return "";
            }
            string response;
            // The command differs from GetHostId, but the response is parsed by the same label,
            // separator and fixed-length steps.
            if (!ConnectionCommandLineFunctions.ExecuteCommand("show network eth0 detail", "MAC Address  :", out response, 50000))
            {
                Logger.Log("(warning) Command line call failed gathering HostId on GetHostId in ConnectionDataBackupFunctions.cs.  Skipping Host Id gathering.");
                return "";
            }
            if (string.IsNullOrEmpty(response))
            {
                Logger.Log("(warning) empty string returned from CLI call to gather MAC Id in GetMacAddress on ConnectionDataBackupFunctions.cs.  Skipping Mac Address gathering.");
                return "";
            }
            // 'MAC Address' is matched case-insensitively from index 1, so a label at the very
            // start of the response counts as not found.
            int startPos = response.IndexOf("MAC Address", 1, StringComparison.InvariantCultureIgnoreCase);
            if (startPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostAddress on ConnectionDataBackupFunctions.cs.  Skipping MAC Address gathering.  String returned=" + response);
                return "";
            }
            startPos = response.IndexOf(": ", startPos);
            if (startPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping MAC address Id gathering.  String returned=" + response);
                return "";
            }
            startPos += 2;
            int endPos = startPos + 17;
            if (endPos < 1)
            {
                Logger.Log("(warning) unable to find host Id in output returned from server in GetHostId on ConnectionDataBackupFunctions.cs.  Skipping MAC Id gathering.  String returned=" + response);
                return "";
            }
            // Any spaces inside the 17-character window are removed by Trim only at its ends; the
            // colon removal that follows is what shortens the value.
            response = response.Substring(startPos, endPos - startPos).Trim();
            response = response.Replace(":", "");
            Logger.Log("[debug] HardWare MAC address is "+response);
            return response;
        }

        /// <summary>
        /// Reads one licence value for a tag from vw_LicenseCount: the count column when
        /// pGetUsedCount is true, otherwise the limit column. An empty result, or one that
        /// int.TryParse rejects, returns 0, so callers cannot tell a missing tag from a real zero.
        /// </summary>
        private int GetCountFromLicenseTable(string pTagName, bool pGetUsedCount)
        {
            string query;

            if (pGetUsedCount)
            {
                query = "SELECT count from vw_LicenseCount WHERE TagName=?";
            }
            else
            {
                query = "SELECT limit from vw_LicenseCount WHERE TagName=?";
            }
            // The tag name is passed as a parameter for the ? placeholder rather than being
            // concatenated into the SQL text.
            string results = _connectionServer.DatabaseFunctions.GetSingleValueFromQuery(query, true, "", pTagName);
            if (string.IsNullOrEmpty(results))
            {
                return 0;
            }
            int returnVal;
            // Example: '25' returns 25, while '25.0' or a value beyond the int range fails
            // TryParse, is logged and returns 0.
            if (!int.TryParse(results, out returnVal))
            {
                Logger.Log("(warning) non numeric value encountered in GetCountFromLicneseTable:" + results);
                return 0;
            }
            return returnVal;
        }


        /// <summary>
        /// Exports partition ObjectID, name and description to CUC_Partition; in tenant mode only
        /// partitions whose ObjectID is a key of TenantBackupFunctions.PartitionObjectId are
        /// written.
        /// </summary>
        internal void ExportPartitions()
        {
            Logger.Log("[debug] Entering ExportPartitions in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            // ReSharper disable once InvertIf
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportPartitions on ConnectionDataBackuFunctions:" + errorDetail);
                return;
            }
            Logger.Log("    Exporting partition data");
            OdbcDataReader recordsetResults;
            DbFetchResult recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT name, description, ObjectId FROM vw_Partition", out recordsetResults);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching partition data in ExportPartitions on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetResults.Read())
                {
                    // Here the tenant test uses !=, so any mode other than TenantBackup passes,
                    // including modes not named above. In tenant mode a row passes only if its
                    // ObjectID is in PartitionObjectId.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                        GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.PartitionObjectId.ContainsKey(recordsetResults["ObjectID"].ToString()))
                    {
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", recordsetResults["ObjectID"]);
                        _accessDatabaseHelper.AddValue("Name", recordsetResults["Name"]);
                        _accessDatabaseHelper.AddValue("Description", recordsetResults["Description"]);
                        if (!_accessDatabaseHelper.CommitValues("CUC_Partition"))
                        {
                            Logger.Log("(error) applying data to AccessMDB file in ExportPartitions on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
            }
            try
            {
                recordsetResults.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportPartitions:" + ex.Message);
            }
        }

        /// <summary>
        /// Exports search spaces to CUC_SearchSpace, then their partition memberships to
        /// CUC_SearchSpaceMember. In tenant mode both passes filter on SearchSpaceToBackup, and the
        /// member rows are matched by their SearchSpaceObjectID.
        /// </summary>
        internal void ExportSearchSpaces()
        {
            Logger.Log("[debug] Entering ExportSearchSpaces in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportSearchSpaces on ConnectionDataBackuFunctions:" + errorDetail);
                return; 
            }
            Logger.Log("    Exporting search space data");
            string query = "SELECT name, description, ObjectId FROM vw_SearchSpace";
            OdbcDataReader recordsetResults;
            DbFetchResult recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out recordsetResults);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching search space data in ExportSearchSpaces on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult );
            }
            else
            {
                while (recordsetResults.Read())
                {
                    // As in ExportPartitions, != lets every non-tenant mode pass, and tenant mode
                    // keeps only search spaces in SearchSpaceToBackup.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                        GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.SearchSpaceToBackup.ContainsKey(recordsetResults["ObjectID"].ToString()))
                    {
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("ObjectID", recordsetResults["ObjectID"]);
                        _accessDatabaseHelper.AddValue("Name", recordsetResults["Name"]);
                        _accessDatabaseHelper.AddValue("Description", recordsetResults["Description"]);
                        if (!_accessDatabaseHelper.CommitValues("CUC_SearchSpace"))
                        {
                            Logger.Log("(error) applying data to AccessMDB file in ExportSearchSpaces on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
            }
            recordsetResults.Close();
            // Members are read in a second pass after the search spaces, and each row's SortOrder
            // is copied as it stands.
            query = "SELECT PartitionObjectID, SearchSpaceObjectID, sortorder FROM vw_SearchSpaceMember";
            recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out recordsetResults, false);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching search space member data in ExportSearchSpaces on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetResults.Read())
                {
                    // Membership follows the search space: in tenant mode a member row is kept
                    // when its SearchSpaceObjectID is in SearchSpaceToBackup, whichever partition
                    // it points to.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode ||
                        GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.SearchSpaceToBackup.ContainsKey(recordsetResults["SearchSpaceObjectID"].ToString()))
                    {
                        _accessDatabaseHelper.ClearValues();
                        _accessDatabaseHelper.AddValue("PartitionObjectId", recordsetResults["PartitionObjectID"]);
                        _accessDatabaseHelper.AddValue("SearchSpaceObjectID", recordsetResults["SearchSpaceObjectID"]);
                        _accessDatabaseHelper.AddValue("SortOrder", recordsetResults["SortOrder"]);
                        if (!_accessDatabaseHelper.CommitValues("CUC_SearchSpaceMember"))
                        {
                            Logger.Log("(error) applying search space member data to AccessMDB file in ExportSearchSpaces on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
            }
            try
            {
                recordsetResults.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportSearchSpaces:" + ex.Message);
            }
        }

        /// <summary>
        /// Exports classes of service, building the column list to match the server version. Each
        /// kept row goes to AddCosToMdbFile, which receives the reader positioned on that row.
        /// </summary>
        internal void ExportCosInfo()
        {
            Logger.Log("[debug] Entering ExportCosInfo in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string errorDetail;
            // ReSharper disable once InvertIf
            if (!DatabaseConnectionsOk(out errorDetail))
            {
                Logger.Log("(error) in ExportCOSInfo on ConnectionDataBackuFunctions:" + errorDetail);
                return;
            }
            Logger.Log("    Exporting COS data");
            // Columns are named one by one. Each version block below appends a fragment that
            // starts with a comma and ends with a space, so the text still joins cleanly with the
            // final from clause.
            StringBuilder basicStatement = new StringBuilder("select AccessAdvancedUserFeatures, AccessCallRoutingRules, AccessFaxMail, AccessIMAP, AccessLiveReply, AccessOutsideLiveReply, AccessTts, AccessUnifiedClient, AccessVmi, AccessVui, CallHoldAvailable, CallScreenAvailable, CanRecordName, CanSendToPublicDl, DisplayName, EnableEnhancedSecurity, FaxRestrictionObjectId, ImapCanFetchMessageBody, ImapCanFetchPrivateMessageBody, ListInDirectoryStatus, LocationObjectId, MaxGreetingLength, MaxMembersPVL, MaxMsgLength, MaxNameLength, MaxPrivateDlists, MovetoDeleteFolder, ObjectId, OutcallRestrictionObjectId, PersonalAdministrator, ReadOnly, RequireSecureMessages, SendBroadcastMessage, UaAlternateExtensionAccess, Undeletable, UpdateBroadcastMessage, WarnIntervalMsgEnd, WarnMinMsgLength, XferRestrictionObjectId ");
            // The version checks add up rather than exclude each other. Example: a 10.0 server
            // passes all four and gets every extra column, while an 8.5 server gets only the 8.0
            // and 8.5 fragments.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 0, 0, 0, 0))
            {
                basicStatement.Append(", AccessSTT, AutoAlternateExtension, EnableSTTSecureMessage ");
            }
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 5, 0, 0, 0))
            {
                basicStatement.Append(", MessagePlaybackRestriction ");
            }
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(8, 6, 2, 0, 0))
            {
                basicStatement.Append(", SttType ");
            }
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 0, 0, 0, 0))
            {
                basicStatement.Append(", EnableVideoMessaging, OutsideCallers, PlaybackMessageAndGreetings, PromptForVideoVsAudio, RecordMessage ");
            }
            basicStatement.Append("from vw_COS");

            OdbcDataReader recordsetResults;
            DbFetchResult recordsetQueryResult = _connectionServer.DatabaseFunctions.FillDataReader(basicStatement.ToString(), out recordsetResults);
            if (!recordsetQueryResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportCOSInfo on connectionDataBackupFunctions.cs:\n" + recordsetQueryResult);
            }
            else
            {
                while (recordsetResults.Read())
                {
                    // As with partitions, != lets every non-tenant mode pass; in tenant mode the
                    // COS ObjectID must be a key of TenantBackupFunctions.CosId.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        GlobalItems.BackupMode == COBRASBackupType.HotMode ||  
                        GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode || 
                        GlobalItems.BackupMode != COBRASBackupType.TenantBackup || TenantBackupFunctions.CosId.ContainsKey(recordsetResults["ObjectID"].ToString()))
                    {
                        Logger.Log("    Processing COS: " + recordsetResults["DisplayName"], true, true);
                        // This reads the reader's current row, so it has to finish before the next
                        // Read call moves the reader on.
                        AddCosToMdbFile(recordsetResults);
                    }
                }
            }
            try
            {
                recordsetResults.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportCOSInfo:" + ex.Message);
            }
        }
        #endregion
    }
}
