/*
 * Gathers the ids of every object that a tenant-limited backup needs, and writes each tenant's own
 * row into an Access backup file through OleDb while querying the Connection database through
 * ODBC. The constructor needs an attached server and an existing target file, and it opens the
 * Access connection. AddTenantsToBackup inserts each tenant and then runs
 * UpdateDependencyInformation. That method first fills the partition, phone system, COS and
 * schedule set maps from tenant attribute queries. It then uses the partition ids it has gathered
 * to find handlers, subscribers and search spaces, and the schedule set ids to find schedules.
 * Results from successive tenants merge into the public dictionaries through AddToBackup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Holds an open OleDb connection to the Access target file for its whole lifetime. The
    /// dictionaries stay null until the first tenant is processed. After that, each maps a
    /// Connection object id to the alias of the tenant that first contributed it.
    /// </summary>
    internal class ConnectionTenantBackup : IDisposable
    {
        private readonly OleDbConnection _accessConnection;
        private readonly AccessDatabaseHelper _accessDatabaseHelper;
        /// <summary>
        /// Source database for every dependency query. Dispose disposes it, so ownership passes to
        /// this object.
        /// </summary>
        private readonly ConnectionServer _connectionServer;
        /// <summary>
        /// Progress callback stored from the constructor. No null check is made on it.
        /// </summary>
        private readonly Action<string, int, int> _progressDisplayUpdate;
        /// <summary>
        /// AddToBackup replaces each of these maps rather than clearing it, so entries build up
        /// across all tenants passed to AddTenantsToBackup.
        /// </summary>
        public Dictionary <string, string> SubscribersToBackup_ByUser { get; private set; }
        public Dictionary <string, string> CallHandlersToBackup { get; private set; }
        public Dictionary<string, string> InterviewHandlersToBackup { get; private set; }
        public Dictionary<string, string> DirectoryHandlersToBackup { get; private set; }
        public Dictionary<string, string> SearchSpaceToBackup { get; private set; }
        public Dictionary <string, string> ScheduleToBackup { get; private set; }
        /// <summary>
        /// PartitionObjectId and SchedulesetId are also inputs: the handler, subscriber, search
        /// space and schedule lookups iterate over their keys.
        /// </summary>
        public Dictionary <string, string> PartitionObjectId { get; private set; }
        public Dictionary <string, string> PhonesystemId { get; private set; }
        public Dictionary <string, string> CosId { get; private set; }
        public Dictionary <string, string> SchedulesetId { get; private set; }

        /// <summary>
        /// Validates before opening anything. A null or unattached server, or a path that is empty
        /// or names no existing file, throws ArgumentException.
        /// </summary>
        internal ConnectionTenantBackup(string pPathToBackupTargetFile, ConnectionServer pConnectionServer, Action<string, int, int> pProgressUpdateFunction)
        {
            Logger.Log("[debug] Entering ConnectionLimitedBackupFunctions constructor");

            if (pConnectionServer == null || pConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected)
            {
                Logger.Log("(error) Connection server parameter passed to ConnectionLimitedBackupFunctions creation not attached.");
                throw new ArgumentException("Connection server parameter passed to ConnectionLimitedBackupFunctions creation not attached.");
            }
            _connectionServer = pConnectionServer;

            if (String.IsNullOrEmpty(pPathToBackupTargetFile) || !System.IO.File.Exists(pPathToBackupTargetFile))
            {
                Logger.Log("(error) Path to database passed to ConnectionLimitedBackupFunctions creation not valid:" + pPathToBackupTargetFile);
                throw new ArgumentException("Path to database passed to ConnectionLimitedBackupFunctions creation not valid:" + pPathToBackupTargetFile);
            }
            // The existence check above makes a missing file fail as ArgumentException rather than
            // as an error when the Jet 4.0 provider opens it.
            _accessConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPathToBackupTargetFile);
            // Open errors are logged and rethrown unchanged, so the caller sees the original
            // exception type.
            try
            {
                _accessConnection.Open();
            }
            catch (InvalidOperationException ioex)
            {
                Logger.Log("(error) Failed to open local settings MDB file in ConnectionLimitedBackupFunctions with an InvalidOperatonException:" + ioex.Message, true, true, false, false, true);
                throw;
            }
            catch (OleDbException oledbex)
            {
                Logger.Log("(error) Failed to open local settings MDB file in ConnectionLimitedBackupFunctions:" + oledbex.Message, true, true, false, false, true);
                throw;
            }

            try
            {
                // The helper wraps the already opened connection. A failure here is logged and
                // rethrown.
                _accessDatabaseHelper = new AccessDatabaseHelper(_accessConnection);
            }
            catch (Exception ex)
            {
                Logger.Log("(error) creating AccessDatabaseHelper object in ConnectionLimitedBackupFunctions constructor:" + ex.Message);
                throw;
            }

            _progressDisplayUpdate = pProgressUpdateFunction;
        }

              
        /// <summary>
        /// Runs one query for each key of pQuerydictobj, putting the key in place of {0}, and
        /// collects every distinct value of column pObjToAdd, each tagged with pTenantName. A
        /// failed fetch is logged and that key is skipped, so the result can be partial. For
        /// example, with partitions {P1, P2} and the call handler query, two queries run and the
        /// handler ids from both end up in one dictionary.
        /// </summary>
        private void PullReferencesFromDependencyQuery(string pQueryString, string pTenantName, Dictionary<string, string> pQuerydictobj, string pObjToAdd, out Dictionary<string, string> pdictobj)
        {
            Logger.Log("[debug] Entering PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs");
            // A new dictionary is created on every call, so the out value is never null, even when
            // pQuerydictobj has no keys.
            pdictobj = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvpair in pQuerydictobj)
            {
                OdbcDataReader lobjectsDataReader;
                string queryString = string.Format(pQueryString, kvpair.Key.ToString());
                DbFetchResult fetchResult = _connectionServer.DatabaseFunctions.FillDataReader(queryString, out lobjectsDataReader);
                if (!fetchResult.Successful)
                {
                    Logger.Log("(error) fetching data in ExportCOSInfo on connectionDataBackupFunctions.cs:\n" + fetchResult, tag_blink_em: true);
                    continue;
                }
                while (lobjectsDataReader.Read())
                {
                    // The same value found under several keys is kept once. An example is a search
                    // space that contains two of the tenant's partitions.
                    if (!pdictobj.ContainsKey(lobjectsDataReader[pObjToAdd].ToString()))
                    {
                        pdictobj.Add(lobjectsDataReader[pObjToAdd].ToString(), pTenantName);
                    }
                }
                // A failure to close the reader is only logged, and the loop goes on to the next
                // key.
                try
                {
                    lobjectsDataReader.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("(warning) failed to close/dispose of data reader in PullReferencesFromDependencyQuery:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds one tenant's objects to those of the tenants before it, so that every tenant in the list is backed up.
        /// </summary>
        private static Dictionary<string, string> AddToBackup(Dictionary<string, string> pBackedUp, Dictionary<string, string> pTenantObjects)
        {
            // On the first tenant the property is still null, so the new dictionary itself becomes
            // the accumulator, with no copy.
            if (pBackedUp == null)
            {
                return pTenantObjects;
            }
            foreach (KeyValuePair<string, string> kvpair in pTenantObjects)
            {
                // Existing keys win: an object found again for a later tenant keeps the alias of
                // the tenant that added it first.
                if (!pBackedUp.ContainsKey(kvpair.Key))
                {
                    pBackedUp.Add(kvpair.Key, kvpair.Value);
                }
            }
            return pBackedUp;
        }

        /// <summary>
        /// Tenants are processed in list order. Each gets one row in the Access Tenant table and
        /// then has its dependencies gathered, so earlier tenants claim shared objects. An empty
        /// list does nothing.
        /// </summary>
        internal void AddTenantsToBackup(List<TenantDetail> pTenantList)
        {
            Logger.Log("[debug] Entering AddUsersToBackup on ConnectionLimitedBackupFunctions.cs");         
            foreach (TenantDetail tenantDetail in pTenantList)
            {
                // The column list and the three values are passed in the same order: alias, SMTP
                // domain, object id.
                _accessDatabaseHelper.AddSingleRowToAccessTable(
                    "INSERT INTO Tenant (Alias, TenantSmtpDomain, ObjectId)",
                    tenantDetail.TenantAlias, tenantDetail.TenantSmtpDomain, tenantDetail.ObjectId);
               UpdateDependencyInformation(tenantDetail);
            }
            
        }

        /// <summary>
        /// Order matters here. The four attribute lookups must run first, because the later lookups
        /// read PartitionObjectId and SchedulesetId. Those maps hold ids from every tenant
        /// processed so far, so a later tenant re-queries the earlier partitions, and AddToBackup
        /// keeps the earlier alias. Example: tenant A has partition P1 and then tenant B has P2.
        /// For B, call handlers are queried for both P1 and P2, and a handler in P1 stays mapped to
        /// A.
        /// </summary>
        internal void UpdateDependencyInformation(TenantDetail oTenant)
        {
            CheckForDependencies_Partitions(oTenant.ObjectId, oTenant.TenantAlias);
            CheckForDependencies_PhoneSystems(oTenant.ObjectId, oTenant.TenantAlias);
            CheckForDependencies_Coses(oTenant.ObjectId, oTenant.TenantAlias);
            CheckForDependencies_Schedulesets(oTenant.ObjectId, oTenant.TenantAlias);           
            CheckForDependencies_CallHandler(PartitionObjectId, oTenant.TenantAlias);
            CheckForDependencies_DirectoryHandler(PartitionObjectId, oTenant.TenantAlias);
            CheckForDependencies_InterviewHandler(PartitionObjectId, oTenant.TenantAlias);
            CheckForDependencies_Subscriber(PartitionObjectId, oTenant.TenantAlias);
            CheckForDependencies_SearchSpace(PartitionObjectId, oTenant.TenantAlias);
            CheckForDependencies_Schedule(SchedulesetId, oTenant.TenantAlias);

        }
        /// <summary>
        /// The attribute mode strings "0" to "3" passed by these four methods select partitions,
        /// phone systems, COSes and schedule sets, in that order.
        /// </summary>
        internal void CheckForDependencies_Partitions(string pTenantobjectid, string pTenantName)
        {
            Dictionary<string, string> pdictObjects;
            GetDetailsFromTenant(pTenantobjectid, pTenantName, out pdictObjects, "0");
            PartitionObjectId = AddToBackup(PartitionObjectId, pdictObjects);
        }
        internal void CheckForDependencies_PhoneSystems(string pTenantobjectid, string pTenantName)
        {
            Dictionary<string, string> pdictObjects;
            GetDetailsFromTenant(pTenantobjectid, pTenantName, out pdictObjects, "1");
            PhonesystemId = AddToBackup(PhonesystemId, pdictObjects);
        }
        internal void CheckForDependencies_Coses(string pTenantobjectid, string pTenantName)
        {
            Dictionary<string, string> pdictObjects;
            GetDetailsFromTenant(pTenantobjectid, pTenantName, out pdictObjects, "2");
            CosId = AddToBackup(CosId, pdictObjects);
        }
        internal void CheckForDependencies_Schedulesets(string pTenantobjectid, string pTenantName)
        {
            Dictionary<string, string> pdictObjects;
            GetDetailsFromTenant(pTenantobjectid, pTenantName, out pdictObjects, "3");
            SchedulesetId = AddToBackup(SchedulesetId, pdictObjects);
        }
        /// <summary>
        /// Returns an empty dictionary, never null, when the fetch fails or finds no rows, so
        /// AddToBackup still receives a usable argument. Rows are added with Add, so an id repeated
        /// within one result throws ArgumentException.
        /// </summary>
        internal void GetDetailsFromTenant(string pTenantobjectid, string pTenantName, out Dictionary<string, string> pdictObjects,string pAttributeMode)
        {
            Logger.Log("[debug] Entering GetDetailsFromTenant on ConnectionTenantBackup.cs");
            
            string queryString = string.Empty;
            pdictObjects = new Dictionary<string, string>();
            DataTable ldetailsDataTable;
            DbFetchResult fetchResult;
            // Version checks read GlobalItems.CurrentConnectionServer, not the server given to the
            // constructor. On 10.5.2 or later, mode "3" reads schedule sets straight from
            // vw_ScheduleSet, filtered on owner columns and display name, instead of through the
            // attribute mapping.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 5, 2, 0, 0) && pAttributeMode.Equals("3"))
            {
                queryString = string.Format("SELECT * FROM vw_ScheduleSet WHERE tenantobjectid='{0}' AND (Owner_LocationObjectID IS NOT NULL or Owner_SubscriberObjectID IS NOT NULL AND DisplayName <> 'Sync Schedule')", pTenantobjectid);
                fetchResult = _connectionServer.DatabaseFunctions.FillDataTableBlocking(queryString, out ldetailsDataTable);
            }
            else if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 5, 2, 0, 0))
            {
                // Every other mode on 10.5.2 or later uses the tenant attribute mapping view,
                // filtered by tenant and attribute type.
                queryString = string.Format("SELECT * FROM vw_tenantattributemapping WHERE tenantobjectid='{0}' and attributetype ='{1}'", pTenantobjectid, pAttributeMode);
                fetchResult = _connectionServer.DatabaseFunctions.FillDataTableBlocking(queryString, out ldetailsDataTable);
            }
            else
            {
                // Older servers filter vw_tenant by the tenant's own objectid and the attribute
                // type.
                queryString = string.Format("SELECT * FROM vw_tenant WHERE objectid='{0}' and attributetype ='{1}'", pTenantobjectid, pAttributeMode);
                fetchResult = _connectionServer.DatabaseFunctions.FillDataTableBlocking(queryString, out ldetailsDataTable);
            }


            if (!fetchResult.Successful)
            {
                Logger.Log("(error) fetching dependency information in PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs. DisplayName=" + pTenantName + ", Error=" + fetchResult, tag_blink_em: true);
                return;
            }
            if (ldetailsDataTable.Rows.Count == 0)
            {
                return;
            }
            foreach (DataRow dr in ldetailsDataTable.Rows)
            {
                // The same condition that chose the query also chooses the column: objectid for
                // vw_ScheduleSet rows, and attributeobjectid for the two attribute views.
                if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 5, 2, 0, 0) && pAttributeMode.Equals("3"))
                {
                    pdictObjects.Add(dr["objectid"].ToString(), pTenantName);
                }
                else
                {
                    pdictObjects.Add(dr["attributeobjectid"].ToString(), pTenantName);
                }
            }
        }

        /// <summary>
        /// Collects the call handlers whose partition is any partition gathered so far, across all
        /// tenants processed.
        /// </summary>
        void CheckForDependencies_CallHandler(Dictionary<string, string> pPartitionObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_CallHandler on ConnectionTenantBackup.cs");
            string query = "select * from vw_callHandler WHERE partitionobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pPartitionObjectIds, "objectid", out pdictObjects);
            CallHandlersToBackup = AddToBackup(CallHandlersToBackup, pdictObjects);
        }

        /// <summary>
        /// Subscribers are matched by partition in the same way as call handlers.
        /// </summary>
        void CheckForDependencies_Subscriber(Dictionary<string, string> pPartitionObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_Subscriber on ConnectionTenantBackup.cs");
            string query = @"SELECT * FROM vw_subscriber WHERE partitionobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pPartitionObjectIds, "objectid", out pdictObjects);
            SubscribersToBackup_ByUser = AddToBackup(SubscribersToBackup_ByUser, pdictObjects);
        }
        /// <summary>
        /// Directory handlers are matched by partition in the same way as call handlers.
        /// </summary>
        void CheckForDependencies_DirectoryHandler(Dictionary<string, string> pPartitionObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_DirectoryHandler on ConnectionTenantBackup.cs");
            string query = @"SELECT * FROM vw_DirectoryHandler WHERE partitionobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pPartitionObjectIds, "objectid", out pdictObjects);
            DirectoryHandlersToBackup = AddToBackup(DirectoryHandlersToBackup, pdictObjects);
        }
        /// <summary>
        /// Interview handlers are matched by partition in the same way as call handlers.
        /// </summary>
        void CheckForDependencies_InterviewHandler(Dictionary<string, string> pPartitionObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_InterviewHandler on ConnectionTenantBackup.cs");
            string query = @"SELECT * FROM vw_InterviewHandler WHERE partitionobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pPartitionObjectIds, "objectid", out pdictObjects);
            InterviewHandlersToBackup = AddToBackup(InterviewHandlersToBackup, pdictObjects);
        }
        /// <summary>
        /// Reads search space membership rows and keeps the SearchSpaceObjectId column, so a search
        /// space is included when any of its member partitions has been gathered.
        /// </summary>
        void CheckForDependencies_SearchSpace(Dictionary<string, string> pPartitionObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_SearchSpace on ConnectionTenantBackup.cs");
            string query = @"SELECT * FROM vw_SearchSpaceMember WHERE partitionobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pPartitionObjectIds, "SearchSpaceObjectId", out pdictObjects);
            SearchSpaceToBackup = AddToBackup(SearchSpaceToBackup, pdictObjects);
        }

        /// <summary>
        /// Keyed on schedule set ids instead of partitions. It keeps every scheduleobjectid that
        /// appears in those sets' member map.
        /// </summary>
        void CheckForDependencies_Schedule(Dictionary<string, string> pScheduleSetObjectIds, string pTenantName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_Schedule on ConnectionTenantBackup.cs");
            string query = @"SELECT * FROM vw_schedulesetmembermap WHERE schedulesetobjectid='{0}'";
            Dictionary<string, string> pdictObjects;
            PullReferencesFromDependencyQuery(query, pTenantName, pScheduleSetObjectIds, "scheduleobjectid", out pdictObjects);
            ScheduleToBackup = AddToBackup(ScheduleToBackup, pdictObjects);
        }

        /// <summary>
        /// Disposes the Access helper and also the ConnectionServer given to the constructor, which
        /// the caller must not use afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_accessDatabaseHelper != null) _accessDatabaseHelper.Dispose();
            if (_connectionServer != null) _connectionServer.Dispose();
        }
    }
}
