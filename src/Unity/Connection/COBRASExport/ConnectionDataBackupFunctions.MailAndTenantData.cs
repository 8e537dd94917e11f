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
            try
            {
                dataReader.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportSmppProviderData:" + e.Message);
            }
        }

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
                    query = string.Format("SELECT * FROM vw_CredentialPolicy WHERE ObjectId='{0}' or ObjectId='{1}' ", dataReader["PWcredentialpolicyid"].ToString().Replace("'", "''"), dataReader["Webcredentialpolicyid"].ToString().Replace("'", "''"));
                    
                    OdbcDataReader dataReader2 = null;
                    DbFetchResult fetchResult2 = _connectionServer.DatabaseFunctions.FillDataReader(query, out dataReader2);
                    if (!fetchResult2.Successful)
                    {
                        Logger.Log("(error) fetching membership data for list in ExportCredentialPolicy() on ConnectionDataBackupFunctions.cs:" + fetchResult2.ToString());
                        break;
                    }
                    while (dataReader2.Read())
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("DisplayName", dataReader2["DisplayName"]);
                        _accessDatabaseHelper.AddValue("ExpiryWarningDays", dataReader2["ExpiryWarningDays"]);
                        _accessDatabaseHelper.AddValue("LocationObjectId", dataReader2["LocationObjectId"]);
                        _accessDatabaseHelper.AddValue("ObjectId", dataReader2["ObjectId"]);
                        _accessDatabaseHelper.AddValue("TrivialCredChecking", dataReader2["TrivialCredChecking"]);
                        _accessDatabaseHelper.AddValue("HackResetTime", dataReader2["HackResetTime"]);
                        _accessDatabaseHelper.AddValue("LockoutDuration", dataReader2["LockoutDuration"]);
                        _accessDatabaseHelper.AddValue("MaxDays", dataReader2["MaxDays"]);
                        _accessDatabaseHelper.AddValue("MaxHacks", dataReader2["MaxHacks"]);
                        _accessDatabaseHelper.AddValue("MinDuration", dataReader2["MinDuration"]);
                        _accessDatabaseHelper.AddValue("MinLength", dataReader2["MinLength"]);
                        _accessDatabaseHelper.AddValue("PrevCredCount", dataReader2["PrevCredCount"]);
                        if (_connectionServer.IsConnectionVersionAtLeast(10, 0, 0, 137, 0))
                        {
                            _accessDatabaseHelper.AddValue("ExpiryWarningInterval", dataReader2["ExpiryWarningInterval"]);
                            _accessDatabaseHelper.AddValue("WarningFlag", dataReader2["WarningFlag"]);
                        }

                        if (!_accessDatabaseHelper.CommitValues(
                                "CredentialPolicy",
                                ""))
                        {
                            Logger.Log("(error) Adding CredentialPolicy to AccessMDB file in ExportCredentialPolicy on ConnectionDataBackupFunctions.cs");
                            dataReader2.Close();
                            dataReader.Dispose();
                            return;
                        }
                    }
                    dataReader2.Close();
                }
            }
            dataReader.Dispose();

        }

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
            HashSet<string> restrictionTableIds = new HashSet<string>();
            //RestrictionTables
            foreach (KeyValuePair<string, string> RestrictionTables in TenantBackupFunctions.CosId)
            {
                string query = string.Format("SELECT vw_RestrictionTable.* FROM vw_RestrictionTable INNER JOIN vw_cos ON vw_RestrictionTable.objectid=vw_cos.FaxRestrictionObjectId " +
                    " or vw_RestrictionTable.objectid=vw_cos.OutcallRestrictionObjectId or vw_RestrictionTable.objectid=vw_cos.XferRestrictionObjectId where vw_cos.objectid='{0}'", RestrictionTables.Key.Replace("'", "''"));

                DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(query, out dataReader, true);

                if (!fetchResult.Successful)
                {
                    Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + fetchResult.ToString());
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

                        if (!_accessDatabaseHelper.CommitValues("RestrictionTables", "DisplayName ='" + dataReader["DisplayName"]?.ToString()?.Replace("'", "''") + "'"))
                        {
                            Logger.Log("(error) applying data to RestrictionTables AccessMDB file in ExportRestrictionTables on ConnectionDataBackupFunctions.cs");
                        }
                    }
                }
                dataReader.Close();
            }//RestrictionPatterns
           string query1 = "select Blocked, NumberPattern, SequenceNumber, RestrictionTableObjectID FROM vw_RestrictionPattern";
            DbFetchResult fetchResult1 = _connectionServer.DatabaseFunctions.FillDataReader(query1, out dataReader, true);

            if (!fetchResult1.Successful)
            {
                Logger.Log("(error) fetching data in ExportRestrictionTables on connectionDataBackupFunctions.cs:\n" + fetchResult1.ToString());

            }
            else
            {
                while (dataReader.Read())
                {
                    if (!restrictionTableIds.Contains(dataReader["RestrictionTableObjectID"].ToString()))
                    {
                        continue;
                    }
                    _accessDatabaseHelper.ClearValues();

                    _accessDatabaseHelper.AddValue("Blocked", dataReader["Blocked"]);
                    _accessDatabaseHelper.AddValue("NumberPattern", dataReader["NumberPattern"]);
                    _accessDatabaseHelper.AddValue("RestrictionTableObjectID", dataReader["RestrictionTableObjectID"]);
                    _accessDatabaseHelper.AddValue("SequenceNumber", dataReader["SequenceNumber"]);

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
                    OdbcDataReader dataReader2 = null;
                    DbFetchResult fetchResult2 = _connectionServer.DatabaseFunctions.FillDataReader(query, out dataReader2);
                    if (!fetchResult2.Successful)
                    {
                        Logger.Log("(error) fetching data in ExportMailServerData on connectionDataBackupFunctions.cs:\n" + fetchResult2.ToString());
                        break;
                    }
                    while (dataReader2.Read())
                    {
                        _accessDatabaseHelper.ClearValues();

                        _accessDatabaseHelper.AddValue("ObjectID", dataReader2["ObjectID"]);
                        _accessDatabaseHelper.AddValue("DisplayName", dataReader2["DisplayName"]);
                        if (!_accessDatabaseHelper.CommitValues("CUC_Mailstores", ""))
                        {
                            Logger.Log("(error) Adding data to AccessMDB file in ExportMailServerData on ConnectionDataBackupFunctions.cs");
                            dataReader2.Close();
                            dataReader.Dispose();
                            return;
                        }
                    }
                    dataReader2.Close();
                }
            }
            dataReader.Dispose();
        }

        internal void ExportTenantspecificAlternateName()
        {
            Logger.Log("[debug] Entering ExportTenantspecificAlternateName in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string additionalInfo;
            Dictionary<string, string> DlSubscriber = new Dictionary<string, string>();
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
                    DlSubscriber.Add(dataReader["Objectid"].ToString(), dataReader["Alias"].ToString());
                }
            }
            try
            {
                dataReader.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to dispose of data reader for Public distribution list in ExportTenantspecificAlternateName :" + e.Message);
            }
            Dictionary<string, string> PrivateDlSubscriber = new Dictionary<string, string>();
             query = "SELECT alias,objectid FROM PrivateLists";

            OleDbDataReader dataReader1 = null;

            AccessDbFetchResult fetchResult1 = _accessDatabaseHelper.FillDataReader(query, out dataReader1);
            if (!fetchResult1.Successful)
            {
                Logger.Log("(error) fetching MailStoreObjectID information from access database table calle dSubscribers" + fetchResult1.ToString());
                return;
            }
            else
            {
                while (dataReader1.Read())
                {
                    PrivateDlSubscriber.Add(dataReader1["Objectid"].ToString(), dataReader1["Alias"].ToString());
                }
            }
            try
            {
                dataReader1.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to dispose of data reader for private distribution list in ExportTenantspecificAlternateName :" + e.Message);
            }
            if (!DatabaseConnectionsOk(out additionalInfo))
            {
                Logger.Log("(error) in ExportTenantspecificAlternateName on ConnectionDataBackuFunctions:" + additionalInfo);
                return;
            }

            Logger.Log("    Exporting alternate name data ");

            int totalSubscribers = _connectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_AlternateName WHERE GlobalUserObjectID IS NOT NULL OR DistributionListObjectID IS NOT NULL OR PersonalGroupObjectID IS NOT NULL");
            Int32 iAlternateName = 0;

            Logger.Log(string.Format("    Exporting {0} alternate names", totalSubscribers));

            OdbcDataReader dataReader2 = null;
            DbFetchResult fetchResult2 = _connectionServer.DatabaseFunctions.FillDataReader("SELECT FirstName, LastName, GlobalUserObjectID, DistributionListObjectID,PersonalGroupObjectID " +
                "FROM vw_AlternateName WHERE GlobalUserObjectID IS NOT NULL OR DistributionListObjectID IS NOT NULL OR PersonalGroupObjectID IS NOT NULL", out dataReader2);
            if (!fetchResult2.Successful)
            {
                Logger.Log("(error) fetching data in ExportTenantspecificAlternateName on connectionDataBackupFunctions.cs:\n" + fetchResult2.ToString());
                return;
            }
            else
            {
                while (dataReader2.Read())

                {
                    if (TenantBackupFunctions.SubscribersToBackup_ByUser.ContainsKey(dataReader2["GlobalUserObjectID"].ToString()) | PrivateDlSubscriber.ContainsKey(dataReader2["PersonalGroupObjectID"].ToString()) | DlSubscriber.ContainsKey(dataReader2["DistributionListObjectID"].ToString()))
                    {
                        iAlternateName++;
                        if (_progressDisplayUpdate != null)
                        {
                            _progressDisplayUpdate("", iAlternateName, totalSubscribers);
                        }

                        AddAlternateNameDataToMdbFile(dataReader2);
                        if (CancelationRequested())
                        {
                            break;
                        }
                    }
                }
            }
            try
            {
                dataReader2.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportTenantspecificAlternateName:" + e.Message);
            }

        }


        #endregion

        public void Dispose()
        {
            _streamFilesFunctions.Dispose();
            _accessConnection.Dispose();
            _accessDatabaseHelper.Dispose();

        }
    }
}
