/*
 * Backs up audio stream files into a database. Callers queue stream descriptions with
 * AddStreamToDownload, and StartProcessingStreams launches one BackgroundWorker that drains the
 * queue. For each item, ProcessStreamFile downloads the WAV to a temp file and
 * AddStreamFileToAccessDatabase packs it into the table, column and WHERE clause the item names.
 * The concurrent queue is shared between caller threads and the worker, while
 * FinishedProcessingStreams and the processed counter report state to callers and to Dispose.
 * Items may be queued before or after starting, because the worker keeps polling until cancelled;
 * Dispose waits for the queue to drain, cancels the worker and disposes the database helper.
 */
using System;
using System.Linq;
using Calranex.Utility;
using System.Collections.Concurrent;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// The instance takes ownership of the AccessDatabaseHelper it is given, since Dispose disposes
    /// it; the caller should not use that helper afterwards.
    /// </summary>
    internal class ConnectionStreamBackupFunctions : IDisposable
    {
        //
        // Class to include all the variables and processing used for backing up stream files.
        //
        //
        // Class constructor.
        //
        // Inputs: pAccessDatabaseHelper - pointer to AccessDatabase helper class instance that
        //                      holds the database for the backup. Must have a valid connection 
        //                      during the backup.
        //
        public ConnectionStreamBackupFunctions(AccessDatabaseHelper pAccessDatabaseHelper, ConnectionServer pConnectionServer, 
                                                    Action<string,int,int> pProgressUpdateFunction, ProcessingPriorityLevels pProcessingPriority, FileArchiveHelper pFileArchiveHelper)
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering ConnectionStreamBackupFunctions constructor",true,false,false,true);


            //
            // Check if we received an access database connection - no sense doing a backup 
            // without an MDB copy.
            //
            if (pAccessDatabaseHelper == null)
            {
                Logger.Log("(error) null AccessDatabaseHelper passed to ConnectionStreamBackupFunctions constructor.",true,true);
                throw new ArgumentException("null AccessDatabaseHelper passed to ConnectionStreamBackupFunctions constructor.");
            }
            // Both checks throw, so an instance never exists without a database helper and a
            // server whose database connection reports Connected.
            if ((pConnectionServer == null) || (pConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected))
            {
                Logger.Log("(error) ConnectionServer object passed to ConnectionStreamBackupFunctions constructor not attached.", true, true);
                throw new ArgumentException("ConnectionServer object passed to ConnectionStreamBackupFunctions constructor not attached.");
            }


            //
            // Hold the database connection in case we need it later.
            //
            _accessDatabaseHelper = pAccessDatabaseHelper;
            // May be null; it is only handed on when a greeting stream is packed, and other stream
            // types pass null instead.
            _fileArchiveHelper = pFileArchiveHelper;
            _connectionServer = pConnectionServer;


            //
            // Create the queue used for passing messages to the background thread.
            //
            _streamQueue = new ConcurrentQueue<StreamDetails>();


            // The counter starts at 1 rather than 0 and is only raised by ProgressChanged. For
            // example, if three streams are queued and the first finishes before any increment has
            // run, the progress callback gets 1 processed out of 2 left plus 1, so 1 of 3.
            _streamsProcessed = 1;
            _progressDisplayUpdate = pProgressUpdateFunction;
            ProcessingPriority = pProcessingPriority;
            // Starts true so that nothing reads as pending before StartProcessingStreams sets it
            // false.
            FinishedProcessingStreams = true;
        }
        /// <summary>
        /// Blocks until the worker has nothing left, then asks it to stop. It polls every 500 ms
        /// while the worker is busy and leaves the loop once the queue is empty and the finished
        /// flag is set. If the worker was never started, the loop does not run at all.
        /// </summary>
        public void Dispose()
        {
            //
            // Wait until the backup thread is done, then let it go.
            //


            for (int iLoop = 0; _backgroundStreamDownload != null && _backgroundStreamDownload.IsBusy; iLoop++)
            {
                if (_streamQueue.IsEmpty && FinishedProcessingStreams) break;
                Thread.Sleep(500);
                // After 40 polls, about 20 seconds, the debugger breaks in if one is attached. The
                // loop still keeps waiting afterwards.
                if (iLoop == 39 && Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            // CancelAsync only sets CancellationPending. The worker sees it when its outer loop
            // condition is re-checked, at the latest after its current 2-second idle sleep.
            _backgroundStreamDownload?.CancelAsync();


            _accessDatabaseHelper.Dispose();
        }





        //
        // Track progress of stream downloads.
        //
        private int _streamsProcessed;
        /// <summary>
        /// Set false when the worker starts and whenever it dequeues. Set true when the queue is
        /// still empty after an idle wait, or when a user cancel is seen.
        /// </summary>
        public bool FinishedProcessingStreams { get; private set; }
        public ProcessingPriorityLevels ProcessingPriority { get; set; }
        public int StreamsProcessed()
        {
            return _streamsProcessed;
        }
        /// <summary>
        /// Counts only items still queued; the item being processed has already been dequeued and
        /// is not included.
        /// </summary>
        public int StreamsLeftToProcess()
        {
            return _streamQueue.Count;
        }
        public bool IsStreamQueueEmpty()
        {
            return _streamQueue.IsEmpty;
        }





        //
        // Details of a stream to download.
        //
        internal struct StreamDetails
        {
            //
            // Hold the where clause and value in case we need to do lookups for checking
            // column values quickly.
            //
            internal StreamObjectType StreamType { get; set; }
            /// <summary>
            /// A value type, so each enqueue stores its own copy of the fields set in
            /// AddStreamToDownload.
            /// </summary>
            internal string StreamDescription { get; set; }
            internal UnityObjectType StreamOwnerType { get; set; }
            internal string StreamOwnerDescription { get; set; }
            /// <summary>
            /// Server-side file name passed to the WAV download; the temp file name is chosen
            /// separately.
            /// </summary>
            internal string StreamFileName { get; set; }
            internal long StreamLanguage { get; set; }
            /// <summary>
            /// The WHERE clause, table name and column name together locate the database cell that
            /// receives the downloaded file.
            /// </summary>
            internal string AccessWhereClause { get; set; }
            internal string AccessTableName { get; set; }
            internal string AccessColumnName { get; set; }


            //
            // Return a string version of the object.
            //
            public override string ToString()
            {
                return string.Format("Stream details:\n\tStream type={0}\n\tStream description={1}\n\tOwner type={2}\n\tOwner description={3}\n\tWHERE clause={4},Table name={5}, Column name={6}\n\tStream file name={7}",
                                    StreamType.ToString(), StreamDescription, StreamOwnerType.ToString(), StreamOwnerDescription,
                                    AccessWhereClause, AccessTableName, AccessColumnName,
                                    StreamFileName);
            }
        }
        

        //
        // Make all instance private.
        //
        private readonly ConcurrentQueue<StreamDetails> _streamQueue;
        private BackgroundWorker _backgroundStreamDownload;
        private readonly AccessDatabaseHelper _accessDatabaseHelper;
        private readonly FileArchiveHelper _fileArchiveHelper;
        private readonly ConnectionServer _connectionServer;
        private readonly Action<string, int, int> _progressDisplayUpdate;
        /// <summary>
        /// Can be called from any thread, before or after StartProcessingStreams. Nothing is
        /// validated here, and the same stream queued twice is downloaded twice.
        /// </summary>
        public void AddStreamToDownload(StreamObjectType pStreamType, string pStreamDescription, UnityObjectType pStreamOwnerType,
                                    string pOwnerDescription, string pWhereClause, string pTableName, string pColumnName, 
                                    string pStreamFileName, long pStreamLanguage = 0)
        {
           
            //
            // Add this stream.
            //
            StreamDetails streamDetails = new StreamDetails();
            streamDetails.StreamType = pStreamType;
            streamDetails.StreamDescription = pStreamDescription;
            streamDetails.StreamOwnerType = pStreamOwnerType;
            streamDetails.StreamOwnerDescription = pOwnerDescription;
            streamDetails.AccessWhereClause = pWhereClause;
            streamDetails.AccessTableName = pTableName;
            streamDetails.AccessColumnName = pColumnName;
            streamDetails.StreamFileName = pStreamFileName;
            streamDetails.StreamLanguage = pStreamLanguage;
            _streamQueue.Enqueue(streamDetails);
        }
        /// <summary>
        /// Runs after every item and every idle wait. It throttles the worker by sleeping for the
        /// numeric value of ProcessingPriority in milliseconds. It then checks the application-wide
        /// user cancel flag, and on cancel marks processing finished so Dispose does not keep
        /// waiting.
        /// </summary>
        private bool CancelationRequested()
        {
            Thread.Sleep((int)ProcessingPriority);
            if (GlobalItems.UserCancelationRequested)
            {
                FinishedProcessingStreams = true;
                return true;
            }
            return false;
        }





        //
        // Start the background stream download.
        //
        public void StartProcessingStreams()
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering StartProcessingStreams in ConnectionStreamBackupFunctions,cs",true,false,false,true);


            //
            // Start the background process.
            //
            if (_backgroundStreamDownload != null) return;


            // The early return above means repeated calls never start a second worker.
            _backgroundStreamDownload = new BackgroundWorker();
            _backgroundStreamDownload.WorkerReportsProgress = true;
            _backgroundStreamDownload.WorkerSupportsCancellation = true;
            _backgroundStreamDownload.DoWork += new DoWorkEventHandler(BackgroundStreamDownload_DoWork);
            _backgroundStreamDownload.ProgressChanged += BackgroundStreamDownload_ProgressChanged;
            _backgroundStreamDownload.RunWorkerCompleted += _backgroundStreamDownload_RunWorkerCompleted;
            // The database helper travels as the worker argument; DoWork reads it back from
            // e.Argument.
            _backgroundStreamDownload.RunWorkerAsync(_accessDatabaseHelper);
            // Set only after the worker is launched; if an item was already queued, the worker
            // also sets it false on dequeue.
            FinishedProcessingStreams = false;
        }


        //
        // Async background task to download streams.
        //
        private ReturnValue StreamDownloadBackroundTask(AccessDatabaseHelper pAccessDatabaseHelper)
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering StreamDownloadBackroundTask in ConnectionStreamBackupFunctions,cs",true,false,false,true);
            //
            // Keep going until we're told to quit.
            //


            while (!_backgroundStreamDownload.CancellationPending)
            {
                //
                // Download queued streams.
                //
                while (!_streamQueue.IsEmpty)
                {
                    // Cleared on every item so an item queued after an idle pass marks work as
                    // pending again.
                    FinishedProcessingStreams = false;
                    //
                    // Pull the next item.
                    //
                    StreamDetails currentItem;
                    // A failed dequeue is logged and retried after 50 ms on the next inner-loop
                    // pass.
                    if (!_streamQueue.TryDequeue(out currentItem))
                    {
                        Logger.Log("(Warning) failed pulling task from stream queue in StreamDownloadBackroundTask on ConnectionStreamBackupFunctions" + currentItem.ToString(), true,true);
                        Thread.Sleep(50);
                    }
                    else
                    {
                        //
                        // Download the stream file.
                        //
                        ProcessStreamFile(currentItem, pAccessDatabaseHelper);
                    }
                    // User cancel is checked between items, never in the middle of one, so the
                    // current download and database insert always complete.
                    if (CancelationRequested()) return ReturnValue.Canceled;
                }


                //
                // Wait until there's more to do.
                //
                Thread.Sleep(2000);
                // Cancellation is checked again after the 2-second idle sleep, so a user cancel is
                // noticed even while the queue stays empty.
                if (CancelationRequested()) return ReturnValue.Canceled;
                // Items added during the sleep keep the flag false, so Dispose keeps waiting for
                // them.
                if (_streamQueue.IsEmpty) FinishedProcessingStreams = true;
            }
            // Reached when CancelAsync stops the loop, for example from Dispose. DoWork then
            // leaves e.Cancel false, so the completed handler logs success rather than a cancel.
            return ReturnValue.Ok;
        }
        private void ProcessStreamFile(StreamDetails pStreamDetails, AccessDatabaseHelper pAccessDatabaseHelper)
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering ProcessStreamFile in ConnectionStreamBackupFunctions,cs",true,false,false,true);

            //
            // Associate this with a message that can be traced.
            //
            Logger.Log(string.Format("    Processing stream type=[{0}]. Description=[{1}], OwnerType[{2}] OwnerDescription[{3}]", 
                                pStreamDetails.StreamType, pStreamDetails.StreamDescription, 
                                pStreamDetails.StreamOwnerType, pStreamDetails.StreamOwnerDescription), true, false);


            //
            // Download stream wav file.
            //
            string tempFile = string.Format("{0}{1}.wav", Path.GetTempPath(), Guid.NewGuid().ToString());
            // TLS 1.0 is forced when the globally current server reports a version below the (10,
            // 0) threshold.
            bool forceTLS1p0 = (!GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 0));
            // The command line is lowercased and searched as a substring. /forcessl3 is tested
            // first, so it wins when both switches appear.
            if(ApplicationCommandLineFunctions.CommandLineArguments.ToLower().Contains("/forcessl3"))
            {
                forceTLS1p0 = true;
                Logger.Log("Overriding HTTPS connection type with command line option - forcing SSL3", true,true,false,true,false);
            }
            else if (ApplicationCommandLineFunctions.CommandLineArguments.ToLower().Contains("/forcetls"))
            {
                forceTLS1p0 = false;
                Logger.Log("Overriding HTTPS connection type with command line option - forcing TLS 1.1/1.2", true, true, false, true, false);
            }


            // On failure only a log line is written. The temp file deletion and the progress
            // report below still run, so a failed stream still counts as processed.
            if (!ConnectionWAVFiles.DownloadWavFile(_connectionServer.DatabaseServerName, _connectionServer.DatabaseLoginName,
                                                _connectionServer.DatabaseLoginPassword, tempFile, pStreamDetails.StreamFileName,
                                                _connectionServer.HttpProxyLoginName, _connectionServer.HttpProxyPassword,
                                                forceTLS1p0))
            {
                //
                // The stream file did not download - skip adding it to the database.
                //
                Logger.Log("(error) downloading WAV file in ProcessStreamFile:" + pStreamDetails.ToString(), true,true);
            }
            else
            {
                Logger.Log("    Stream file downloaded to:" + tempFile, true,false,false,true);


                //
                // Add stream to access database.
                //
                if (AddStreamFileToAccessDatabase(tempFile, pStreamDetails, pAccessDatabaseHelper))
                {
                    //
                    // Success.
                    //
                    Logger.Log("    Stream file added to Access database", true, false);
                }
            }


            //
            // Delete the temporary file we used to backup the stream.
            //
            GlobalItems.DeleteTempFile(tempFile, "(warning) (warning) failure deleting temporary wav file name in ProcessGreetingStream");


            //
            // Indicate that we've processed this stream file.
            //
            _backgroundStreamDownload.ReportProgress(1);
            // The first argument is blank. The total is the items still queued plus the processed
            // count, so it grows if streams are added while work is running.
            if (_progressDisplayUpdate != null)
            {
                _progressDisplayUpdate.Invoke("",_streamsProcessed, _streamQueue.Count + _streamsProcessed);
            }
        }
        /// <summary>
        /// Returns false when the temp file is missing or the pack fails, and true otherwise;
        /// ProcessStreamFile only logs on true.
        /// </summary>
        private bool AddStreamFileToAccessDatabase(string pPathToLocalWavFile, StreamDetails pStreamDetails, AccessDatabaseHelper pAccessDatabaseHelper)
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering AddStreamFileToAccessDatabase in ConnectionStreamBackupFunctions,cs",true,false,false,true);


            //
            // Add this stream.
            //
            Logger.Log("    Processing stream - " + pStreamDetails.ToString(), true, false, false, true);


            //
            // Check the file.
            //
            if (!File.Exists(pPathToLocalWavFile))
            {
                Logger.Log("(Error) invalid file path passed to AddStreamFileToAccessDatabase on ConnectionStreamBackupFunctions:" + pPathToLocalWavFile,true,true);
                return false;
            }


            //
            // Insert the stream into the database.
            //
            // Differentiate the greeting stream for a better 'looking' database.
            //
            if (pStreamDetails.StreamType == StreamObjectType.Greeting)
            {
                // Greeting streams hand the file archive helper to PackBlobIntoMdb, while every
                // other type passes null; the failure handling is the same for both.
                if (!pAccessDatabaseHelper.PackBlobIntoMdb(pStreamDetails.AccessWhereClause, pStreamDetails.AccessTableName,
                                            pStreamDetails.AccessColumnName, pPathToLocalWavFile, _fileArchiveHelper))
                {
                    Logger.Log("(error) failed to update Access database with stream file.",true,true);
                    return false;
                }
            }
            else
            {
                if (!pAccessDatabaseHelper.PackBlobIntoMdb(pStreamDetails.AccessWhereClause, pStreamDetails.AccessTableName,
                                            pStreamDetails.AccessColumnName, pPathToLocalWavFile, null))
                {
                    Logger.Log("(error) failed to update Access database with stream file.",true,true);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs on a thread-pool thread. A Canceled result is turned into e.Cancel so the completed
        /// handler sees Cancelled.
        /// </summary>
        private void BackgroundStreamDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            //
            // Run the download task.
            //
            Logger.Log("Stream file backup task running on thread #" + Thread.CurrentThread.ManagedThreadId.ToString(),true,true);
            if (StreamDownloadBackroundTask(e.Argument as AccessDatabaseHelper) == ReturnValue.Canceled)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Only logs. It checks cancel first, then error, then success, so a cancelled run never
        /// reaches the error check.
        /// </summary>
        private void _backgroundStreamDownload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //
            // Are we in debug mode.
            //
            Logger.Log("[debug] Entering _backgroundStreamDownload_RunWorkerCompleted in ConnectionStreamBackupFunctions,cs",true,false,false,true);

            //
            // Canceled?
            //
            if (e.Cancelled)
            {
                Logger.Log("User canceled export - leaving stream file download thread",true,true);
                return;
            }


            //
            // Exception?
            //
            if (e.Error != null)
            {
                Logger.Log("Exited with error:" + e.Error.Message,true,true);
                return;
            }


            //
            // Success.
            //
            Logger.Log("Stream downloads completed.",true,true);
        }
        /// <summary>
        /// The only place the counter is raised; each ReportProgress(1) in ProcessStreamFile adds
        /// one.
        /// </summary>
        private void BackgroundStreamDownload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _streamsProcessed++;
        }
    }
}
