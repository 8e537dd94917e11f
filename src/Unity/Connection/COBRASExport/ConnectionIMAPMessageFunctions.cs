using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    // ******************************************************************************************************************************
    internal class ConnectionIMAPMessageFunctions : IDisposable
    {
        private readonly string _secureMessagePassword;
        private readonly bool _includeSecureMessages;
        private readonly bool _includeDeletedMessages;
        private readonly int _maxMessageAgeInDays;

       // MDBs cap at 2GB, we set a conservative file size limit in order
        // to allow room for indexes and a safety margin.

        private const long MaximumMessageDatabaseFileSize = 800000000;   
        private readonly Chilkat.Imap _imap;
        private readonly DateTime _oldestMessageDateAllowed;
        private int _mailboxesProcessed;
        private long _messagesFetchedFromServer;

        // task queues

        private readonly ConcurrentQueue<MailboxDetails> _mailboxQueue;

        // backround workers

        private BackgroundWorker _backgroundMailboxDownload;

        // misc

        private AccessDatabaseHelper _accessDatabaseHelper;
        private readonly ConnectionServer _connectionServer;
        private readonly Action<string, int, int> _progressDisplayUpdate;
        private readonly string _tenantAlias;

        // public properties

        public string PathToCurrentMessageBackupFile { get; private set; }
        public bool FinishedProcessingMessages { get; private set; }
        public ProcessingPriorityLevels ProcessingPriority { get; set; }

        // **********************************************
        public ConnectionIMAPMessageFunctions(string pPathToBackupFolder,
                                              ConnectionServer pConnectionServer,
                                              Action<String, Int32, Int32> pProgressUpdateFunction,
                                              bool pIncludeSecureMessages,
                                              bool pIncludeDeletedMessages,
                                              string pSecurePassword,
                                              int pMaximumMessageAgeInDays,
                                              ProcessingPriorityLevels pProcessingPriority,
                                              string pTenantAlias)
        {
            Logger.Log("[debug] Entering ConnectionIMAPMessageFunctions constructor", true, false, false, true);

            // sanity checks on the input parameters

            if (string.IsNullOrEmpty(pPathToBackupFolder))
            {
                Logger.Log("(error) empty path to backup folder passed to ConnectionMessageBackupFunctions constructor.", true, true);
                throw new ArgumentException("empty path to backup folder passed to ConnectionMessageBackupFunctions constructor.");
            }

            if (Directory.Exists(pPathToBackupFolder) == false)
            {
                Logger.Log("(error) path to backup folder passed to ConnectionMessageBackupFunctions constructor does not exist:" + pPathToBackupFolder, true, true);
                throw new ArgumentException("path to backup folder passed to ConnectionMessageBackupFunctions constructor does not exist:" + pPathToBackupFolder);
            }

            if ((pConnectionServer == null) || (pConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected))
            {
                Logger.Log("(error) ConnectionServer object passed to ConnectionMessageBackupFunctions constructor not attached.", true, true);
                throw new ArgumentException("ConnectionServer object passed to ConnectionMessageBackupFunctions constructor not attached.");
            }

            if (pIncludeSecureMessages && string.IsNullOrEmpty(pSecurePassword))
            {
                Logger.Log("(error) secure messages set to be exported but no password provided to ConnectionMessageBackupFunctions constructor.", true, true);
                throw new ArgumentException("secure messages set to be exported but no password provided to ConnectionMessageBackupFunctions constructor.");
            }

            if ((pMaximumMessageAgeInDays < 0) | (pMaximumMessageAgeInDays > 999))
            {
                Logger.Log("(error) Invalid message age filter value passed to ConnectionMessageBackupFunctions constructor:" + pMaximumMessageAgeInDays, true, true); 
                throw new ArgumentException("Invalid message age filter value passed to ConnectionMessageBackupFunctions constructor:" + pMaximumMessageAgeInDays);
            }

            if (pMaximumMessageAgeInDays == 0)
            {
                _oldestMessageDateAllowed = DateTime.MinValue;      // special case for downloading all messages with no age filter
            }
            else 
            {
                _oldestMessageDateAllowed = DateTime.Now.AddDays(pMaximumMessageAgeInDays * -1);
            }

            _connectionServer = pConnectionServer;
            _tenantAlias = pTenantAlias;

            // generate a new message backup file name based on the date/time and copy a blank template
            // with the correct schema to the new target file

            if (GenerateNewMessageBackupFileName(pPathToBackupFolder,pTenantAlias) == false)
            {
                Logger.Log("(error) Failed to copy empty message database to new target location in ConnectionMEssageBackupFunctions constructor.", true, true);
                throw new Exception("Failed to copy empty message database to new target location in ConnectionMEssageBackupFunctions constructor.");
            }

            string lFailureReason;

            // establish our database connection
            try
            {
                _accessDatabaseHelper = new AccessDatabaseHelper(PathToCurrentMessageBackupFile);
            }
            catch (Exception e)
            {
                Logger.Log("(error) failure creating AccessDatabaseHelper instance in ConnectionMessageBackupFunctions constructor:" + e.Message, true, true);
                throw;
            }

            // create the IMAP instance
            try
            {
                _imap = new Chilkat.Imap();
            }
            catch (Exception e)
            {
                Logger.Log("(error) creating IMAP library intance in ConnectionMessageBackupFunctions constructor:" + e.Message, true, true);
                throw;
            }

            if (AttachViaImap(pConnectionServer.DatabaseServerName, pConnectionServer.DatabaseLoginName, pConnectionServer.DatabaseLoginPassword, _imap, out lFailureReason) == false)
            {
                Logger.Log("(error) Failed establishing IMAP connection in the ConnectionMessageBackupFunctions constructor:" + lFailureReason, true, true);
                _imap.Dispose();
                _accessDatabaseHelper.Dispose();
                throw new Exception("Failed establishing IMAP connection in the ConnectionMessageBackupFunctions constructor:" + lFailureReason);
            }

            //  create our queues

            _mailboxQueue = new ConcurrentQueue<MailboxDetails>();

            // set things up to start processing

            _mailboxesProcessed = 1;
            _progressDisplayUpdate = pProgressUpdateFunction;
            ProcessingPriority = pProcessingPriority;
            _includeSecureMessages = pIncludeSecureMessages;
            _includeDeletedMessages = pIncludeDeletedMessages;
            _maxMessageAgeInDays = pMaximumMessageAgeInDays;
            _secureMessagePassword = pSecurePassword;
            FinishedProcessingMessages = true;          // until we are told to actually start doing stuff (via the method below), we set this to true so the shutdown routine doesn't barf
        }

        // **********************************************
        public int MailboxesProcessed()
        {
            return (_mailboxesProcessed);
        }

        // **********************************************
        public int MailboxesLeftToProcess()
        {
            return (this._mailboxQueue.Count);
        }

        // **********************************************
        public bool IsMailboxQueueEmpty()
        {
            return (this._mailboxQueue.IsEmpty);
        }

        // **********************************************
        public void AddMailboxToDownload(string pAlias, string pDisplayName, string pUserObjectId)
        {
            MailboxDetails mb = new MailboxDetails();
            mb.UserAlias = pAlias;
            mb.UserObjectId = pUserObjectId;
            mb.UserDisplayName = pDisplayName;
            _mailboxQueue.Enqueue(mb);
        }

        
        // **********************************************
        public void StartProcessingMailboxes()
        {
            Logger.Log("[debug] Entering StartProcessingMailboxes in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            // sanity check - only start up if we aren't already started up
            if (this._backgroundMailboxDownload != null)
                return;

            _backgroundMailboxDownload = new BackgroundWorker();

            // declare us capable of reporting progress status

            _backgroundMailboxDownload.WorkerReportsProgress = true;
            _backgroundMailboxDownload.WorkerSupportsCancellation = false;  

            // setup event handlers

            _backgroundMailboxDownload.DoWork += BackgroundMailboxDownload_DoWork;
            _backgroundMailboxDownload.ProgressChanged += BackgroundMailboxDownload_ProgressChanged;
            _backgroundMailboxDownload.RunWorkerCompleted += _backgroundMailboxDownload_RunWorkerCompleted;
            _backgroundMailboxDownload.RunWorkerAsync(this._accessDatabaseHelper);

            FinishedProcessingMessages = false;
        }


        // **********************************************
        /// <summary>
        /// Backround worker that manages our mailbox processing queue and the main
        /// dispatch loop to read as many message from the Connection server as possible
        /// and write them into the backup MDB archive file as fast as possible.
        /// It keeps watching the queue until a cancelation is requested.
        /// </summary>
        // **********************************************
        private ReturnValue MailboxProcessingBackroundTask()
        {
            Logger.Log("[debug] Entering MailboxProcessingBackroundTask in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            while (true)
            {
                while (this._mailboxQueue.IsEmpty == false)
                {
                    FinishedProcessingMessages = false;

                    MailboxDetails lMailbox;
                    
                    if (this._mailboxQueue.TryDequeue(out lMailbox) == false)
                    {
                        Logger.Log("(Warning) failed pulling task from mailbox queue in MailboxDownloadBackroundTask on ConnectionMessageBackupFunctions" + lMailbox.ToString(), true, true); 
                        Thread.Sleep(50);
                    }
                    else
                    {
                        // if we are here, it means we have a valid mailbox queue entry - go ahead and process it's messages
                        ProcessMailbox(lMailbox);
                        Logger.Log("Messaged download from server so far: " + _messagesFetchedFromServer, true, true);
                    }

                    // if anyone had changed the mailbox queue out from under us, we might be done here.
                    if (FinishedProcessingMessages)
                        break;

                    // can they hit the delete key?

                    if (CancelationRequested() == true)
                    {
                        Logger.Log("(warning) cancelation request recieved in MailboxProcessingBackgroundTask - exiting mailbox process.",true,true);                   
                        break;
                    }

                    // otherwise things are proceeding normally.  Update our counts and release the CPU to
                    // let other go do something useful before we loop back around and burn them again.

                    this._backgroundMailboxDownload.ReportProgress(1);

                    if (_progressDisplayUpdate != null)
                    {
                        // *important:  if the lMailboxesToProcess parameter is changed we need to change the equaivalent
                        // calls in the backround worker progress changed and backround worker dowork methods as well
                        _progressDisplayUpdate.Invoke("", _mailboxesProcessed, this._mailboxQueue.Count + _mailboxesProcessed);
                    }
                }

                // If we are here it means the worker queue is empty.  Pause, then check again so that anything
                // queued up afterwards is still picked up.

                Thread.Sleep(2000);

                if (CancelationRequested() == true)
                    return (ReturnValue.Canceled);

                if (this._mailboxQueue.IsEmpty)
                    FinishedProcessingMessages = true;
            }
        }


        // **********************************************
        private void ProcessMailbox(MailboxDetails pMailboxDetails)
        {
            Logger.Log("[debug] Entering ProcessMailbox in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            if (CancelationRequested() == true)
                return;

            Logger.Log("    Processing mailbox:" + pMailboxDetails.ToString(), true, true); 


            // IMAP library automatically decodes and decompresses the EMLs as they come in

            // check the connection state to see if we are still valid - recover if we need to

            Chilkat.MessageSet imapMessageSet;

            if (_imap.IsConnected() == false)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                Logger.Log("(warning) lost IMAP connection to server in ProcessMailbox - attempting reconnect.", true, true);

                string lFailureReason;

                if (AttachViaImap(_connectionServer.DatabaseServerName, _connectionServer.DatabaseLoginName, _connectionServer.DatabaseLoginPassword, _imap, out lFailureReason) == false)
                {
                    Logger.Log("(error) Failed re establishing IMAP connection in ProcessMailbox:" + lFailureReason, true, true);
                    Logger.Log("(warning) IMAP connectivity cannot be established, exiting message backup for this mailbox.", true, true);
                    return;
                }

                Logger.Log("    IMAP connection re established - continuing message export.", true, true);                
            }
 
            _imap.ClearSessionLog();

            _imap.SeparatorChar = "/";              // tells IMAP where the text IMAP connection is at (/ userid / subfolder /  etc...)
            _imap.VerboseLogging = true;            // retrieves more info from the server about error conditions
            _imap.KeepSessionLog = true;            // the session log will be more useful in the event of a problem

            if (_imap.SelectMailbox("#Users/" + pMailboxDetails.UserAlias + "/inbox") == false)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                Logger.Log(string.Format("(warning) failed to login to user's mailbox via IMAP in ProcessMailbox on ConnectionMessageBackupFunctions.cs. Alias={0}, error from IMAP client={1}", pMailboxDetails.UserAlias, _imap.LastErrorText), true, true);
                Logger.Log("Imap session log=" + _imap.SessionLog, true, true);
                return;
            }

            _imap.PeekMode = true; //  If true, prevents ckFetch and GetEmail from setting the \Seen flag. Defaults to false.

            // select all messages - we could also specify based on uid - ex: select uids greater than 4

            imapMessageSet = _imap.Search("ALL", true);

            if (imapMessageSet == null)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                Logger.Log("        Empty message set for user with alias=" + pMailboxDetails.UserAlias, true, false);
                return;
            }

            if (imapMessageSet.Count < 1)
            {
                Logger.Log("        No messages found for user with alias=" + pMailboxDetails.UserAlias, true, false);
                imapMessageSet.Dispose();
                return; // nothing to do but return to the caller
            }

            // if we are here, we have some messages to process
            
            Logger.Log(string.Format("        {0} messages found for subscriber: {1}", imapMessageSet.Count, pMailboxDetails.UserAlias), true, true);
           
            for (int lMessageIndex = 0; lMessageIndex < imapMessageSet.Count; lMessageIndex++)
            {
                // Fetch the email and return it as a Chilkat.Email object.
                Chilkat.Email lEmail = _imap.FetchSingle(imapMessageSet.GetId(lMessageIndex), imapMessageSet.HasUids);

                if (lEmail == null)
                {
                    Logger.Log(string.Format("(error) fetching email via IMAP. Message index={0}, error={1}.", lMessageIndex,_imap.LastErrorText),true,true);
                }
                // apply our age filter
                else if (lEmail.EmailDate < this._oldestMessageDateAllowed)
                {
                    Logger.Log(string.Format("        Skipping message older than {0} days old based on user settings",_maxMessageAgeInDays),true,true); 
                }
                // add the email to the backup database
                else if (AddMessageToAccessDatabase(lEmail, pMailboxDetails) == false)
                {
                    Logger.Log("(error) adding message to Access backup database",true,true);
                }
                else
                {
                    Logger.Log("[debug] message added.", true, true, false, true);
                }

                // periodically check for cancelation/increment counts/yield CPU
                if (CancelationRequested() == true)
                {
                    Logger.Log("(warning) cancelation request recieved in ProcessMailbox - exiting mailbox process.",true,true);   
                    break;
                }

                // Since Microsoft sability is never enough and can't add on to the default 2GB MDB file size limit
                // we set an artificial limit so that we don't hit Microsofts and can create new files as we go

                FileInfo lFileInfo = new FileInfo(PathToCurrentMessageBackupFile);

                if (lFileInfo.Length > MaximumMessageDatabaseFileSize)
                {

                    try
                    {
                        Logger.Log("** Maximum filesize for message database reached, creating a new file",true,true); 

                        _accessDatabaseHelper.Dispose();
                        GenerateNewMessageBackupFileName(Directory.GetParent(PathToCurrentMessageBackupFile).ToString(),_tenantAlias);

                        // establish our database connection
                        _accessDatabaseHelper = new AccessDatabaseHelper(PathToCurrentMessageBackupFile);
                        Logger.Log("    File created.", true, true);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("(error) generating a new message backup database connection in ProcessMailbox on ConnectionMessageBackupFunctions:" + e.Message, true, true); 
                        Logger.Log("    Cannot continue processing mailboxes - exiting mailbox backup routine.", true, true);
                        FinishedProcessingMessages = true;
                        break;
                    }
                }
            } // end message loop

            imapMessageSet.Dispose();
        }

        // **********************************************
        private bool AddMessageToAccessDatabase(Chilkat.Email pEmail, MailboxDetails pMailboxDetails)
        {
            Logger.Log(
                $"        Processing message. Subject={pEmail.Subject}, Date={pEmail.EmailDate}, Sender={pEmail.From}",
                true);

            // temporary file path for the message
            string lTempMessageFilePath = $"{Path.GetTempPath()}{Guid.NewGuid()}.eml";

            Logger.Log("        using temp path for message:" + lTempMessageFilePath,true, true, false, true);

            if (pEmail.SaveEml(lTempMessageFilePath) == false)
            {
                Logger.Log("(error) saving email to email file in AddMessageToAccessDatabase on ConnectionMessageBackupFunctions.cs. Path=" + lTempMessageFilePath, true, true);
                return false;
            }

            // grab the connection specific details off the header that we want to reconstruct in the exported
            // version.

            bool lIsSecure;
            bool lIsPrivate;
            bool lIsUrgent;
            bool lIsRead;
            bool lIsDeleted;
            string lAni;

            if (GetConnectionPropertiesFromMessageHeader(pEmail, out lIsSecure, out lIsPrivate, out lIsUrgent, out lIsRead , out lIsDeleted, out lAni) == false)
            {
                Logger.Log("(error) failed fetching Connection header properties off email",true,true);
                GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) temporary file deletion failed in AddMessateToAccessDatabase");
                return false;
            }

            if (lIsDeleted && (_includeDeletedMessages ==false))
            {
                Logger.Log("            Skipping deleted message:" + pEmail.Subject, true, true);
                GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) temporary file deletion failed in AddMessateToAccessDatabase");
                return true;                            // not fatal to user though since it is the discression of the filter
            }

            if (lIsSecure) 
            {
                if (_includeSecureMessages == false)    // skip if the caller doesn't want secure messages
                {
                    Logger.Log("            Skipping secure messages as they are not selected for backup", true);
                    GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) temporary file deletion failed in AddMessateToAccessDatabase");
                    return true;
                }

                if (_secureMessagePassword.Length < 8) // shouldn't happen, it's validated on collection but we check again here to be extra safe
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    Logger.Log("(error) secure message encountered but no secure message password collected prior to export - skipping message.", true, true);
                    GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) temporary file deletion failed in AddMessateToAccessDatabase");
                    return false;
                }
            }

            // compress the message down - we do both compression and encryption if this is a secure message
            if (CompressedFiles.CompressFilesToZip(lTempMessageFilePath + ".zip", lIsSecure, _secureMessagePassword, 
                    new string[] { lTempMessageFilePath }) == false)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                Logger.Log("(error) message failed to compress/encrypt prior to insertion into backup database - skipping message.", true, true);
                GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) temporary file deletion failed in AddMessateToAccessDatabase");
                return false;
            }

            GlobalItems.DeleteTempFile(lTempMessageFilePath, 
                    "(warning) (warning) failed to delete temporary compressed message file in AddMessageToAccessDatabase");
            lTempMessageFilePath += ".zip";

            // clear out our insertion storage
            _accessDatabaseHelper.ClearValues();

            _accessDatabaseHelper.AddValue("FromAddress", pEmail.FromAddress);
            _accessDatabaseHelper.AddValue("FromAlias",FetchAliasFromAddress(pEmail.FromAddress));
            _accessDatabaseHelper.AddValue("ToSubscriberObjectID", pMailboxDetails.UserObjectId);
            _accessDatabaseHelper.AddValue("ToAlias", pMailboxDetails.UserAlias);

            // Yes - it's odd, and contrary to convention, that we store our SQL field values in the 
            // destination database as FromAddress, rather FromAddressState and ToAddress, rather than ToAddressState, but it
            // does make dealing down the road with upgrade import easier:  the columns are innocuous
            // at this point since I had already been doing these transforms anyway, so I just wrote 
            // the insert to match the underlying DB table (that was copied initially from the populate
            // DB project).  It does seem strange that I am always prepending "From" and "To" to
            // all the attribute names, but it came out that way when I ported and although it's atypical
            // for a DB, it makes it simpler to dig around in and see what's going on when viewing the 
            // table in Access while testing.
            // so, anyhow, here we go:

            _accessDatabaseHelper.AddValue("ArrivalTime", pEmail.EmailDate);

            _accessDatabaseHelper.AddValue("Subject", pEmail.Subject);
            _accessDatabaseHelper.AddValue("CallerANI", lAni);

            _accessDatabaseHelper.AddValue("SensitivityPrivate", lIsPrivate);
            _accessDatabaseHelper.AddValue("PriorityUrgent", lIsUrgent);
            _accessDatabaseHelper.AddValue("Read", lIsRead);

            _accessDatabaseHelper.AddValue("IsSecure", lIsSecure);

            // commit it all (plus commit the new attachment file & metadata as a special case)

            Int32 lNewkey;
            bool lAdded = false;
            if (_accessDatabaseHelper.CommitValues("Messages", "" , out lNewkey) == false)
            {
                Logger.Log("(error) Inserting new message record in AddMessageToAccessDatabase on ConnectionMessageBackupFunctions", true, true);
            }
            else
            {
                if (_accessDatabaseHelper.PackBlobIntoMdb("index=" + lNewkey.ToString(), "Messages",
                    "MessageAttachment", lTempMessageFilePath, null) == false)
                {
                    Logger.Log("(error) packing EML file into new database record in AddMessageToAccessDatabase", true, true);
                }
                else
                {
                    lAdded = true;
                }
            }

            if (lAdded)
                _messagesFetchedFromServer++;
            GlobalItems.DeleteTempFile(lTempMessageFilePath, "(warning) failure deleting temporary file in AddMessageToAccessDatabase"); 

            return lAdded;
        }


        // **********************************************
        /// <summary>
        /// Accpets a string such as user@example.com as input and returns just the first part (user in this example) 
        /// </summary>
        /// <param name="pFromAddress"></param>
        /// <returns></returns>
        // **********************************************
        private string FetchAliasFromAddress(string pFromAddress )
        {
            if (string.IsNullOrEmpty(pFromAddress))
            {
                Logger.Log("(warning) empty address passed to FetchAlisFromAddress",true,true);
                return ("");
            }

            if (pFromAddress.Length < 4)
            {
                Logger.Log("(warning) invalid address passed to FetchAlisFromAddress:" + pFromAddress,true,true);
                return ("");
            }

            if (pFromAddress.Equals("unityconnection",StringComparison.InvariantCultureIgnoreCase)) // special case for a few systems circa 8.5 SR1, etc
                return ("unityconnection");

            string[] splitted = pFromAddress.Split('@');

            if (splitted.Length != 2)
            {
                Logger.Log("(warning) invalid address passed to FetchAlisFromAddress:" + pFromAddress,true,true);
                return ("");
            }

            return (splitted[0]);           // first portion is all we're interested in
        }

        // **********************************************
        private bool GetConnectionPropertiesFromMessageHeader(Chilkat.Email pEmail, out bool pIsSecure, out bool pIsPrivate, out bool pIsUrgent, out bool pIsRead, out bool pIsDeleted, out string pAni)
        {
            // setup out parameters to true/false/none to garuntee they aren't left 
            // undefined if we choke on something and also to avoid compiler warnings

            pIsPrivate = false;
            pIsSecure = false;
            pIsUrgent = false;
            pIsRead = false;
            pIsDeleted = false;
            pAni = "";

            if(pEmail == null)
            {
                Logger.Log("(error) null instance of Email object passed to GetConnectionPropertiesFromMessageHeader", true, true);
                return(false);
            }

            // See if the sender flagged this message as secure

            if(pEmail.GetHeaderField("X-CalranexUnity-Secure") != null)
            {       
                if(pEmail.GetHeaderField("X-CalranexUnity-Secure").Equals("1"))
                {
                    pIsSecure = true; 
                }
            }
           
            // Check for sensitivity marking

            if(pEmail.GetHeaderField("Sensitivity") != null)
            {
                if(pEmail.GetHeaderField("Sensitivity").Equals("None", StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    pIsPrivate = true;  // if it's not equal to none, then it must be equal to 'private' unless Microsoft goes nuts
                }
            }

            // check for urgency marking

            if(pEmail.GetHeaderField("Importance") != null)
            {
                if(pEmail.GetHeaderField("Importance").Equals("High",StringComparison.CurrentCultureIgnoreCase))
                {
                    pIsUrgent = true;  // high importance marks the message as urgent
                }
            }

            // check if the message was already played

            if(pEmail.GetHeaderField("ckx-imap-seen") != null)
            {
                if (pEmail.GetHeaderField("ckx-imap-seen").Equals("YES", StringComparison.CurrentCultureIgnoreCase))
                {
                    pIsRead = true; // if it's not equal to 'YES', then it must be that it was 'NO' unless Microsoft goes nuts
                }
            }

            if (pEmail.GetHeaderField("ckx-imap-deleted") != null)
            {
                if (pEmail.GetHeaderField("ckx-imap-deleted").Equals("YES", StringComparison.CurrentCultureIgnoreCase))
                {
                    pIsDeleted = true; // if it's not equal to 'YES', then it must be that it was 'NO' unless Microsoft goes nuts
                }
            }

            if (pEmail.GetHeaderField("X-CalranexUnity-CallerAni") != null)
            {
                pAni = pEmail.GetHeaderField("X-CalranexUnity-CallerAni");
            }

            return(true);
        }

        #region Events

        // **********************************************
        private void BackgroundMailboxDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            Logger.Log("Message backup task running on thread #" + Thread.CurrentThread.ManagedThreadId,true,true);
            var lRetVal = MailboxProcessingBackroundTask();

            if (lRetVal == ReturnValue.Canceled)
                e.Cancel = true;
        }

        // **********************************************
        private void _backgroundMailboxDownload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.Log("[debug] Entering _backgroundMailboxDownload_RunWorkerCompleted in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            // We need to double check these for cancelation/error/completion because they actually might not be completely 
            // done when they signal completion/exit.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                Logger.Log("Exited with error:" + e.Error.Message,true,true);
                return;
            }

            Logger.Log("Mailbox downloads completed.",true,true );
        }


        // **********************************************
        private void BackgroundMailboxDownload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this._mailboxesProcessed++;                   // count the mailbox we just finished
        }

        #endregion

        #region Private methods

        // **********************************************
        private bool CancelationRequested()
        {
            // yield the CPU for a moment based on the processing priority, then check for cancelation

            Thread.Sleep((int)ProcessingPriority);      // sometimes a nice thing to do ...

            if (GlobalItems.UserCancelationRequested)
            {
                FinishedProcessingMessages = true;
                return true;
            }

            return false;
        }
        
        // **********************************************
        /// <summary>
        /// Generates a new filename and full path name using the Date/Time
        /// </summary>
        /// <param name="pTargetParentFolder">Parent folder for new file</param>
        /// <param name="pTenantName">Optional tenant name added to the file name</param>
        /// <returns>false on failure, true on sucess</returns>
        // **********************************************
        private bool GenerateNewMessageBackupFileName(string pTargetParentFolder, string pTenantName)
        {
            Logger.Log("[debug] Entering GenerateNewMessageBackupFileName in ConnectionIMAPMessageFunctions.cs", true, false, false, true); 

            // file name will be like this:   
            // UnityMessage_Backup_server_tenantname_yyyymmdd_hh_mm_ss

            // grab our date/time

            string lCurrentDateTime = DateTime.Now.ToString("yyyyMMdd_HH_mm_ss");    // file path friendly

            // make sure we have an ending backslash before concatenating

            if (pTargetParentFolder.EndsWith(@"\") == false)
                pTargetParentFolder += @"\";

            if (Directory.Exists(pTargetParentFolder) == false)
            {
                Logger.Log(
                    "(error) target backup folder passed to GenerateNewMessageBackupFilename on ConnectionMessageBackupFunctions does not exist:" +
                    pTargetParentFolder, true, true);
                return false;
            }

            if (string.IsNullOrEmpty(pTenantName) == false)
                pTenantName = "_" + pTenantName;

            // also pass the alias / tenantname to the target methods - this allows for easy per-tenant management on the backup server
            string lFullPathToTarget = string.Format("{0}UnityMessage_Backup_{1}{2}_{3}.MDB",
                                                     pTargetParentFolder, 
                                                     _connectionServer.DatabaseServerName,
                                                     pTenantName,
                                                     lCurrentDateTime);
            
            // initialize the path to our current database in case we abort for some reason before we generate the full
            // target file path - the properties of PathToCurrent message backup file is supposed to return an empty string
            // if there isn't an active target file
            PathToCurrentMessageBackupFile = "";

            // make sure that we can make a copy of the empty backup file in the application folder

            if (File.Exists(Application.StartupPath + "\\emptyMessages.mdb") == false)
            {
                Logger.Log("(error) Empty database file 'emptyMessages.mdb' not found in the application installation folder in GenerateNewMessageBackupFileName creation",true,true);
                return false;
            }

            try
            {
                File.Copy(Application.StartupPath + "\\emptyMessages.mdb", lFullPathToTarget);
            }
            catch (Exception e)
            {
                Logger.Log("(error) Failure copying EmptyMessages.mdb file from the application folder to the target in GenerateNewMessageBackupFileName:" + lFullPathToTarget + ", error=" + e.Message, true, true);
                return false;
            }

            // set the full path of our current database for other methods to use
            PathToCurrentMessageBackupFile = lFullPathToTarget;

            return true;
        }

        // **********************************************
        /// <summary>
        /// Static method that checks to see if we can connection to the Connection IMAP server.  It does not
        /// write any data or changed any settings.  It's just a static test routine that can be called at startup
        /// for user notification purposes
        /// </summary>
        /// <returns></returns>
        // **********************************************
        public static bool CanConnectViaImap(bool pIncludeSecureMessages, ConnectionServer pConnectionServer)
        {
            Logger.Log("[debug] Entering CanConnectViaImap in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            using (var lImap = new Chilkat.Imap())
            {
                string lFailureReason;
                if (AttachViaImap(pConnectionServer.DatabaseServerName, pConnectionServer.DatabaseLoginName, pConnectionServer.DatabaseLoginPassword, lImap, out lFailureReason) == false)
                {
                    Logger.Log("(error) Failed establishing IMAP connection for message backup.  Client error=" + lFailureReason,true,true); 
                    return false;
                }
                
                Logger.Log("        IMAP connection established to target.",true,true);
            }

            return true;
        }

        // **********************************************
        /// <summary>
        /// Static method that links the IMAP client up with the source database
        /// </summary>
        /// <param name="pServerName"></param>
        /// <param name="pLoginName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pImap"></param>
        /// <param name="pErrorReason"></param>
        /// <returns></returns>
        // **********************************************
        private static bool AttachViaImap(string pServerName, string pLoginName, string pPassword, Chilkat.Imap pImap, out string pErrorReason )
        {
            Logger.Log("[debug] Entering AttachViaImap in ConnectionIMAPMessageFunctions.cs", true, false, false, true);

            pErrorReason = "";         // assume we won't fail

            if (pImap == null)
            {
                pErrorReason = "Null pImap reference passed to AttachViaImap";
                return false;
            }
           
            if (pImap.IsConnected() == true)
                pImap.Disconnect();

            // register Chilkat
            if (pImap.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER") == false)
            {
                pErrorReason = "Failed registering the ChilKat software IMAP control in the ConnectionMessageBackupFunctions constructor ";
                return false;
            }

            pImap.Ssl = false;
            pImap.Port = 7993; // 7993 is the super user IMAP port

            if (pImap.Connect(pServerName) == false)
            {
                pErrorReason = "Failed to attach to Connection server on port 7993 for IMAP login in AttachViaImap. Client error=" + pImap.LastErrorText;
                return false;
            }

            if (pImap.Login(pLoginName, "IMAP_LOGIN_PREFIX_PLACEHOLDER." + pPassword) == false)
            {
                pErrorReason = "Failed to connect to Connection mailstore with super user IMAP access in AttachViaImap.  IMAP Client error=" + pImap.LastErrorText;
                return false;
            }

            return true;
        }
        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Our Dispose method.  Waits for message processing to finish, then releases
        /// the IMAP client and the backup database connection.
        /// </summary>
        public void Dispose()
        {
            // don't just yank the database connection out from under outstanding operations
            // unless this is an irregular shutdown

            int lRetryCount;

            for (lRetryCount = 0; _backgroundMailboxDownload != null && _backgroundMailboxDownload.IsBusy; lRetryCount++)
            {
                // if all of the mailboxes have been dispatched and the queue is consumed, we
                // can exit this loop
                if (this._mailboxQueue.IsEmpty && FinishedProcessingMessages)
                    break;

                // wait while the worker is still busy with the queues
                Thread.Sleep(500);
            }

            _imap.Dispose();
            _accessDatabaseHelper.Dispose();
        }

        #endregion

        #region Internal Data Structures

        internal struct MailboxDetails
        {
            internal string UserAlias { get; set; }
            internal string UserDisplayName { get; set; }
            internal string UserObjectId { get; set; }

            public override string ToString()
            {
                return $"Mailbox details:Alias ={UserAlias}, DisplayName=[{UserDisplayName}], ObjectId={UserObjectId}";
            }
        }

        #endregion
    }
}
