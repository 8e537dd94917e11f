/*
 * Builds and maintains a limited-backup selection list stored in an existing Access database file,
 * and expands it with the objects the selected items depend on. Callers first add users with
 * AddUsersToBackup, which inserts them as selected rows in the ObjectsToBackup table.
 * GatherDependencyInformation then reads each selected row and runs a UNION query against the
 * connected server's vw_ views to find referenced handlers, subscribers and distribution lists.
 * Those references are inserted as unselected rows, and UpdateListsOfBackupItems rebuilds the
 * public per-type dictionaries from the table. Only selected rows are scanned, so references are
 * followed one level deep per pass.
 */
namespace Calranex.Unity.Connection.COBRASExport
{
    using Calranex.Utility;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// Holds two connections at once: the OLE DB connection to the local Access file that records
    /// the selection, and the ConnectionServer that is queried for dependencies; Dispose releases
    /// the helper and the ConnectionServer.
    /// </summary>
    internal class ConnectionLimitedBackupFunctions : IDisposable
    {
        /// <summary>
        /// Connection to the Access backup file; it is opened in the constructor and handed to
        /// _accessDatabaseHelper, which runs every ObjectsToBackup read and write.
        /// </summary>
        private readonly OleDbConnection _accessConnection;
        private readonly AccessDatabaseHelper _accessDatabaseHelper;
        /// <summary>
        /// Source of dependency data; every CheckForDependencies query and the IsPrimary lookup run
        /// through its DatabaseFunctions.
        /// </summary>
        private readonly ConnectionServer _connectionServer;
        private readonly Action<string, int, int> _progressDisplayUpdate;

        /// <summary>
        /// Fails fast with ArgumentException or a rethrown open error, so a constructed instance
        /// always has a connected server and an open Access connection; the progress callback is
        /// stored without a null check.
        /// </summary>
        internal ConnectionLimitedBackupFunctions(string pPathToBackupTargetFile, ConnectionServer pConnectionServer, Action<string, int, int> pProgressUpdateFunction)
        {
            Logger.Log("[debug] Entering ConnectionLimitedBackupFunctions constructor", true, true, false, true);
            this._connectionServer = pConnectionServer;
            // The server must already be in the Connected state because the dependency queries run
            // against it directly and no connect step exists here.
            if ((pConnectionServer == null) || (pConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected))
            {
                Logger.Log("(error) Connection server parameter passed to ConnectionLimitedBackupFunctions creation not attached.");
                throw new ArgumentException("Connection server parameter passed to ConnectionLimitedBackupFunctions creation not attached.");
            }
            // The Access file must already exist; the Jet provider opens it but this constructor
            // never creates it or the ObjectsToBackup table.
            if (string.IsNullOrEmpty(pPathToBackupTargetFile) || !File.Exists(pPathToBackupTargetFile))
            {
                Logger.Log("(error) Path to database passed to ConnectionLimitedBackupFunctions creation not valid:" + pPathToBackupTargetFile);
                throw new ArgumentException("Path to database passed to ConnectionLimitedBackupFunctions creation not valid:" + pPathToBackupTargetFile);
            }
            this._accessConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPathToBackupTargetFile);
            try
            {
                // Open failures are logged with their specific exception type and rethrown
                // unchanged, so the caller sees the original OleDbException or
                // InvalidOperationException.
                this._accessConnection.Open();
            }
            catch (InvalidOperationException exception)
            {
                Logger.Log("(error) Failed to open local settings MDB file in ConnectionLimitedBackupFunctions with an InvalidOperatonException:" + exception.Message, true, true, false, false, true);
                throw;
            }
            catch (OleDbException exception)
            {
                Logger.Log("(error) Failed to open local settings MDB file in ConnectionLimitedBackupFunctions:" + exception.Message, true, true, false, false, true);
                throw;
            }
            try
            {
                this._accessDatabaseHelper = new AccessDatabaseHelper(this._accessConnection);
            }
            catch (Exception exception)
            {
                Logger.Log("(error) creating AccessDatabaseHelper object in ConnectionLimitedBackupFunctions constructor:" + exception.Message);
                throw;
            }
            this._progressDisplayUpdate = pProgressUpdateFunction;
        }

