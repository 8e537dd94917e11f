/*
 * Copies Unity Connection configuration rows into tables of an Access MDB backup file. It covers
 * interview handlers and their questions, name lookup (directory) handlers and their greetings,
 * public distribution list membership, fax servers, external services and per-subscriber external
 * service mappings. Each exporter reads rows from a server view through
 * _connectionServer.DatabaseFunctions, then for every row clears the shared _accessDatabaseHelper,
 * adds column/value pairs and commits them to one named table, so ClearValues must come before
 * each row's AddValue calls. Recordings are not written here: their stream file names are queued
 * with _streamFilesFunctions, together with the table, column and WHERE clause that later locate
 * the row that receives the audio. Directory handlers are filtered by backup mode against the
 * LimitedBackupFunctions and TenantBackupFunctions dictionaries, keyed by object ID.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    internal partial class ConnectionDataBackupFunctions : IDisposable
    {
        /// <summary>
        /// Writes one Interviewers row from the reader's current row, so the caller must already
        /// have advanced the reader with Read(). The voice name recording is queued only after the
        /// row commits.
        /// </summary>
        private void AddInterviewHandlerToMdbFile(OdbcDataReader pInterviewHandlerReader)
        {
            // The trailing true flag marks this as a debug-level entry, matching the other
            // "[debug]" entry logs in this class.
            Logger.Log("[debug] Entering AddInterviewHandlerToMdbFile in ConnectionDataBackupFunctions.cs", true, false, false, true);
            _accessDatabaseHelper.ClearValues();
            // DisplayName is passed as the raw column object, while the other columns go through
            // ToString(); a DBNull column therefore becomes an empty string for those columns.
            _accessDatabaseHelper.AddValue("DisplayName", pInterviewHandlerReader["DisplayName"]);
            _accessDatabaseHelper.AddValue("ObjectID", pInterviewHandlerReader["ObjectID"].ToString());
            _accessDatabaseHelper.AddValue("DispatchDelivery", pInterviewHandlerReader["DispatchDelivery"].ToString());
            _accessDatabaseHelper.AddValue("DTMFAccessID", pInterviewHandlerReader["DTMFAccessID"].ToString());
            _accessDatabaseHelper.AddValue("AfterMessageAction", pInterviewHandlerReader["AfterMessage_Action"].ToString());
            _accessDatabaseHelper.AddValue("AfterMessageConversation", pInterviewHandlerReader["AfterMessage_TargetConversation"].ToString());
            _accessDatabaseHelper.AddValue("AfterMessageObjectID", pInterviewHandlerReader["AfterMessage_TargetHandlerObjectId"].ToString());
            // The "as short?" cast gives null when the column is DBNull or holds a type other than
            // a boxed short, so GetObjectIDType then receives a null action together with the
            // conversation name.
            var AfterMessageObjectIDType = GetObjectIDType(pInterviewHandlerReader["AfterMessage_Action"] as short?,
                pInterviewHandlerReader["AfterMessage_TargetConversation"].ToString());
            _accessDatabaseHelper.AddValue("AfterMessageObjectIDType", AfterMessageObjectIDType);
            _accessDatabaseHelper.AddValue("Language", pInterviewHandlerReader["Language"].ToString());
            _accessDatabaseHelper.AddValue("PartitionObjectID", pInterviewHandlerReader["PartitionObjectID"].ToString());
            _accessDatabaseHelper.AddValue("SendUrgentMsg", pInterviewHandlerReader["SendUrgentMsg"].ToString());
            _accessDatabaseHelper.AddValue("UseCallerLanguage", pInterviewHandlerReader["UseCallLanguage"].ToString());
            _accessDatabaseHelper.AddValue("UseDefaultLanguage", pInterviewHandlerReader["UseDefaultLanguage"].ToString());
            // An empty distribution-list ID, which is also what a DBNull column turns into through
            // ToString(), selects the subscriber column and the Subscriber type. Any non-empty ID
            // selects the distribution list and the DistributionList type, so exactly one
            // recipient kind is stored per handler.
            if (string.IsNullOrEmpty(pInterviewHandlerReader["Recipient_DistributionListObjectId"].ToString()))
            {
                _accessDatabaseHelper.AddValue("RecipientObjectID", pInterviewHandlerReader["Recipient_SubscriberObjectID"].ToString());
                _accessDatabaseHelper.AddValue("RecipientObjectIDType", UnityObjectType.Subscriber);
            }
            else
            {
                _accessDatabaseHelper.AddValue("RecipientObjectID", pInterviewHandlerReader["Recipient_DistributionListObjectID"].ToString());
                _accessDatabaseHelper.AddValue("RecipientObjectIDType", UnityObjectType.DistributionList);
            }

            // If the commit fails, the method returns before queueing the voice name, so no
            // download is queued for a row that was never written to the MDB.
            if (!_accessDatabaseHelper.CommitValues("Interviewers"))
            {
                Logger.Log("(error) Adding handler to AccessMDB file in AddInterviewHandlerToMdbFile on ConnectionDataBackupFunctions.cs", true, true);
                return;
            }
            Logger.Log("    Top level interview handler details added to MDB");
            // An empty VoiceName means no recording exists; the Interviewers row stays in the MDB
            // without audio.
            if (pInterviewHandlerReader["VoiceName"].ToString().Length == 0)
            {
                Logger.Log("    No voice name recorded for this interview handler");
                return;
            }

            // Later locates this handler's Interviewers row by ObjectId, where the downloaded
            // audio goes into the VoiceName column; for ObjectID abc the clause is ObjectId='abc'.
            var WhereClause = $"ObjectId='{pInterviewHandlerReader["ObjectID"]}'";

            // Arguments in order: stream kind, description for logs, owning object type, display
            // name, row locator, target table, target column, and the server stream file name to
            // fetch.
            _streamFilesFunctions.AddStreamToDownload(StreamObjectType.VoiceName, "Voice Name",
                    UnityObjectType.InterviewHandler,
            pInterviewHandlerReader["DisplayName"].ToString(),
            WhereClause,
            "Interviewers", "VoiceName", pInterviewHandlerReader["VoiceName"].ToString());
            Logger.Log("    Voice name added to the queue for download:." + pInterviewHandlerReader["VoiceName"]);
        }

        /// <summary>
        /// Exports the active questions of one interview handler into InterviewQuestions and queues
        /// each question's recording, keyed by handler ID plus question number.
        /// </summary>
        private void ExportInterviewHandlerQuestions(string pInterviewHandlerObjectId, string pInterviewerDisplayName)
        {
            Logger.Log("[debug] Entering ExportInterviewHandlerQuestions in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            // Both the server and MDB connections must be usable before anything is read or
            // written; otherwise the method logs the reason and exports nothing.
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in ExportInterviewHandlerQuestions on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting Interview Handler questions for interviewer:" + pInterviewerDisplayName, true, true);
            // The ? placeholder is an ODBC positional parameter, bound to
            // pInterviewHandlerObjectId by the fill call; only rows with IsActive='1' are
            // exported.
            var SqlQuery = "select * FROM vw_InterviewHandlerQuestion WHERE IsActive='1' AND InterviewHandlerObjectID=?";
            DataTable dteInterviewHandlerQuestions;
            // Loads the whole result into an in-memory DataTable before the loop starts, instead
            // of streaming it through a reader while MDB writes happen.
            var FillResult = _connectionServer.DatabaseFunctions.FillDataTableBlocking(SqlQuery, out dteInterviewHandlerQuestions, false, pInterviewHandlerObjectId);
            if (!FillResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportInterviewHandlerQuestions on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
                return;
            }

            foreach (DataRow Dr in dteInterviewHandlerQuestions.Rows)
            {
                _accessDatabaseHelper.ClearValues();
                // QuestionNumber is stored as Alias, and together with ParentObjectID it is what
                // the WHERE clause built below uses to find this row again.
                _accessDatabaseHelper.AddValue("Alias", Dr["QuestionNumber"]);
                _accessDatabaseHelper.AddValue("MaxMsgLength", Dr["MaxMsgLength"]);
                _accessDatabaseHelper.AddValue("ParentObjectID", Dr["InterviewHandlerObjectID"]);
                _accessDatabaseHelper.AddValue("StreamText", Dr["StreamText"]);
                // A failed commit returns at once, so later questions for this handler are not
                // exported and the DataTable dispose at the end is not reached.
                if (!_accessDatabaseHelper.CommitValues("InterviewQuestions"))
                {
                    Logger.Log("(error) Adding handler to AccessMDB file in ExportInterviewHandlerQuestions on ConnectionDataBackupFunctions.cs", true, true);
                    return;
                }
                Logger.Log("    Top level interview handler question details added to MDB for question#:" + Dr["QuestionNumber"]);
                // A question without a VoiceFile keeps its MDB row, including StreamText, but has
                // no download queued.
                if (Dr["VoiceFile"].ToString().Length == 0)
                {
                    Logger.Log("    No question recorded for this interview handler question");
                }
                else
                {

                    // For handler h1 and question 3 the clause is ParentObjectId='h1' AND
                    // Alias='3', which picks one question row among the several that share the
                    // same parent.
                    var WhereClause = $"ParentObjectId='{Dr["InterviewHandlerObjectID"]}' AND Alias='{Dr["QuestionNumber"]}'";

                    // The description carries the question number, for example "Interviewer
                    // Question #3", so queued downloads can be told apart in logs.
                    _streamFilesFunctions.AddStreamToDownload(StreamObjectType.InterviewHandlerQuestion, "Interviewer Question #" + Dr["QuestionNumber"],
                        UnityObjectType.InterviewHandler,
                        pInterviewerDisplayName,
                        WhereClause,
                        "InterviewQuestions", "Stream", Dr["VoiceFile"].ToString());
                    Logger.Log("    Interviewer question added to the queue for download:." + Dr["VoiceFile"]);
                }
            }
            //clean up Datatable
            try
            {
                // Disposal is wrapped so that a failure here is only logged as a warning and does
                // not abort the calling export.
                dteInterviewHandlerQuestions.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportInterviewHandlerQuestions:" + e.Message, true, true);
            }
        }

        #region NameLookupHandlers
        /// <summary>
        /// Streams every row of vw_DirectoryHandler and keeps only the handlers the current backup
        /// mode selects. Each kept handler is written to the MDB, and on servers at version 8.0.0
        /// or later its custom greetings are exported too.
        /// </summary>
        internal void ExportNameLookupHandlers()
        {
            Logger.Log("[debug] Entering ExportNameLookupHandlers in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            // Returns without touching the reader when a connection is not usable, so the Close
            // call at the end is reached only after a fill attempt.
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in ExportNameLookupHandlers on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting Name Lookup Handler data", true, true);
            OdbcDataReader dteNameLookupHandlers;
            // Unlike the question export, this uses a forward-only reader, and
            // AddDirectoryHandlerDataToMdb reads columns from it while it is positioned on each
            // row.
            var FillResult = _connectionServer.DatabaseFunctions.FillDataReader("select * from vw_DirectoryHandler", out dteNameLookupHandlers);
            if (!FillResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportNameLookupHandlers on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
            }
            else
            {
                while (dteNameLookupHandlers.Read())
                {
                    // Full backup keeps every handler. Hot and limited modes keep only handlers
                    // whose ObjectId is a key in
                    // LimitedBackupFunctions.NameLookupHandlersToBackup, and tenant backup keeps
                    // only keys in TenantBackupFunctions.DirectoryHandlersToBackup. Any other mode
                    // keeps none.
                    if (GlobalItems.BackupMode == COBRASBackupType.FullBackup ||
                        ((GlobalItems.BackupMode == COBRASBackupType.HotMode || GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode) &&
                         LimitedBackupFunctions.NameLookupHandlersToBackup.ContainsKey(dteNameLookupHandlers["ObjectId"].ToString())) ||
                        (GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                         TenantBackupFunctions.DirectoryHandlersToBackup.ContainsKey(dteNameLookupHandlers["ObjectId"].ToString())))
                    {
                        Logger.Log($"** Processing name lookup handler display name[{dteNameLookupHandlers["DisplayName"]}] **");
                        // Passes the reader while it sits on the current row; the callee must not
                        // advance it.
                        AddDirectoryHandlerDataToMdb(dteNameLookupHandlers);
                        // Greetings are requested only on 8.0.0 or later, the same version test
                        // that decides whether UseCustomGreeting is written for the handler row.
                        if (_connectionServer.IsConnectionVersionAtLeast(8, 0, 0))
                        {
                            // Runs after the handler row has been written, and issues its own
                            // blocking query while this reader is still open.
                            AddDirectoryHandlerGreetings(dteNameLookupHandlers["ObjectID"].ToString(), dteNameLookupHandlers["DisplayName"].ToString());
                        }
                    }
                }
            }

            try
            {
                // Reached after both a failed and a successful fill; any exception from Close is
                // caught and logged as a warning instead of propagating.
                dteNameLookupHandlers.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportNameLookupHandlers:" + e.Message, true, true);
            }
        }

        /// <summary>
        /// Writes one NameLookupHandlers row from the reader's current row. Four action groups
        /// (Exit, NoInput, NoSelection, Zero) each store the action, the target conversation, the
        /// target handler ID and a type derived by GetObjectIDType. The voice name is queued only
        /// if the row commits.
        /// </summary>
        private void AddDirectoryHandlerDataToMdb(OdbcDataReader pDirectoryHandlerReader)
        {
            Logger.Log("[debug] Entering AddDirectoryHandlerDataToMdb in ConnectionDataBackupFunctions.cs", true, false, false, true);
            // The try covers every column read and the commit, so a missing column or a conversion
            // error is logged and the method returns without queueing a voice name.
            try
            {
                _accessDatabaseHelper.ClearValues();
                _accessDatabaseHelper.AddValue("DisplayName", pDirectoryHandlerReader["DisplayName"]);
                _accessDatabaseHelper.AddValue("ObjectID", pDirectoryHandlerReader["ObjectID"].ToString());
                _accessDatabaseHelper.AddValue("DTMFAccessID", pDirectoryHandlerReader["DTMFAccessID"].ToString());
                _accessDatabaseHelper.AddValue("VoiceEnabled", pDirectoryHandlerReader["VoiceEnabled"].ToString());
                _accessDatabaseHelper.AddValue("AutoRoute", pDirectoryHandlerReader["AutoRoute"].ToString());
                _accessDatabaseHelper.AddValue("EndDialDelay", pDirectoryHandlerReader["EndDialDelay"].ToString());
                _accessDatabaseHelper.AddValue("Language", pDirectoryHandlerReader["Language"].ToString());
                _accessDatabaseHelper.AddValue("MaxMatches", pDirectoryHandlerReader["MaxMatches"].ToString());
                _accessDatabaseHelper.AddValue("MenuStyle", pDirectoryHandlerReader["MenuStyle"].ToString());
                _accessDatabaseHelper.AddValue("PartitionObjectID", pDirectoryHandlerReader["PartitionObjectID"].ToString());
                _accessDatabaseHelper.AddValue("PlayAllNames", pDirectoryHandlerReader["PlayAllNames"].ToString());
                _accessDatabaseHelper.AddValue("SayCity", pDirectoryHandlerReader["SayCity"].ToString());
                _accessDatabaseHelper.AddValue("SayDepartment", pDirectoryHandlerReader["SayDepartment"].ToString());
                _accessDatabaseHelper.AddValue("SpeechConfidenceThreshold", pDirectoryHandlerReader["SpeechConfidenceThreshold"].ToString());
                _accessDatabaseHelper.AddValue("SayExtension", pDirectoryHandlerReader["SayExtension"].ToString());
                _accessDatabaseHelper.AddValue("SearchByFirstName", pDirectoryHandlerReader["SearchByFirstName"].ToString());
                _accessDatabaseHelper.AddValue("SearchScope", pDirectoryHandlerReader["SearchScope"].ToString());
                _accessDatabaseHelper.AddValue("SearchScopeObjectID", pDirectoryHandlerReader["SearchScopeObjectID"].ToString());
                _accessDatabaseHelper.AddValue("StartDialDelay", pDirectoryHandlerReader["StartDialDelay"].ToString());
                _accessDatabaseHelper.AddValue("Tries", pDirectoryHandlerReader["Tries"].ToString());
                _accessDatabaseHelper.AddValue("Undeletable", pDirectoryHandlerReader["Undeletable"].ToString());
                _accessDatabaseHelper.AddValue("UseCallLanguage", pDirectoryHandlerReader["UseCallLanguage"].ToString());
                _accessDatabaseHelper.AddValue("UseDefaultLanguage", pDirectoryHandlerReader["UseDefaultLanguage"].ToString());
                _accessDatabaseHelper.AddValue("UseStarToExit", pDirectoryHandlerReader["UseStarToExit"].ToString());
                // The source columns use underscores (Exit_Action), while the MDB columns do not
                // (ExitAction); the same renaming applies to the other three action groups.
                _accessDatabaseHelper.AddValue("ExitAction", pDirectoryHandlerReader["Exit_Action"].ToString());
                _accessDatabaseHelper.AddValue("ExitConversation", pDirectoryHandlerReader["Exit_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("ExitObjectID", pDirectoryHandlerReader["Exit_TargetHandlerObjectID"].ToString());
                // TargetObjectType is reused for each action group; every group overwrites it just
                // before its own AddValue call.
                var TargetObjectType = GetObjectIDType(pDirectoryHandlerReader["Exit_Action"] as short?,
                    pDirectoryHandlerReader["Exit_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("ExitObjectIDType", TargetObjectType);
                _accessDatabaseHelper.AddValue("NoInputAction", pDirectoryHandlerReader["NoInput_Action"].ToString());
                _accessDatabaseHelper.AddValue("NoInputConversation", pDirectoryHandlerReader["NoInput_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("NoInputObjectID", pDirectoryHandlerReader["NoInput_TargetHandlerObjectID"].ToString());
                TargetObjectType = GetObjectIDType(pDirectoryHandlerReader["NoInput_Action"] as short?,
                    pDirectoryHandlerReader["NoInput_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("NoInputObjectIDType", TargetObjectType);
                _accessDatabaseHelper.AddValue("NoSelectionAction", pDirectoryHandlerReader["NoSelection_Action"].ToString());
                _accessDatabaseHelper.AddValue("NoSelectionConversation", pDirectoryHandlerReader["NoSelection_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("NoSelectionObjectID", pDirectoryHandlerReader["NoSelection_TargetHandlerObjectID"].ToString());
                TargetObjectType = GetObjectIDType(pDirectoryHandlerReader["NoSelection_Action"] as short?,
                    pDirectoryHandlerReader["NoSelection_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("NoSelectionObjectIDType", TargetObjectType);
                _accessDatabaseHelper.AddValue("ZeroAction", pDirectoryHandlerReader["Zero_Action"].ToString());
                _accessDatabaseHelper.AddValue("ZeroConversation", pDirectoryHandlerReader["Zero_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("ZeroObjectID", pDirectoryHandlerReader["Zero_TargetHandlerObjectID"].ToString());
                TargetObjectType = GetObjectIDType(pDirectoryHandlerReader["Zero_Action"] as short?,
                    pDirectoryHandlerReader["Zero_TargetConversation"].ToString());
                _accessDatabaseHelper.AddValue("ZeroObjectIDType", TargetObjectType);
                // UseCustomGreeting is added only for 8.0.0 and later, so on older servers the row
                // is committed without that column.
                if (_connectionServer.IsConnectionVersionAtLeast(8, 0, 0))
                {
                    _accessDatabaseHelper.AddValue("UseCustomGreeting", pDirectoryHandlerReader["UseCustomGreeting"].ToString());
                }

                // Commits the row to NameLookupHandlers; a failure returns before the voice name
                // logic below runs.
                if (!_accessDatabaseHelper.CommitValues("NameLookupHandlers"))
                {
                    Logger.Log("(error) Adding handler to AccessMDB file in AddDirectoryHandlerDataToMdb on ConnectionDataBackupFunctions.cs", true, true);
                    return;
                }
            }
            catch (Exception e)
            {
                Logger.Log("(error) in AddDirectoryHandlerDatatoMdb:" + e, true, true);
                return;
            }

            Logger.Log("    Top level name lookup handler details added to MDB");
            // This check sits outside the try and is reached only after a successful commit; an
            // empty VoiceName leaves the row without audio.
            if (pDirectoryHandlerReader["VoiceName"].ToString().Length == 0)
            {
                Logger.Log("    No voice name recorded for this name lookup handler");
                return;
            }

            // Locates the handler row by ObjectId so the downloaded recording can be stored in its
            // VoiceName column.
            var WhereClause = $"ObjectId='{pDirectoryHandlerReader["ObjectID"]}'";

            _streamFilesFunctions.AddStreamToDownload(StreamObjectType.VoiceName, "Voice Name",
                UnityObjectType.NameLookupHandler, pDirectoryHandlerReader["DisplayName"].ToString(),
                WhereClause,
                "NameLookupHandlers", "VoiceName", pDirectoryHandlerReader["VoiceName"].ToString());
            Logger.Log("    Voice name added to the queue for download: " + pDirectoryHandlerReader["VoiceName"]);
        }

        /// <summary>
        /// For one directory handler, inserts a CUC_DirectoryHandlerGreetings row for each prompt
        /// stream file that has a recording, and queues that recording against the new row's
        /// auto-increment index.
        /// </summary>
        private void AddDirectoryHandlerGreetings(string pDirectoryHandlerObjectId, string pDirectoryHandlerDisplayName)
        {
            Logger.Log("[debug] Entering AddDirectoryHandlerGreetings in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in AddDirectoryHandlerGreetings on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting name lookup handler greetings for handler :" + pDirectoryHandlerDisplayName, true, true);
            // The ? parameter is bound to pDirectoryHandlerObjectId, so only that handler's prompt
            // rows come back.
            var SqlQuery = "SELECT * FROM vw_DirectoryHandlerPromptStreamFile WHERE DirectoryHandlerObjectID=?";
            DataTable dteDirectoryhandlerGreetings;
            // Loads all greeting rows into memory before the loop, as the question export does.
            var FillResult = _connectionServer.DatabaseFunctions.FillDataTableBlocking(SqlQuery, out dteDirectoryhandlerGreetings, false, pDirectoryHandlerObjectId);
            if (!FillResult.Successful)
            {
                Logger.Log(
                    "(error) fetching data in AddDirectoryHandlerGreetings on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
                return;
            }
            foreach (DataRow Dr in dteDirectoryhandlerGreetings.Rows)
            {
                // Applies the same backup-mode filter as ExportNameLookupHandlers, now keyed on
                // the row's DirectoryHandlerObjectId. Rows that fail the filter are skipped
                // without any log entry.
                if(GlobalItems.BackupMode == COBRASBackupType.FullBackup || 
                  ((GlobalItems.BackupMode == COBRASBackupType.LimitedBackupMode || GlobalItems.BackupMode == COBRASBackupType.HotMode) &&
                   LimitedBackupFunctions.NameLookupHandlersToBackup.ContainsKey(Dr["DirectoryHandlerObjectId"].ToString())) ||
                   (GlobalItems.BackupMode == COBRASBackupType.TenantBackup &&
                   TenantBackupFunctions.DirectoryHandlersToBackup.ContainsKey(Dr["DirectoryHandlerObjectId"].ToString())))
                {
                    // Rows with an empty streamfile get no MDB row at all, unlike interview
                    // questions, which keep their row without audio.
                    if (Dr["streamfile"].ToString().Length == 0)
                    {
                        Logger.Log("    No question recorded for this interview handler question");
                    }
                    else
                    {
                        // Inserts the handler ID and LanguageCode and returns the new row's
                        // auto-increment value. Several greetings can share one handler ID, so
                        // that value is the only key that singles out this row.
                        var AutoIncField = _accessDatabaseHelper.AddSingleRowToAccessTable(
                            "INSERT INTO CUC_DirectoryHandlerGreetings (DirectoryHandlerObjectID, LanguageCode)",
                            pDirectoryHandlerObjectId, Dr["LanguageCode"]);
                        // Any value below 1 is treated as a failed insert; the method returns, and
                        // later greetings for this handler are skipped.
                        if (AutoIncField < 1)
                        {
                            Logger.Log("(error) inserting new greeeting into CUC_DirectoryHandlerGreetings in AddDirectoryHandlerGreetins on ConnectionDataBackupFunctions.cs", true, true);
                            return;
                        }

                        // With an auto-increment value of 7 the clause is index=7, so the
                        // downloaded audio lands in exactly the row just inserted.
                        var WhereClause = $"index={AutoIncField}";

                        // Stores the downloaded audio in the Greeting column of
                        // CUC_DirectoryHandlerGreetings.
                        _streamFilesFunctions.AddStreamToDownload(StreamObjectType.NameLookupHandlerGreeting, "Name lookup handler custom greeting",
                         UnityObjectType.NameLookupHandler,
                         pDirectoryHandlerDisplayName,
                         WhereClause,
                         "CUC_DirectoryHandlerGreetings", "Greeting", Dr["streamfile"].ToString());
                        Logger.Log("    Name lookup handler custom greeting added to the queue for download:." + Dr["streamfile"]);
                    }
                }
            }
        }

        #endregion

        #region PublicDistributionList
        /// <summary>
        /// Reads the distribution lists already stored in the MDB's PublicDistributionLists table,
        /// so those lists must be exported first. For each list it asks the server for the members
        /// and writes them to PublicDistributionListMembers.
        /// </summary>
        internal void ExportPublicDistributionListMembership()
        {
            Logger.Log("[debug] Entering ExportPublicDistributionListMembership in ConnectionDataBackupFunctions.cs", true, false, false, true);
            OleDbDataReader dtePublicDistributionLists;
            var SqlQuery = "SELECT * FROM PublicDistributionLists";
            // This query goes to the Access file through OleDb, not to the server; the server is
            // queried per list inside the loop.
            var dbFetchResult = _accessDatabaseHelper.FillDataReader(SqlQuery, out dtePublicDistributionLists);

            if (!dbFetchResult.Successful)
            {
                Logger.Log("(error) fetching public distribution list information in ExportPublicDistributionListMembership:" +
                    dbFetchResult, true, true);
                return;
            }

            // The Access reader stays open while each list's server reader is opened, read and
            // closed in turn.
            while (dtePublicDistributionLists.Read())
            {
                Logger.Log("    Processing membership for list: " + dtePublicDistributionLists["Alias"], true, true);
                // The ? parameter is bound to the current list's ObjectId.
                SqlQuery = "SELECT * FROM vw_DistributionListMember WHERE DistributionListObjectID=?";
                OdbcDataReader odrDistributionListMembership;
                var membershipFetchResult = _connectionServer.DatabaseFunctions.FillDataReader(SqlQuery,
                    out odrDistributionListMembership, false,
                    dtePublicDistributionLists["ObjectId"].ToString());

                if (!membershipFetchResult.Successful)
                {
                    Logger.Log("(error) fetching membership data for list:" + membershipFetchResult, true, true);
                    // A failed membership fetch breaks out of the outer loop, so the remaining
                    // lists are skipped and execution moves on to dispose the Access reader.
                    break;
                }

                while (odrDistributionListMembership.Read())
                {
                    // Members with an empty or null Alias are logged with their ObjectId and
                    // skipped; nothing is written for them.
                    if (odrDistributionListMembership["Alias"].ToString().Length == 0)
                    {
                        Logger.Log(
                            "(warning)  distribution list member with empty/null alias encountered in ExportPublicDistributionListMembership. ObjectID=" +
                            odrDistributionListMembership["ObjectId"],
                            true, true);
                        continue;
                    }
                    else
                    {
                        _accessDatabaseHelper.ClearValues();
                        // Both the member user ID and the member distribution list ID are copied
                        // as raw column objects, so whichever of the two is empty in the source
                        // stays empty in the MDB row.
                        _accessDatabaseHelper.AddValue("DLObjectID", odrDistributionListMembership["DistributionListObjectID"]);
                        _accessDatabaseHelper.AddValue("SubscriberObjectID", odrDistributionListMembership["MemberUserOBjectID"]);
                        _accessDatabaseHelper.AddValue("SubscriberAlias", odrDistributionListMembership["Alias"]);
                        _accessDatabaseHelper.AddValue("DistributionListMemberObjectId",
                            odrDistributionListMembership["MemberDistributionListObjectId"]);
                        // On a failed commit, both the membership reader and the Access reader are
                        // released before returning, because the normal cleanup at the end is
                        // skipped.
                        if (!_accessDatabaseHelper.CommitValues("PublicDistributionListMembers"))
                        {
                            Logger.Log(
                                "(error) Adding handler to AccessMDB file in ExportPublicDistributionListMembership on ConnectionDataBackupFunctions.cs",
                                true, true);
                            odrDistributionListMembership.Close();
                            dtePublicDistributionLists.Dispose();
                            return;
                        }
                    }
                }
                // Each list's server reader is closed before the next list's query opens a new
                // one.
                odrDistributionListMembership.Close();
            }

            //clean up OLEDBReader
            dtePublicDistributionLists.Dispose();
        }
        #endregion

        internal void ExportConfigurationData()
        {
        }

        /// <summary>
        /// Copies each fax server's ObjectID and FaxServerName into CUC_FaxServer. All rows are
        /// exported, whatever the backup mode.
        /// </summary>
        internal void ExportFaxServerData()
        {
            Logger.Log("[debug] Entering ExportFaxServerData in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in ExportFaxServerData on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting fax server data", true, true);
            OdbcDataReader dteFaxServerData;
            // Only the two needed columns are selected, so the reader holds no other fields.
            var FillResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectID, FaxServerName FROM vw_FaxServer", out dteFaxServerData);
            if (!FillResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportFaxServerData on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
            }
            else
            {
                while (dteFaxServerData.Read())
                {
                    _accessDatabaseHelper.ClearValues();
                    _accessDatabaseHelper.AddValue("ObjectID", dteFaxServerData["ObjectID"]);
                    _accessDatabaseHelper.AddValue("FaxServerName", dteFaxServerData["FaxServerName"]);
                    // A failed commit breaks out of the loop, so later fax servers are skipped but
                    // the reader is still closed below.
                    if (!_accessDatabaseHelper.CommitValues("CUC_FaxServer"))
                    {
                        Logger.Log("(error) Adding data to AccessMDB file in ExportFaxServerData on ConnectionDataBackupFunctions.cs", true, true);
                        break;
                    }
                }
            }

            //clean up OLEDBReader
            try
            {
                // Any exception from Close is caught and logged as a warning, so it does not stop
                // the overall export.
                dteFaxServerData.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportFaxServerData:" + e.Message, true, true);
            }
        }

        /// <summary>
        /// Copies each subscriber-to-external-service mapping into
        /// CUC_SubscriberExternalServiceMap. The set of columns depends on the server version, and
        /// no backup-mode filter is applied.
        /// </summary>
        internal void ExportExternalServiceMap()
        {
            Logger.Log("[debug] Entering ExportExternalServiceMap in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in ExportExternalServiceMap on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting external services map data", true, true);
            OdbcDataReader dteExternalServiceMap;
            var FillResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT * FROM vw_SubscriberExternalServiceMap", out dteExternalServiceMap);
            if (!FillResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportExternalServiceMap on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
            }
            else
            {
                while (dteExternalServiceMap.Read())
                {
                    _accessDatabaseHelper.ClearValues();
                    // Columns are added according to the server version. A version 9 server gets
                    // both the two version-9 columns and the three 7.0.2 columns, an 8.5 server
                    // gets only the three 7.0.2 columns, and servers older than 7.0.2 get neither,
                    // which keeps reads away from columns the view may not have.
                    if (_connectionServer.IsConnectionVersionAtLeast(9))
                    {
                        _accessDatabaseHelper.AddValue("EmailAddressUseCorp", dteExternalServiceMap["EmailAddressUseCorp"]);
                        _accessDatabaseHelper.AddValue("EnableMailboxSynchCapability", dteExternalServiceMap["EnableMailboxSynchCapability"]);
                    }

                    if (_connectionServer.IsConnectionVersionAtLeast(7, 0, 2))
                    {
                        _accessDatabaseHelper.AddValue("IsPrimaryMeetingService", dteExternalServiceMap["IsPrimaryMeetingService"]);
                        _accessDatabaseHelper.AddValue("EnableCalendarCapability", dteExternalServiceMap["EnableCalendarCapability"]);
                        _accessDatabaseHelper.AddValue("EnableMeetingCapability", dteExternalServiceMap["EnableMeetingCapability"]);
                    }
                    // These columns are added on every server version, after any version-dependent
                    // ones.
                    _accessDatabaseHelper.AddValue("EmailAddress", dteExternalServiceMap["EmailAddress"]);
                    _accessDatabaseHelper.AddValue("EnableTTSOfEmailCapability", dteExternalServiceMap["EnableTTSOfEmailCapability"]);
                    _accessDatabaseHelper.AddValue("ExternalServiceObjectID", dteExternalServiceMap["ExternalServiceObjectID"]);
                    _accessDatabaseHelper.AddValue("LoginType", dteExternalServiceMap["LoginType"]);
                    _accessDatabaseHelper.AddValue("SubscriberObjectID", dteExternalServiceMap["SubscriberObjectID"]);
                    _accessDatabaseHelper.AddValue("UserID", dteExternalServiceMap["UserID"]);
                    _accessDatabaseHelper.AddValue("UserPassword", dteExternalServiceMap["UserPassword"]);
                    _accessDatabaseHelper.AddValue("UserProfileNumber", dteExternalServiceMap["UserProfileNumber"]);

                    // A failed commit stops the loop, skipping later mappings, and execution still
                    // reaches the reader Close below.
                    if (!_accessDatabaseHelper.CommitValues("CUC_SubscriberExternalServiceMap"))
                    {
                        Logger.Log("(error) Adding data to AccessMDB file in ExportExternalServiceMap on ConnectionDataBackupFunctions.cs", true, true);
                        break;
                    }
                }
            }

            //clean up OLEDBReader
            try
            {
                // A failure here is only logged as a warning.
                dteExternalServiceMap.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportExternalServiceMap:" + e.Message, true, true);
            }
        }

        /// <summary>
        /// Copies each external service's ObjectID, DisplayName, ServerType and Server into
        /// CUC_ExternalService for all rows, with no version or backup-mode filtering.
        /// </summary>
        internal void ExportExternalServicesData()
        {
            Logger.Log("[debug] Entering ExportExternalServicesData in ConnectionDataBackupFunctions.cs", true, false, false, true);
            string dbError;
            if (!DatabaseConnectionsOk(out dbError))
            {
                Logger.Log("(error) in ExportExternalServicesData on ConnectionDataBackuFunctions:" + dbError, true, true);
                return;
            }
            Logger.Log("    Exporting external services data", true, true);
            OdbcDataReader dteExternalServicesData;
            // The SELECT names exactly the four columns that are copied below.
            var FillResult = _connectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectID, Server, DisplayName, ServerType FROM vw_ExternalService", out dteExternalServicesData);
            if (!FillResult.Successful)
            {
                Logger.Log("(error) fetching data in ExportExternalServicesData on connectionDataBackupFunctions.cs:\n" +
                    FillResult, true, true);
            }
            else
            {
                while (dteExternalServicesData.Read())
                {
                    _accessDatabaseHelper.ClearValues();
                    _accessDatabaseHelper.AddValue("ObjectID", dteExternalServicesData["ObjectID"]);
                    _accessDatabaseHelper.AddValue("DisplayName", dteExternalServicesData["DisplayName"]);
                    _accessDatabaseHelper.AddValue("ServerType", dteExternalServicesData["ServerType"]);
                    _accessDatabaseHelper.AddValue("Server", dteExternalServicesData["Server"]);
                    // The first failed commit ends the loop, so any remaining services are not
                    // written, and the reader is still closed afterwards.
                    if (!_accessDatabaseHelper.CommitValues("CUC_ExternalService"))
                    {
                        Logger.Log("(error) Adding data to AccessMDB file in ExportExternalServicesData on ConnectionDataBackupFunctions.cs", true, true);
                        break;
                    }
                }
            }

            //clean up OLEDBReader
            try
            {
                // Close runs on both the failed-fill path and the success path; exceptions are
                // logged as warnings and not rethrown.
                dteExternalServicesData.Close();
            }
            catch (Exception e)
            {
                Logger.Log("(warning) failed to close/dispose of data reader in ExportExternalServicesData:" + e.Message, true, true);
            }
        }
    }
}
