/*
 * Copies reference data from the Connection server's database, read through ODBC readers from
 * _connectionServer.DatabaseFunctions, into tables of the Access backup file through
 * _accessDatabaseHelper. Every row goes through the same cycle on that shared helper: ClearValues,
 * one AddValue per column, then CommitValues naming the target table. The tenant variants narrow
 * the export to what the tenant backup has selected. They do this either through
 * TenantBackupFunctions collections or by reading ids back from the Subscribers,
 * PublicDistributionLists and PrivateLists tables already written to the Access file, so those
 * tables must be filled first. Dispose releases the stream-file functions, the Access connection
 * and the helper.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;

using Microsoft.Win32;
using Calranex.UnityConnection;
using Calranex.UnityConnection.RestFunctions;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// This class exports Unity data and wav files to an Access database file in Microsoft format
    /// </summary>
    internal partial class ConnectionDataBackupFunctions : IDisposable
    {
        #region Export Functions

        /// <summary>
        /// Copies every row of vw_SMPPProvider into CUC_SMPPProvider, renaming System_ID to
        /// SystemID. It stops at the first failed commit but still closes the reader.
        /// </summary>
        internal void ExportSmppProviderData()
        {
            Logger.Log("[debug] Entering ExportSmppProviderData in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string additionalInfo;
            if (!DatabaseConnectionsOk(out additionalInfo))
            {
                Logger.Log("(error) in ExportSmppProviderData on ConnectionDataBackuFunctions:" + additionalInfo);
                return;
            }
            Logger.Log("    Exporting SMPP provider data");

            OdbcDataReader dataReader = null;
            // The column names read from dataReader below must match the ones selected here.
            DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectID, TextName, System_ID FROM vw_SMPPProvider", out dataReader);

            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportSmppProviderData on connectionDataBackupFunctions.cs:\n" + fetchResult.ToString());
                return;
            }
            else
            {
                while (dataReader.Read())
                {
                    // Clears the helper's pending values so nothing from the previous row is
                    // carried into this commit.
                    _accessDatabaseHelper.ClearValues();

                    _accessDatabaseHelper.AddValue("ObjectID", dataReader["ObjectID"]);
                    _accessDatabaseHelper.AddValue("SystemID", dataReader["System_ID"]);
                    _accessDatabaseHelper.AddValue("TextName", dataReader["TextName"]);

                    if (!_accessDatabaseHelper.CommitValues(
                            "CUC_SMPPProvider",
                            ""))
                    {
                        Logger.Log("(error) Adding data to AccessMDB file in ExportSmppProviderData on ConnectionDataBackupFunctions.cs");
                        break;
                    }
                }
            }
            // Reached after a full read or a failed commit; a close error is only logged and does
            // not stop the backup.
            try
            {
                dataReader.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportSmppProviderData:" + e.Message);
            }
        }

        /// <summary>
        /// Copies every mailbox store's ID and display name into CUC_Mailstores.
        /// ExportTenantMailServerData fills the same table with only the stores that the exported
        /// users reference.
        /// </summary>
        internal void ExportMailServerData()
        {
            Logger.Log("[debug] Entering ExportMailServerData in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string additionalInfo;
            if (!DatabaseConnectionsOk(out additionalInfo))
            {
                Logger.Log("(error) in ExportMailServerData on ConnectionDataBackuFunctions:" + additionalInfo);
                return;
            }
            Logger.Log("    Exporting mail server data");

            OdbcDataReader dataReader = null;
            DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectID, DisplayName FROM vw_MailboxStoreMap", out dataReader);

            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportMailServerData on connectionDataBackupFunctions.cs:\n" + fetchResult.ToString());
                return;
            }
            else
            {
                // Each server row becomes one CUC_Mailstores row, and a failed commit ends the
                // loop.
                while (dataReader.Read())
                {
                    _accessDatabaseHelper.ClearValues();

                    _accessDatabaseHelper.AddValue("ObjectID", dataReader["ObjectID"]);
                    _accessDatabaseHelper.AddValue("DisplayName", dataReader["DisplayName"]);

                    if (!_accessDatabaseHelper.CommitValues(
                            "CUC_Mailstores",
                            ""))
                    {
                        Logger.Log("(error) Adding data to AccessMDB file in ExportMailServerData on ConnectionDataBackupFunctions.cs");
                        break;
                    }
                }
            }
            try
            {
                dataReader.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportMailServerData:" + e.Message);
            }
        }

        /// <summary>
        /// Reads the distinct pairs of password and web credential policy ids from the Subscribers
        /// table already in the Access file. It then looks up both policies of each pair on the
        /// server and writes them to CredentialPolicy, so Subscribers must be exported before this
        /// runs.
        /// </summary>
        internal void ExportCredentialPolicy()
        {
            Logger.Log("[debug] Entering ExportCredentialPlicy in ConnectionDataBackupFunctions.cs", true, false, false, true);
            OleDbDataReader dataReader = null;
            string query = "SELECT distinct PWcredentialpolicyid,Webcredentialpolicyid " +
                            " FROM Subscribers";
            AccessDbFetchResult fetchResult = _accessDatabaseHelper.FillDataReader(query, out dataReader);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching credential policy information in ExportCredentialPlicy:" + fetchResult.ToString());
                return;
            }
            else
            {
                while (dataReader.Read())
                {
                    // Ids are embedded as SQL literals, with each single quote doubled so that an
                    // id containing ' stays inside its quotes.
                    query = string.Format("SELECT * FROM vw_CredentialPolicy WHERE ObjectId='{0}' or ObjectId='{1}' ", dataReader["PWcredentialpolicyid"].ToString().Replace("'", "''"), dataReader["Webcredentialpolicyid"].ToString().Replace("'", "''"));
                    
                    OdbcDataReader policyReader = null;
                    DbFetchResult policyFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out policyReader);
                    // A failed lookup ends the outer loop, and the Subscribers reader is still
                    // disposed after it.
                    if (!policyFetchResult.Successful)
                    {
                        Logger.Log("(error) fetching membership data for list in ExportCredentialPolicy() on ConnectionDataBackupFunctions.cs:" + policyFetchResult.ToString());
                        break;
                    }
                    while (policyReader.Read())
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("DisplayName", policyReader["DisplayName"]);
                        _accessDatabaseHelper.AddValue("ExpiryWarningDays", policyReader["ExpiryWarningDays"]);
                        _accessDatabaseHelper.AddValue("LocationObjectId", policyReader["LocationObjectId"]);
                        _accessDatabaseHelper.AddValue("ObjectId", policyReader["ObjectId"]);
                        _accessDatabaseHelper.AddValue("TrivialCredChecking", policyReader["TrivialCredChecking"]);
                        _accessDatabaseHelper.AddValue("HackResetTime", policyReader["HackResetTime"]);
                        _accessDatabaseHelper.AddValue("LockoutDuration", policyReader["LockoutDuration"]);
                        _accessDatabaseHelper.AddValue("MaxDays", policyReader["MaxDays"]);
                        _accessDatabaseHelper.AddValue("MaxHacks", policyReader["MaxHacks"]);
                        _accessDatabaseHelper.AddValue("MinDuration", policyReader["MinDuration"]);
                        _accessDatabaseHelper.AddValue("MinLength", policyReader["MinLength"]);
                        _accessDatabaseHelper.AddValue("PrevCredCount", policyReader["PrevCredCount"]);
                        if (_connectionServer.IsConnectionVersionAtLeast(10, 0, 0, 137, 0))
                        {
                            _accessDatabaseHelper.AddValue("ExpiryWarningInterval", policyReader["ExpiryWarningInterval"]);
                            _accessDatabaseHelper.AddValue("WarningFlag", policyReader["WarningFlag"]);
                        }

                        // A failed commit closes both readers and returns at once, leaving the
                        // remaining pairs unexported.
                        if (!_accessDatabaseHelper.CommitValues(
                                "CredentialPolicy",
                                ""))
                        {
                            Logger.Log("(error) Adding CredentialPolicy to AccessMDB file in ExportCredentialPolicy on ConnectionDataBackupFunctions.cs");
                            policyReader.Close();
                            dataReader.Dispose();
                            return;
                        }
                    }
                    policyReader.Close();
                }
            }
            dataReader.Dispose();

        }

        /// <summary>
        /// Exports the restriction tables referenced by the tenant's classes of service, then only
        /// the patterns that belong to those tables.
        /// </summary>
        internal void ExportTenantRestrictionTables()
        {
            Logger.Log("[debug] Entering ExportTenantRestrictionTables in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string additionalInfo;
            if (!DatabaseConnectionsOk(out additionalInfo))
            {
                Logger.Log("(error) in ExportTenantRestrictionTables on ConnectionDataBackuFunctions:" + additionalInfo);
                return;
            }

            Logger.Log("    Exporting restriction table data");
            OdbcDataReader dataReader = null;
            // Collects the id of every table written, so the pattern pass can skip patterns of
            // tables outside the tenant.
            HashSet<string> restrictionTableIds = new HashSet<string>();
            //RestrictionTables
            foreach (KeyValuePair<string, string> cos in TenantBackupFunctions.CosId)
            {
                // Runs one query per COS id. The join matches a table used as the fax, outcall or
                // transfer restriction of that COS, so one COS can return up to three tables, and
                // a table shared by several COSes is returned once for each of them.
                string query = string.Format("SELECT vw_RestrictionTable.* FROM vw_RestrictionTable INNER JOIN vw_cos ON vw_RestrictionTable.objectid=vw_cos.FaxRestrictionObjectId " +
                    " or vw_RestrictionTable.objectid=vw_cos.OutcallRestrictionObjectId or vw_RestrictionTable.objectid=vw_cos.XferRestrictionObjectId where vw_cos.objectid='{0}'", cos.Key.Replace("'", "''"));

                DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out dataReader, true);

                if (!fetchResult.Successful)
                {
                    Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + fetchResult.ToString());
                    // A fetch failure ends the COS loop, leaving restrictionTableIds with only the
                    // tables found so far; the pattern pass still runs.
                    break;
                }
                else
                {
                    while (dataReader.Read())
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("ObjectID", dataReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DefaultBlocked", dataReader["DefaultBlocked"]);
                        _accessDatabaseHelper.AddValue("MaxDigits", dataReader["MaxDigits"]);
                        _accessDatabaseHelper.AddValue("DisplayName", dataReader["DisplayName"]);
                        _accessDatabaseHelper.AddValue("MinDigits", dataReader["MinDigits"]);
                        restrictionTableIds.Add(dataReader["ObjectID"].ToString());

                        // Unlike the other exports, this commit passes a DisplayName condition
                        // with its quotes doubled. A failure is only logged, so later rows still
                        // go through.
                        if (!_accessDatabaseHelper.CommitValues("RestrictionTables", "DisplayName ='" + dataReader["DisplayName"]?.ToString()?.Replace("'", "''") + "'"))
                        {
                            Logger.Log("(error) applying data to RestrictionTables AccessMDB file in ExportRestrictionTables on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
                // Closed on every pass so the next COS query can reuse dataReader.
                dataReader.Close();
            }//RestrictionPatterns
           // Reads every pattern on the server and relies on restrictionTableIds, filled by the
           // loop above, to filter them, so it must stay after that loop.
           string patternQuery = "select Blocked, NumberPattern, SequenceNumber, RestrictionTableObjectID FROM vw_RestrictionPattern";
            DbFetchResult patternFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(patternQuery, out dataReader, true);

            if (!patternFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + patternFetchResult.ToString());

            }
            else
            {
                while (dataReader.Read())
                {
                    // A pattern whose RestrictionTableObjectID was not collected is skipped, for
                    // example one that belongs to a table no tenant COS references.
                    if (!restrictionTableIds.Contains(dataReader["RestrictionTableObjectID"].ToString()))
                    {
                        continue;
                    }
                    _accessDatabaseHelper.ClearValues();

                    _accessDatabaseHelper.AddValue("Blocked", dataReader["Blocked"]);
                    _accessDatabaseHelper.AddValue("NumberPattern", dataReader["NumberPattern"]);
                    _accessDatabaseHelper.AddValue("RestrictionTableObjectID", dataReader["RestrictionTableObjectID"]);
                    _accessDatabaseHelper.AddValue("SequenceNumber", dataReader["SequenceNumber"]);

                    // A failed pattern commit is only logged, and the loop moves on to the next
                    // pattern.
                    if (!_accessDatabaseHelper.CommitValues("RestrictionPatterns", ""))
                    {
                        Logger.Log("(error) applying data to RestrictionPatterns AccessMDB file in ExportRestrictionTables on ConnectionDataBackupFunctions.cs");
                    }
                }
            }
            try
            {
                dataReader.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportRestrictionTables:" + e.Message);
            }

        }

        /// <summary>
        /// Writes to CUC_Mailstores only the mail stores named in the MailStoreObjectID column of
        /// the Access Subscribers table, with one server lookup per distinct id.
        /// </summary>
        internal void ExportTenantMailServerData()
        {
            Logger.Log("[debug] Entering ExportTenantMailServerData in ConnectionDataBackupFunctions.cs", true, false, false, true);
            OleDbDataReader dataReader = null;
            string query = "SELECT distinct MailStoreObjectID" +
                            " FROM Subscribers";
            AccessDbFetchResult fetchResult = _accessDatabaseHelper.FillDataReader(query, out dataReader);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching MailStoreObjectID information from access database table calle dSubscribers" + fetchResult.ToString());
                return;
            }
            else
            {
                while (dataReader.Read())
                {
                     query = string.Format("SELECT ObjectID, DisplayName FROM vw_MailboxStoreMap WHERE ObjectId='{0}' ", dataReader["MailStoreObjectID"].ToString().Replace("'", "''"));
                    OdbcDataReader mailStoreReader = null;
                    DbFetchResult mailStoreFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out mailStoreReader);
                    if (!mailStoreFetchResult.Successful)
                    {
                        Logger.Log("(error) fetching data in ExportMailServerData on connectionDataBackupFunctions.cs:\n" + mailStoreFetchResult.ToString());
                        // A failed lookup stops further lookups, and the Subscribers reader is
                        // disposed after the loop.
                        break;
                    }
                    while (mailStoreReader.Read())
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("ObjectID", mailStoreReader["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", mailStoreReader["DisplayName"]);
                        // The first failed commit closes both readers and abandons the remaining
                        // ids.
                        if (!_accessDatabaseHelper.CommitValues("CUC_Mailstores", ""))
                        {
                            Logger.Log("(error) Adding data to AccessMDB file in ExportMailServerData on ConnectionDataBackupFunctions.cs");
                            mailStoreReader.Close();
                            dataReader.Dispose();
                            return;
                        }
                    }
                    mailStoreReader.Close();
                }
            }
            dataReader.Dispose();
        }

        /// <summary>
        /// Writes the alternate names that belong to a selected user, public list or private list.
        /// It first maps object id to alias from the PublicDistributionLists and PrivateLists
        /// tables already in the Access file. It then scans every alternate name on the server and
        /// keeps a row when any one of its three owner ids is known.
        /// </summary>
        internal void ExportTenantspecificAlternateName()
        {
            Logger.Log("[debug] Entering ExportTenantspecificAlternateName in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string additionalInfo;
            Dictionary<string, string> publicListAliases = new Dictionary<string, string>();
            string query = "SELECT alias,objectid FROM PublicDistributionLists";

            OleDbDataReader dataReader = null;

            AccessDbFetchResult fetchResult = _accessDatabaseHelper.FillDataReader(query, out dataReader);
            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching MailStoreObjectID information from access database table calle dSubscribers" + fetchResult.ToString());
                return;
            }
            else
            {
                while (dataReader.Read())
                {
                    // Keys are object ids, and Dictionary.Add throws if the same id is read twice.
                    publicListAliases.Add(dataReader["Objectid"].ToString(), dataReader["Alias"].ToString());
                }
            }
            try
            {
                // Dispose failures on the Access readers are logged and the export goes on.
                dataReader.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to dispose of data reader for Public distribution list in ExportTenantspecificAlternateName :" + e.Message);
            }
            Dictionary<string, string> privateListAliases = new Dictionary<string, string>();
             query = "SELECT alias,objectid FROM PrivateLists";

            OleDbDataReader privateListReader = null;

            AccessDbFetchResult privateListFetchResult = _accessDatabaseHelper.FillDataReader(query, out privateListReader);
            if (!privateListFetchResult.Successful)
            {
                Logger.Log("(error) fetching MailStoreObjectID information from access database table calle dSubscribers" + privateListFetchResult.ToString());
                return;
            }
            else
            {
                while (privateListReader.Read())
                {
                    privateListAliases.Add(privateListReader["Objectid"].ToString(), privateListReader["Alias"].ToString());
                }
            }
            try
            {
                privateListReader.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to dispose of data reader for private distribution list in ExportTenantspecificAlternateName :" + e.Message);
            }
            // The server connection is checked only after both Access lists are loaded, since
            // those reads use the Access file alone.
            if (!DatabaseConnectionsOk(out additionalInfo))
            {
                Logger.Log("(error) in ExportTenantspecificAlternateName on ConnectionDataBackuFunctions:" + additionalInfo);
                return;
            }

            Logger.Log("    Exporting alternate name data ");

            // The count covers every alternate name with any owner id, not only the tenant's, and
            // serves as the progress total, so the running counter can finish below it.
            int totalAlternateNames = _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_AlternateName WHERE GlobalUserObjectID IS NOT NULL OR DistributionListObjectID IS NOT NULL OR PersonalGroupObjectID IS NOT NULL");
            Int32 iAlternateName = 0;

            Logger.Log(string.Format("    Exporting {0} alternate names", totalAlternateNames));

            OdbcDataReader alternateNameReader = null;
            DbFetchResult alternateNameFetchResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT FirstName, LastName, GlobalUserObjectID, DistributionListObjectID,PersonalGroupObjectID " +
                "FROM vw_AlternateName WHERE GlobalUserObjectID IS NOT NULL OR DistributionListObjectID IS NOT NULL OR PersonalGroupObjectID IS NOT NULL", out alternateNameReader);
            if (!alternateNameFetchResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportTenantspecificAlternateName on connectionDataBackupFunctions.cs:\n" + alternateNameFetchResult.ToString());
                return;
            }
            else
            {
                while (alternateNameReader.Read())

                {
                    // Uses the non-short-circuit | so all three lookups run. A null owner column
                    // reads as DBNull, whose ToString gives an empty string before the lookup.
                    if (TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(alternateNameReader["GlobalUserObjectID"].ToString()) | privateListAliases.ContainsKey(alternateNameReader["PersonalGroupObjectID"].ToString()) | publicListAliases.ContainsKey(alternateNameReader["DistributionListObjectID"].ToString()))
                    {
                        iAlternateName++;
                        // The progress delegate is optional; it receives an empty message, the
                        // number of matching names so far and the overall total.
                        if (_progressDisplayUpdate != null)
                        {
                            _progressDisplayUpdate("", iAlternateName, totalAlternateNames);
                        }

                        // Reads the current row of alternateNameReader, so it must run before the
                        // next Read.
                        AddAlternateNameDataToMdbFile(alternateNameReader);
                        // Cancellation is checked after each written name, so one name requested
                        // before a cancel is still written before the loop stops.
                        if (CancelationRequested())
                        {
                            break;
                        }
                    }
                }
            }
            try
            {
                alternateNameReader.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportTenantspecificAlternateName:" + e.Message);
            }

        }


        #endregion

        /// <summary>
        /// Disposes the stream-file functions, the Access connection and the Access helper, in that
        /// order.
        /// </summary>
        public void Dispose()
        {
            _streamFilesFunctions.Dispose();
            _accessConnection.Dispose();
            _accessDatabaseHelper.Dispose();

        }
    }
}