        /// <summary>
        /// Records a dependency as an unselected row, keyed only by ObjectId across all object
        /// types; if a row with that ObjectId already exists, whether selected or not, nothing is
        /// written, so repeated discovery of the same object is harmless.
        /// </summary>
        private void AddReferenceToObjectsToBackup(string pObjectId, string pSubscriberObjectId, string pDisplayName, UnityObjectType pObjectType)
        {
            Logger.Log("[debug] Entering AddReferenceToObjectsToBackup on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            int existingCount;
            // Single quotes are doubled for the Access literal, so an id of O'Brien becomes
            // O''Brien inside the WHERE clause; a null id is treated as empty.
            AccessDbFetchResult result = this._accessDatabaseHelper.GetCount(string.Format("SELECT COUNT(*) FROM ObjectsToBackup WHERE ObjectId='{0}'", (pObjectId ?? string.Empty).Replace("'", "''")), out existingCount);
            // When the count query fails, the reference is logged and dropped rather than inserted
            // blindly.
            if (!result.Successful)
            {
                Logger.Log("(error) failure fetching count in AddREferenceToObjectsToBackup on ConnectionLimitedBackupFunctions.cs:" + result.ToString());
            }
            else if (existingCount <= 0)
            {
                // Selected is false so that GatherDependencyInformation, which reads only selected
                // rows, does not scan this dependency on a later pass.
                this._accessDatabaseHelper.AddSingleRowToAccessTable("INSERT INTO ObjectsToBackup (ObjectId, SubscriberObjectId, ObjectType, DisplayName, Selected)", pObjectId, pSubscriberObjectId, pObjectType, pDisplayName, false);
            }
        }

        /// <summary>
        /// Replaces the public dictionary for one object type with a fresh one loaded from
        /// ObjectsToBackup, covering both selected and unselected rows. For subscribers it fills
        /// two indexes over the same objects: one keyed by ObjectId, which holds the primary call
        /// handler id, and one keyed by SubscriberObjectId, which holds the user id.
        /// </summary>
        private void BuildObjectsToBackupDictionary(UnityObjectType pObjectType)
        {
            OleDbDataReader reader;
            Dictionary<string, LimitedBackupObject> dictionary = new Dictionary<string, LimitedBackupObject>();
            Logger.Log("[debug] Entering BuildObjectsToBackupDictionary on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            // The empty dictionary is published before the fetch, so a failed query leaves the
            // property empty instead of keeping stale contents; an unsupported type returns
            // without touching any property.
            switch (pObjectType)
            {
                case UnityObjectType.Subscriber:
                    this.SubscribersToBackup_ByCallHandlerId = dictionary;
                    this.SubscribersToBackup_ByUserId = new Dictionary<string, LimitedBackupObject>();
                    break;

                case UnityObjectType.CallHandler:
                    this.CallHandlersToBackup = dictionary;
                    break;

                case UnityObjectType.DistributionList:
                    this.DistributionListsToBackup = dictionary;
                    break;

                case UnityObjectType.InterviewHandler:
                    this.InterviewHandlersToBackup = dictionary;
                    break;

                case UnityObjectType.NameLookupHandler:
                    this.NameLookupHandlersToBackup = dictionary;
                    break;

                default:
                    Logger.Log("(error) invalid object type encountered in BuildObjectsToBackupDictionary on ConnectionLimitedBackupFunctions.cs:" + pObjectType.ToString());
                    return;
            }
            // The type is passed as a positional OLE DB parameter bound to the ? placeholder, as
            // its integer enum value.
            AccessDbFetchResult result = this._accessDatabaseHelper.FillDataReader("SELECT * FROM ObjectsToBackup WHERE ObjectType=?", out reader, false, (int)pObjectType);
            if (!result.Successful)
            {
                Logger.Log("(error) in BuildObjectsToBackupDictionary on ConnectionLimitedBackupFunctions.cs:" + result.ToString());
            }
            else
            {
                while (reader.Read())
                {
                    LimitedBackupObject objectToAdd = new LimitedBackupObject {
                        ObjectId = reader["ObjectId"].ToString(),
                        DisplayName = reader["DisplayName"].ToString(),
                        SubscriberObjectId = reader["SubscriberObjectId"].ToString(),
                        ObjectType = pObjectType
                    };
                    // Dictionary.Add throws on a repeated key, so this relies on ObjectId, and for
                    // subscribers also SubscriberObjectId, being unique among rows of this type.
                    dictionary.Add(objectToAdd.ObjectId, objectToAdd);
                    if (pObjectType == UnityObjectType.Subscriber)
                    {
                        this.SubscribersToBackup_ByUserId.Add(objectToAdd.SubscriberObjectId, objectToAdd);
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Collects what a call handler points to: menu-entry targets, after-greeting and
        /// after-message targets, and recipient distribution list or subscriber. With a subscriber
        /// id it also adds the subscriber's exit target. Without one it adds Greeting Administrator
        /// subscribers for the handler and its recipient subscriber.
        /// </summary>
        private void CheckForDependencies_CallHandler(string pCallHandlerObjectId, string pSubscriberObjectId, string pDisplayName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_CallHandler on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            // The escaped id is reused in every UNION branch below, so it is escaped once here;
            // the subscriber id is escaped separately where it is used.
            pCallHandlerObjectId = (pCallHandlerObjectId ?? string.Empty).Replace("'", "''");
            StringBuilder builder = new StringBuilder();
            // Each branch returns the same three columns (type code, object id, display name) so
            // they can be combined with UNION, which also drops duplicate rows found by more than
            // one path.
            builder.Append("SELECT vw_handler.ObjectType,vw_handler.objectid, vw_handler.displayname FROM vw_MenuEntry inner join vw_handler  on vw_MenuEntry.TargetHandlerObjectID=vw_Handler.ObjectID  WHERE vw_MenuEntry.CallHandlerObjectid='" + pCallHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT vw_handler.objecttype, vw_handler.objectId, vw_handler.displayname FROM vw_Handler inner join vw_Greeting  on vw_Greeting.AfterGreeting_TargetHandlerObjectID=vw_Handler.objectid  WHERE vw_Greeting.CallHandlerObjectid='" + pCallHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT vw_handler.objecttype, vw_Handler.objectid, vw_handler.displayname FROM vw_Handler inner join vw_callhandler  on vw_handler.objectid=vw_callhandler.AfterMessage_TargetHandlerObjectid  WHERE vw_callhandler.Objectid='" + pCallHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT 2 as ObjectType, vw_DistributionList.objectid, vw_DistributionList.displayname FROM vw_DistributionList inner join vw_callhandler  on vw_DistributionList.objectid=vw_callhandler.Recipient_DistributionListObjectID  WHERE vw_callhandler.Objectid='" + pCallHandlerObjectId + "'");
            // Subscriber branches return the subscriber's CallHandlerObjectId rather than its user
            // id, matching the way subscriber rows in ObjectsToBackup are keyed by their handler
            // id.
            builder.Append(" UNION SELECT 3 as ObjectType, vw_Subscriber.CallHandlerObjectid, vw_Subscriber.displayname FROM vw_Subscriber inner join vw_callhandler  on vw_Subscriber.objectid=vw_callhandler.Recipient_SubscriberObjectID  WHERE vw_callhandler.Objectid='" + pCallHandlerObjectId + "'");
            // Subscriber rows added by AddUsersToBackup carry a SubscriberObjectId, so they take
            // this branch. Call handler rows inserted as references carry an empty one and take
            // the else branch.
            if (!string.IsNullOrEmpty(pSubscriberObjectId))
            {
                builder.Append(" UNION SELECT vw_handler.objecttype, vw_Handler.objectid, vw_handler.displayname FROM vw_Handler inner join vw_subscriber  ON vw_subscriber.Exit_TargetHandlerObjectid=vw_handler.objectid  WHERE vw_subscriber.Objectid='" + pSubscriberObjectId.Replace("'", "''") + "' and vw_handler.objecttype in (1,3,5,6)");
            }
            else
            {
                builder.Append(" UNION SELECT 3 as ObjectType, vw_subscriber.CallHandlerobjectid, vw_subscriber.DisplayName as Alias FROM vw_Subscriber INNER JOIN vw_policy on vw_subscriber.objectid=vw_policy.userobjectid inner join vw_role  on vw_policy.roleobjectid=vw_role.objectid WHERE vw_policy.targethandlerobjectid='" + pCallHandlerObjectId + "' AND vw_role.rolename='Greeting Administrator'");
                builder.Append(" UNION SELECT 3 as ObjectType, vw_subscriber.CallHandlerobjectid, vw_subscriber.DisplayName as Alias FROM vw_CallHandler inner join vw_Subscriber ON vw_CallHandler.Recipient_SubscriberObjectid=vw_subscriber.Objectid WHERE vw_Callhandler.ObjectId ='" + pCallHandlerObjectId + "'");
            }
            this.PullReferencesFromDependencyQuery(builder.ToString(), pDisplayName);
        }

        /// <summary>
        /// Same pattern as the call handler check, but an interview handler's only outgoing links
        /// are its after-message target and its recipient subscriber or distribution list.
        /// </summary>
        private void CheckForDependencies_InterviewHandler(string pInterviewHandlerObjectId, string pDisplayName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_InterviewHandler on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            pInterviewHandlerObjectId = (pInterviewHandlerObjectId ?? string.Empty).Replace("'", "''");
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT vw_handler.objecttype, vw_Handler.objectid, vw_Handler.DisplayName FROM vw_Handler inner join vw_interviewhandler  on vw_handler.objectid=vw_interviewhandler.AfterMessage_TargetHandlerObjectid  WHERE vw_interviewhandler.objectid='" + pInterviewHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT 3 as ObjectType, vw_subscriber.CallHandlerobjectid, vw_subscriber.DisplayName  FROM vw_InterviewHandler inner join vw_Subscriber ON vw_InterviewHandler.Recipient_SubscriberObjectid=vw_subscriber.Objectid WHERE vw_Interviewhandler.ObjectId ='" + pInterviewHandlerObjectId + "'");
            builder.Append(" UNION SELECT 2 as ObjectType, vw_DistributionList.objectid, vw_DistributionList.DisplayName  FROM vw_InterviewHandler inner join vw_DistributionList ON vw_InterviewHandler.Recipient_DistributionListObjectid=vw_DistributionList.Objectid WHERE vw_Interviewhandler.ObjectId ='" + pInterviewHandlerObjectId + "'");
            this.PullReferencesFromDependencyQuery(builder.ToString(), pDisplayName);
        }

        /// <summary>
        /// Checks the four routing targets of a name lookup handler (exit, no input, no selection
        /// and zero) plus the distribution list used as its search scope.
        /// </summary>
        private void CheckForDependencies_NameLookupHandler(string pDirectoryHandlerObjectId, string pDisplayName)
        {
            Logger.Log("[debug] Entering CheckForDependencies_NameLookupHandler on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            pDirectoryHandlerObjectId = (pDirectoryHandlerObjectId ?? string.Empty).Replace("'", "''");
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT vw_handler.objecttype, vw_Handler.objectid, vw_Handler.DisplayName FROM vw_Handler inner join vw_DirectoryHandler  on vw_handler.objectid=vw_DirectoryHandler.Exit_TargetHandlerObjectID  WHERE vw_DirectoryHandler.objectid='" + pDirectoryHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT vw_handler.objecttype, vw_Handler.objectid, vw_Handler.DisplayName FROM vw_Handler inner join vw_DirectoryHandler  on vw_handler.objectid=vw_DirectoryHandler.NoInput_TargetHandlerObjectID  WHERE vw_DirectoryHandler.objectid='" + pDirectoryHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT vw_handler.objecttype, vw_Handler.objectid, vw_Handler.DisplayName FROM vw_Handler inner join vw_DirectoryHandler  on vw_handler.objectid=vw_DirectoryHandler.NoSelection_TargetHandlerObjectID  WHERE vw_DirectoryHandler.objectid='" + pDirectoryHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT vw_handler.objecttype, vw_Handler.objectid, vw_Handler.DisplayName FROM vw_Handler inner join vw_DirectoryHandler  on vw_handler.objectid=vw_DirectoryHandler.Zero_TargetHandlerObjectID  WHERE vw_DirectoryHandler.objectid='" + pDirectoryHandlerObjectId + "' and vw_handler.objecttype in (1,3,5,6)");
            builder.Append(" UNION SELECT 2 as ObjectType, vw_DistributionList.objectid, vw_DistributionList.DisplayName FROM vw_DistributionList inner join vw_DirectoryHandler  on vw_DistributionList.objectid=vw_DirectoryHandler.ScopeObjectDistributionListObjectID  WHERE vw_DirectoryHandler.objectid='" + pDirectoryHandlerObjectId + "'");
            this.PullReferencesFromDependencyQuery(builder.ToString(), pDisplayName);
        }

        /// <summary>
        /// Disposes the ConnectionServer passed to the constructor, so the caller must not keep
        /// using that server after this object is disposed.
        /// </summary>
        public void Dispose()
        {
            if (this._accessDatabaseHelper != null)
            {
                this._accessDatabaseHelper.Dispose();
            }
            if (this._connectionServer != null)
            {
                this._connectionServer.Dispose();
            }
        }

        /// <summary>
        /// Walks every selected row, runs the dependency query for its type and inserts what it
        /// finds, then rebuilds the dictionaries. It returns false only when the read of
        /// ObjectsToBackup fails or throws. A row whose ObjectType is not numeric stops the scan of
        /// the remaining rows, but the method still returns true.
        /// </summary>
        internal bool GatherDependencyInformation()
        {
            OleDbDataReader reader = null;
            Logger.Log("[debug] Entering GatherDependencyInformation on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            try
            {
                AccessDbFetchResult result = this._accessDatabaseHelper.FillDataReader("SELECT * FROM ObjectsToBackup WHERE selected=true", out reader, true);
                if (!result.Successful)
                {
                    Logger.Log("(error) fetching from ObjectsToBackup in GatherDependencyInformation on ConnectionLimitedBackupFunctions.cs:" + result.ToString());
                    return false;
                }
                while (reader.Read())
                {
                    int objectType;
                    if (!int.TryParse(reader["ObjectType"].ToString(), out objectType))
                    {
                        Logger.Log("(error) fetching object type in GatherDependencyInformation on ConnectionLimitedBackupFunctions.cs");
                        break;
                    }
                    switch (objectType)
                    {
                        // Subscriber and call handler rows share one query builder; the
                        // SubscriberObjectId column decides which subscriber-specific branches are
                        // added.
                        case (int)UnityObjectType.Subscriber:
                        case (int)UnityObjectType.CallHandler:
                            this.CheckForDependencies_CallHandler(reader["ObjectId"].ToString(), reader["SubscriberObjectId"].ToString(), reader["DisplayName"].ToString());
                            break;

                        // Post-greeting recordings are accepted but have no dependencies to
                        // follow.
                        case (int)UnityObjectType.PostGreetingRecording:
                            break;

                        case (int)UnityObjectType.InterviewHandler:
                            this.CheckForDependencies_InterviewHandler(reader["ObjectId"].ToString(), reader["DisplayName"].ToString());
                            break;

                        case (int)UnityObjectType.NameLookupHandler:
                            this.CheckForDependencies_NameLookupHandler(reader["ObjectId"].ToString(), reader["DisplayName"].ToString());
                            break;

                        // Types without a case, such as a selected distribution list row, are
                        // logged and skipped without stopping the loop.
                        default:
                            Logger.Log("(error) Invalid object type encountered in GatherDependencyInformation on ConnectionLimitedBackupFunctions.cs:" + reader["ObjectType"].ToString());
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log("(error) fetching from ObjectsToBackup in GatherDependencyInformation on ConnectionLimitedBackupFunctions.cs:" + exception.Message);
                return false;
            }
            finally
            {
                // The reader is disposed in finally, so it is released on the early returns as
                // well as after a normal pass.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            // Reached only when the scan did not fail, so the dictionaries reflect the rows just
            // inserted.
            this.UpdateListsOfBackupItems();
            return true;
        }

        /// <summary>
        /// Ignores the result of GatherDependencyInformation and rebuilds the lists afterwards, so
        /// the properties are refreshed even when gathering returned false before reaching its own
        /// rebuild.
        /// </summary>
        internal void UpdateDependencyInformation()
        {
            this.GatherDependencyInformation();
            this.UpdateListsOfBackupItems();
        }

        /// <summary>
        /// Runs one UNION dependency query on the server and turns each returned row into an
        /// ObjectsToBackup reference. A failed query is logged with the source object's display
        /// name, and an empty result adds nothing. A non-numeric type code stops processing of the
        /// remaining rows.
        /// </summary>
        private void PullReferencesFromDependencyQuery(string pQueryString, string pDisplayName)
        {
            Logger.Log("[debug] Entering PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            if (!string.IsNullOrEmpty(pQueryString))
            {
                DataTable table;
                DbFetchResult result = this._connectionServer.DatabaseFunctions.FillDataTableBlocking(pQueryString, out table, false);
                if (!result.Successful)
                {
                    Logger.Log(string.Format("(error) fetching dependency information in PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs. DisplayName={0}, Error={1}", pDisplayName, result.ToString()));
                }
                else if (table.Rows.Count != 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        Logger.Log("    Dependency information for object display name=" + row["DisplayName"].ToString());
                        int objectType;
                        if (!int.TryParse(row["ObjectType"].ToString(), out objectType))
                        {
                            Logger.Log("(error) invalid object type encountered in PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs:" + row["ObjectType"].ToString());
                            return;
                        }
                        switch (objectType)
                        {
                            case (int)UnityObjectType.DistributionList:
                                this.AddReferenceToObjectsToBackup(row["ObjectId"].ToString(), "", row["DisplayName"].ToString(), UnityObjectType.DistributionList);
                                break;

                            // A returned call handler may be a subscriber's primary handler, so
                            // its IsPrimary flag is fetched to decide the stored type. For
                            // example, a handler with IsPrimary 1 and recipient_SubscriberObjectId
                            // U is stored as a Subscriber row with ObjectId equal to the handler
                            // id and SubscriberObjectId U.
                            case (int)UnityObjectType.CallHandler:
                            {
                                DataTable callHandlerTable;
                                result = this._connectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT IsPrimary, recipient_SubscriberObjectId FROM vw_CallHandler WHERE ObjectId=?", out callHandlerTable, true, row["ObjectId"].ToString());
                                if (!result.Successful)
                                {
                                    Logger.Log(string.Format("(error) failed to fetch primary flag for call handler objectid=[{0}] in PullReferencesFromDependencyQuery on ConnectionLimitedBackupFunctions.cs:{1}", row["ObjectId"], result.ToString()));
                                }
                                else if (callHandlerTable.Rows[0]["IsPrimary"].ToString().Equals("1"))
                                {
                                    this.AddReferenceToObjectsToBackup(row["ObjectId"].ToString(), callHandlerTable.Rows[0]["recipient_SubscriberObjectId"].ToString(), row["DisplayName"].ToString(), UnityObjectType.Subscriber);
                                }
                                else
                                {
                                    // Non-primary handlers are stored with an empty
                                    // SubscriberObjectId, which later sends them down the
                                    // non-subscriber branch of CheckForDependencies_CallHandler.
                                    this.AddReferenceToObjectsToBackup(row["ObjectId"].ToString(), "", row["DisplayName"].ToString(), UnityObjectType.CallHandler);
                                }
                                break;
                            }
                            case (int)UnityObjectType.InterviewHandler:
                                this.AddReferenceToObjectsToBackup(row["ObjectId"].ToString(), "", row["DisplayName"].ToString(), UnityObjectType.InterviewHandler);
                                break;

                            case (int)UnityObjectType.NameLookupHandler:
                                this.AddReferenceToObjectsToBackup(row["ObjectId"].ToString(), "", row["DisplayName"].ToString(), UnityObjectType.NameLookupHandler);
                                break;

                            default:
                                Logger.Log("(error) invalid object type encountered in PullReferencesFromDependencyQuery:" + row["ObjectType"].ToString());
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks each user as selected, storing the primary call handler id as ObjectId and the
        /// user id as SubscriberObjectId. It then immediately gathers dependencies and refreshes
        /// the dictionaries. A null list throws NullReferenceException from the foreach before
        /// anything is written.
        /// </summary>
        internal void AddUsersToBackup(List<ConnectionUser> pUsers)
        {
            Logger.Log("[debug] Entering AddUsersToBackup on ConnectionLimitedBackupFunctions.cs", true, true, false, true);
            foreach (ConnectionUser user in pUsers)
            {
                // Unlike AddReferenceToObjectsToBackup, no existing-row check is made here before
                // the insert.
                this._accessDatabaseHelper.AddSingleRowToAccessTable("INSERT INTO ObjectsToBackup (ObjectId, SubscriberObjectId, ObjectType, DisplayName, Selected)", user.PrimaryCallHandlerObjectId, user.ObjectId, UnityObjectType.Subscriber, user.DisplayName, true);
            }
            this.UpdateDependencyInformation();
        }

        /// <summary>
        /// Rebuilds all five dictionaries from the current table contents; each call replaces its
        /// property with a new instance, so references obtained earlier keep the old contents.
        /// </summary>
        private void UpdateListsOfBackupItems()
        {
            this.BuildObjectsToBackupDictionary(UnityObjectType.Subscriber);
            this.BuildObjectsToBackupDictionary(UnityObjectType.CallHandler);
            this.BuildObjectsToBackupDictionary(UnityObjectType.InterviewHandler);
            this.BuildObjectsToBackupDictionary(UnityObjectType.NameLookupHandler);
            this.BuildObjectsToBackupDictionary(UnityObjectType.DistributionList);
        }

        /// <summary>
        /// Null until UpdateListsOfBackupItems has run once, which happens through
        /// GatherDependencyInformation, UpdateDependencyInformation or AddUsersToBackup; keys are
        /// handler ObjectIds.
        /// </summary>
        public Dictionary<string, LimitedBackupObject> CallHandlersToBackup { get; private set; }

        public Dictionary<string, LimitedBackupObject> DistributionListsToBackup { get; private set; }

        public Dictionary<string, LimitedBackupObject> InterviewHandlersToBackup { get; private set; }

        public Dictionary<string, LimitedBackupObject> NameLookupHandlersToBackup { get; private set; }

        /// <summary>
        /// Keyed by the subscriber's primary call handler id, which is the ObjectId column of
        /// subscriber rows; it holds the same objects as SubscribersToBackup_ByUserId.
        /// </summary>
        public Dictionary<string, LimitedBackupObject> SubscribersToBackup_ByCallHandlerId { get; private set; }

        /// <summary>
        /// Keyed by the SubscriberObjectId column, which holds the user's object id; it is replaced
        /// together with SubscribersToBackup_ByCallHandlerId on every rebuild.
        /// </summary>
        public Dictionary<string, LimitedBackupObject> SubscribersToBackup_ByUserId { get; private set; }
    }
}
