using Microsoft.VisualBasic.Devices;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
//	1. Existence of the Mailboxes Access Delegate Account role in target user account
//	2.	Server is at lest version 8.5
//	3.	Target user has access to backup secure speach contents
	
	
#pragma warning disable CS0168  // we just enable loggaling within this file it's fine
	
	
	class ConnectionCUMIMessageFunctions: IDisposable
	{
		readonly Calranex.UnityConnection.RestFunctions.ConnectionServerRest _cupiConnectionServer;
		readonly ConcurrentQueue<MessageDetail> _messageQueue;
		BackgroundWorker _backgroundMessageDownload;
		AccessDatabaseHelper _accessDatabaseHelper;
		readonly ConnectionServer _odbcConnectionServer;
		readonly string _secureMessagePassword;
		readonly bool _includeSecureMessages;
		const long MaximumMessageDatabaseFileSize = 800000000;  // we limit the max database file size to 800MB due to PST limitations
		int _messagesProcessed;
		long _messagesFetchedFromServer;
		string _tenantAlias;

		
		readonly Action<string, int, int> _progressDisplayUpdate;

		public string PathToCurrentMessageBackupFile {get; private set;}
		public bool FinishedProcessingMessages {get; private set;}
		public ProcessingPriorityLevels ProcessingPriority {get; set;}
		
		internal struct MessageDetail {
			internal string RecipientAlias {get; set;}
			internal string RecipientObjectId {get; set;}
			internal string SenderSmtpAddress {get; set;}
			internal string MessageObjectId {get; set;}
			internal string Subject {get; set;}
			internal int AttachmentCount {get; set;}
			internal DateTime ArrivalTime {get; set;}
			internal bool Private {get; set;}
			internal bool Read {get; set;}
			internal bool Urgent {get; set;}
			internal bool Secure {get; set;}
			internal string CallerAni {get; set;}
			internal string Rfc822MessageId {get; set;}

			public override string ToString()  {
				return string.Format("Message details: Recipient Alias={0}, Sender Address={1}, Subject=[{2}]", RecipientAlias, SenderSmtpAddress, Subject);
            }			
		}
		
		public ConnectionCUMIMessageFunctions(string pPathToBackupFolder, ConnectionServer pOdbcConnectionServer, Action<string, int, int> pProgressUpdateFunction, 
		                                      bool pIncludeSecureMessages, string pSecurePassword, ProcessingPriorityLevels pProcessingPriority,string pTenantAlias)
		{
			Logger.Log("[debug] Entering ConnectionCUMIMessageFunctions constructor in ConnectionCUMIFunctions.cs");			
			
			if (string.IsNullOrEmpty(pPathToBackupFolder)) {
				Logger.Log("(error) empty path to backup folder passed to ConnectionCUMIMessageFunctions constructor.");
				throw new ArgumentException("empty path to backup folder passed to ConnectionCUMIMessageFunctions constructor.");
			}
			
			if (Directory.Exists(pPathToBackupFolder) == false) {
				Logger.Log("(error) path to backup folder passed to ConnectionCUMIMessageFunctions constructor does not exist:" + pPathToBackupFolder);
				throw new ArgumentException("path to backup folder passed to ConnectionCUMIMessageFunctions constructor does not exist:" + pPathToBackupFolder);
			}
			
			if (pOdbcConnectionServer == null || pOdbcConnectionServer.DatabaseConnectionStatus != ConnectionStatus.Connected) {
				Logger.Log("(error) ConnectionServer object passed to ConnectionCUMIMessageFunctions constructor not attached.");
				throw new ArgumentException("ConnectionServer object passed to ConnectionCUMIMessageFunctions constructor not attached.");
			}			
			
			if (pIncludeSecureMessages && string.IsNullOrEmpty(pSecurePassword)) {
				Logger.Log("(error) secure messages set to be exported but no password provided to ConnectionCUMIMessageFunctions constructor.");
				throw new ArgumentException("secure messages set to be exported but no password provided to ConnectionCUMIMessageFunctions constructor.");
			}			 
					
			_odbcConnectionServer = pOdbcConnectionServer;
			_tenantAlias = pTenantAlias;
						
			if (GenerateNewMessageBackupFileName(pPathToBackupFolder,pTenantAlias) == false) {
				Logger.Log("(error) Failed to copy empty message database to new target location in ConnectionCUMIMessageFunctions constructor.");
				throw new Exception("Failed to copy empty message database to new target location in ConnectionCUMIMessageFunctions constructor.");
			}
			
			try {
				_accessDatabaseHelper = new AccessDatabaseHelper(PathToCurrentMessageBackupFile);
			}
			catch(Exception e) {
				Logger.Log("(error) failure creating AccessDatabaseHelper instance in ConnectionCUMIMessageFunctions constructor:" + e.Message);
				throw;
			}

			try {
				_cupiConnectionServer = new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(
					pOdbcConnectionServer.DatabaseServerName, pOdbcConnectionServer.DatabaseLoginName, pOdbcConnectionServer.DatabaseLoginPassword, 
					true, true, false);
				Logger.Log("Connected to server for CUPI functionality using TLS");
			}
			catch (Exception e) {
				if (e.Message.Contains("Could not create SSL/TLS secure channel")) {
					try {
						_cupiConnectionServer = new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(
							pOdbcConnectionServer.DatabaseServerName, pOdbcConnectionServer.DatabaseLoginName, pOdbcConnectionServer.DatabaseLoginPassword, 
							true, true, false);
						Logger.Log("Connected to server for CUPI functionality using TLS");
					} catch (Exception f) {
						Logger.Log("(error) failure creating CUPI Connection server instance in ConnectionCUMIMessageFunctions constructor:" + f.Message);
						throw;
					}
				} else {
					Logger.Log("(error) failure creating CUPI Connection server instance in ConnectionCUMIMessageFunctions constructor:" + e.Message);
					throw;
				}
			}
			
			_messageQueue = new ConcurrentQueue<MessageDetail> ();
			_messagesProcessed = 1;
			_progressDisplayUpdate = pProgressUpdateFunction;
			ProcessingPriority = pProcessingPriority;
			_includeSecureMessages = pIncludeSecureMessages;
			_secureMessagePassword = pSecurePassword;
			FinishedProcessingMessages = true;
		}
		
		
		public int MessagesProcessed() {
			return _messagesProcessed;
		}
		
		
		public int MessagesLeftToProcess () {
			return _messageQueue.Count;
		}
		
		
		public bool IsMessageQueueEmpty() {
			return _messageQueue.IsEmpty;
		}
		

		public void AddMessageToDownload(MessageDetail pMessageDetail) {
			_messageQueue.Enqueue(pMessageDetail);
		}
		
		
		public void StartProcessingMessages() {
			Logger.Log("[debug] Entering StartProcessingMessages in ConnectionCUMIFunctions.cs");
			if (_backgroundMessageDownload != null)
			    return;
			   			
			_backgroundMessageDownload = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = false};
			_backgroundMessageDownload.DoWork += BackgroundMessageDownload_DoWork;
			_backgroundMessageDownload.ProgressChanged += BackgroundMessageDownload_ProgressChanged;
			_backgroundMessageDownload.RunWorkerCompleted += _backgroundMessageDownload_RunWorkerCompleted;
			_backgroundMessageDownload.RunWorkerAsync(_accessDatabaseHelper);			
			FinishedProcessingMessages = false;
		}
		
		
		ReturnValue MessageProcessingBackroundTask() {
			Logger.Log("[debug] Entering MessageProcessingBackroundTask in ConnectionCUMIFunctions.cs");			
			while (true) {
				while (_messageQueue.IsEmpty == false) {
					FinishedProcessingMessages = false;
					MessageDetail currentJob;
					if (_messageQueue.TryDequeue(out currentJob) == false) {
						// experienced rare failures in pulling item from queue - just work the queue again and they're normally
						// processed in the next cycle
						Logger.Log("(Warning) failed pulling task from message queue in MessageProcessingBackroundTask on ConnectionMessageBackupFunctions" + 
						           currentJob.ToString());
						Thread.Sleep(50);
					} else {
						ProcessMessage(currentJob);
						Logger.Log("Messaged download from server so far: " + _messagesFetchedFromServer);
					}
					
					if (FinishedProcessingMessages)
						break;
					
					if (this.CancelationRequested()) {
						Logger.Log("(warning) cancelation request recieved in MessageProcessingBackroundTask - exiting message process.");
						break;
					}
					
					// report the progress
					_backgroundMessageDownload.ReportProgress(1);

				    // update the progress as well
				    if (_progressDisplayUpdate != null) {
				        _progressDisplayUpdate("", _messagesProcessed, _messageQueue.Count + _messagesProcessed);
				    }
				}
			
				// give a delay between jobs that if we find new entries not desynchronied into the queue prior to the loop
				// exits due to the main thread completing then we have time to process them.
				Thread.Sleep(2000);
			
				if (CancelationRequested())
                    return ReturnValue.Canceled;

                if (_messageQueue.IsEmpty)
                    FinishedProcessingMessages = true;
            }
		}
		
        public bool ValidateWav(string strPath)
        {
            if (strPath == null)
                strPath = "";
            if (strPath == "")
                return false;

            clsWaveProcessor objWave = new clsWaveProcessor();
            return objWave.WaveHeaderIN(strPath);
        }
		void ProcessMessage(MessageDetail pMessageDetails) {
			Logger.Log("[debug] Entering ProcessMessage in ConnectionCUMIFunctions.cs");			
			// check valid state
			if (CancelationRequested())
				return;
			Logger.Log("    Processing message:" + pMessageDetails.ToString());

            string textTranscription = "";

			// create a temporary direcrory for the mutiple wav messages split by beeps for individual message parts
			string pathToTemporaryFolder = Path.GetTempPath() + Guid.NewGuid().ToString();
			try {
				Directory.CreateDirectory(pathToTemporaryFolder);
				
				// get any wav attachments
				string localPathForCurrentPart = "";
				for (int i = 0; i < pMessageDetails.AttachmentCount; i++) {
					localPathForCurrentPart = $"{pathToTemporaryFolder}\\{pMessageDetails.MessageObjectId.Replace(":","_")}_{i}.wav";
					if (_cupiConnectionServer.DownloadMessageAttachment(_cupiConnectionServer.BaseUrl, localPathForCurrentPart, pMessageDetails.RecipientObjectId, "0:" + pMessageDetails.MessageObjectId, i).Success == false) {
						Logger.Log($"(error) fetching message attachment #{i} in ProcessMessage on ConnectionCUMIFunctions for message:{pMessageDetails}");
					}

                    if (ValidateWav(localPathForCurrentPart))
                    {
                        Console.WriteLine("it's a wav file");
                    }
                    else
                    {
                        textTranscription = File.ReadAllText(localPathForCurrentPart);
                        File.Delete(localPathForCurrentPart);
                    }
                }

                if (string.IsNullOrEmpty(textTranscription) == false)
                {
                    pMessageDetails.AttachmentCount = pMessageDetails.AttachmentCount - 1;
                }
				// if this message has multiple parts and we have multiple peices then combine the uadio wirh beeps seperating, otherwise using the single peice
				// if the multiple parts were combined
				if (pMessageDetails.AttachmentCount > 1) {
					localPathForCurrentPart = $"{pathToTemporaryFolder}\\{Guid.NewGuid().ToString()}.wav";
					if (CombineWavsSeperatedByBeeps(pathToTemporaryFolder, localPathForCurrentPart) == false)  {
						Logger.Log("(error) failed to combine multiple part message into single WAV stream on ProcessMessage in ConnectionCUMIMessageFunctions.cs");
						return;
					}
				}
				
				// build a MIME email file
				Chilkat.Email emailMessage;
                if (ConstructEmlFileForNewMessage(pMessageDetails, localPathForCurrentPart,textTranscription, out emailMessage) == false) {
					Logger.Log("(error) failed to create email file from message details in ProcessMessage on ConnectionCUMIMessageFunctions.cs. Message=" + pMessageDetails.ToString());
					if (Logger.DebugMode)
						MessageBox.Show(
							"[DEBUG] Failed to get WAV file path when constructing new EML file for message extraction - check location at:" + localPathForCurrentPart);
					return;
				}

                if (!string.IsNullOrEmpty(textTranscription))
                {
                    emailMessage.AddFileAttachment2(localPathForCurrentPart, "audio/wav");
                }
                // insert the message into the general Access database procedure
                if (AddMessageToAccessDatabase(emailMessage, pMessageDetails) == false) {
					Logger.Log("(error) adding message to Access backup database in ProcessMessage on ConnectionCUMIMEssageFunctions.cs");
				} else {
					Logger.Log("[debug] message added.");
				}
			} catch (Exception e) {
				Logger.Log("(error) in ProcessingMessage:" + e.Message);
			} finally {
				// delete the temp folder
				try {
					if (Directory.Exists(pathToTemporaryFolder)) {
						DirectoryInfo emptyDirectory = new DirectoryInfo (pathToTemporaryFolder);
						foreach (FileInfo file in emptyDirectory.GetFiles ())
							file.Delete ();
						emptyDirectory.Delete (true);
					} 
				} catch (Exception e) {
					Logger.Log("(warning) failed to clean up all temporary files in ProcessMessage in ConnectionCUMIMessageFunctions.cs:" + e.Message);
				}
			}
			
			// last step is to test if the database has exceeded the size limit and start a new database if it has. This is important as there
			// are large PST size limitations and direct message attachment downloads make large files.
			FileInfo fileInfo = new FileInfo(PathToCurrentMessageBackupFile);
			if (fileInfo.Length > MaximumMessageDatabaseFileSize) {
				try {
					Logger.Log("** Maximum filesize for message database reached, creating a new file");
					_accessDatabaseHelper.Dispose();
					GenerateNewMessageBackupFileName(Directory.GetParent(PathToCurrentMessageBackupFile).ToString(),_tenantAlias);
					_accessDatabaseHelper = new AccessDatabaseHelper(PathToCurrentMessageBackupFile);
					Logger.Log("    File created.");
				}
				catch(Exception e) {
					Logger.Log("(error) generating a new message backup database connection in ProcessMessage on ConnectionCUMIMessageFunctions:" + e.Message);
					Logger.Log("    Cannot continue processing messages - exiting message backup routine.");
					FinishedProcessingMessages = true;
				}
			}
		}

        /// <summary>
        /// Generate a MIME email file from the WAV file that was sent via CUMI
        /// </summary>
        /// <param name="pMessageDetails">The message details from the CUMI API</param>
        /// <param name="pPathToWavFile">Path to the WAV file sent via CUMI</param>
        /// <param name="strTranscription">Text transcription of the message, if any</param>
        ///   <param name="pEmail">Resulting struct for the generated EML file</param>
        /// <returns></returns>
        private bool ConstructEmlFileForNewMessage(MessageDetail pMessageDetails, string pPathToWavFile,string strTranscription, out Chilkat.Email pEmail) {
			Logger.Log("[debug] Entering ConstructElmFileForNewMessage in ConnectionCUMIFunctions.cs",false);
			
			// Use ChilkatMime / Email to create a new email file with the command options desired
			using Chilkat.Mime mime = new Chilkat.Mime();
			pEmail = new Chilkat.Email();
			
			if (mime.UnlockComponent("CHILKAT_UNLOCK_CODE") == false) {
				Logger.Log("(error) failed to unlock 3rd part MIME component in ProcessMessage on ConnectionCUMIMessageFunctions:" + mime.LastErrorText);
				return false;
			}
			
			if (string.IsNullOrEmpty(pPathToWavFile) || File.Exists(pPathToWavFile) == false) {
				Logger.Log("(error) invalid WAV path passed to ConstructElmFileForNewMessage on ConnectionCUMIMessageFunctions.cs:" + pPathToWavFile);
				return false;
			}
			
            if (string.IsNullOrEmpty(strTranscription))
            {
                if (mime.SetBodyFromFile(pPathToWavFile) == false)
                {
                    Logger.Log(string.Format("(error) failed to load mime body from WAV in ConstructElmFileForNewMessage on ConnectionCUMIMessageFunctions.cs. Wav={0}, error={1}", pPathToWavFile, mime.LastErrorText));
                    return false;
                }
            }
            else
            {
                if (mime.SetBodyFromPlainText(strTranscription) == false)
                {
                    Logger.Log(string.Format("(error) failed to load text transcription body ConstructElmFileForNewMessage on ConnectionCUMIMessageFunctions.cs. error={0}", mime.LastErrorText));
                    return false;
                }
                else
                {
                    // we have to make this a multipart mixed if we are to add attachments
                    mime.ConvertToMultipartMixed();
                }
            }
			
			// set some meta information so the EmailImportTool express can import this into the connection Access database properly
			mime.Disposition = "";
			mime.Filename = "";
			var mimeText = mime.GetMime();
			mime.Dispose();
		
			pEmail.SetFromMimeText(mimeText);
			pEmail.EmailDate = pMessageDetails.ArrivalTime;
			pEmail.Subject = pMessageDetails.Subject;
			pEmail.FromAddress = pMessageDetails.SenderSmtpAddress;

			// add message-id is one exists
			pEmail.AddHeaderField("X-CalranexUnity-MessageType", "Voice");
			pEmail.AddHeaderField("X-CalranexUnity-CallerAni", pMessageDetails.CallerAni);
			if (pMessageDetails.Secure) 
				pEmail.AddHeaderField("X-CalranexUnity-Secure", "1");
			if (pMessageDetails.Read) 
				pEmail.AddHeaderField("X-CalranexUnity-Status", "READ");
			else
				pEmail.AddHeaderField("X-CalranexUnity-Status", "NEW");
			if (pMessageDetails.Urgent)
				pEmail.AddHeaderField("Importance", "High");
			else
				pEmail.AddHeaderField("Importance", "Normal");
			if (pMessageDetails.Private)
				pEmail.AddHeaderField("Sensitivity", "Private");
			else
				pEmail.AddHeaderField("Sensitivity", "Normal");
				
			if (string.IsNullOrEmpty(pMessageDetails.Rfc822MessageId) == false)
				pEmail.AddHeaderField("Message-Id", $"<{pMessageDetails.Rfc822MessageId}>");
			
			return true;
		}
		
		        
		/// <summary>
		/// Uses the wavcat.exe command line tool with beeps between the contents of the directory passed
		/// </summary>
		/// <param name="pPathToFolderWithWavs">Backup folder that has the individual wav files for each message part</param>
		/// <param name="pTargetPathForConsolidatedWavFile">Path to the target wav file</param>
		/// <returns>true on success, false on fail</returns>
		bool CombineWavsSeperatedByBeeps(string pPathToFolderWithWavs, string pTargetPathForConsolidatedWavFile) {
			Logger.Log("[debug] Entering CombineWavSeperatedByBeeps in ConnectionCUMIFunctions.cs");
			// validate the path
			if (Directory.Exists(pPathToFolderWithWavs) == false) {
				Logger.Log("(warning) non existing directory passed to CombineWavsSeperatedbyBeeps:" + pPathToFolderWithWavs);
				return false;
			}
			
			string[] pathsToCombineParts =  Directory.GetFiles(pPathToFolderWithWavs);

            if (pathsToCombineParts.Length == 0) {
				Logger.Log("(warning) no files in directory passed to CombineWavsSeperatedbyBeeps:" + pPathToFolderWithWavs);
				return false;
			} else if (pathsToCombineParts.Length == 1) {
				// if there's only a single item in the directory then just copy it and let it complete
				try {
					File.Copy(pathsToCombineParts[0], pTargetPathForConsolidatedWavFile);
					return true;
				} catch (Exception e)
				{
					Logger.Log($"(error) copying file to target in CombineWavsSEepratedByBeeps:{pTargetPathForConsolidatedWavFile}, error={e.Message}");
					return false;
				}
			}
			
			// we have two options here - we can either call the 'wavcat' function line into the GUI or we re-build it using raw byte stream manipulation
			// Using the command line for the first version of this and we'll extend to the native methods later if needed
			string beepPath = System.IO.Directory.GetParent(Application.ExecutablePath)?.ToString() + "\\beep.wav";
			string wavCatArguments = $"\"{pathsToCombineParts[0]}\"";

			for (int i = 1 ; i < pathsToCombineParts.Length; i++) {
                if (IsFileAWav(pathsToCombineParts[i]))
                {
                    wavCatArguments += $" \"{beepPath}\" \"{pathsToCombineParts[i]}\"";
                }
                else
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

			wavCatArguments += $" \"{pTargetPathForConsolidatedWavFile}\"";
			
			// launch wavcat
			Process p = null;
			try {
				p = new Process();
				var processStartInfo = new ProcessStartInfo();
				processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				processStartInfo.FileName =$"{Directory.GetParent(Application.ExecutablePath)}\\WavTools\\wavcat.exe";
				processStartInfo.Arguments = wavCatArguments;
				p.StartInfo = processStartInfo;
				p.Start();
				p.WaitForExit();
				return true;
			} catch (Exception e) {
				Logger.Log("(error) in CombineWavsSeperatedByBeeps in ConnectionCUMIMEssageFunctions.cs:" + e.Message);
				return false;
			} finally  {
				//clean up the local copy
				if (p != null)
					p.Dispose();
			}
		}

        bool AddMessageToAccessDatabase(Chilkat.Email pEmail, MessageDetail pMessageDetails)  {
			Logger.Log($"        Processing message. Subject={pEmail.Subject}, Date={pEmail.EmailDate}, Sender={pEmail.From}");
			string tempFilePath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString()+ ".eml";
			Logger.Log("        Using temporary path for message:" + tempFilePath, showInConsole:false, overrideLogLimits:true);
			if (pEmail.SaveEml(tempFilePath) == false)  {
				Logger.Log("(error) saving email to email file in AddMessageToAccessDatabase on ConnectionMessageBackupFunctions.cs. Path=" + tempFilePath);
				return false;
			}

			//// if the message is secure then we have to encrypt
			if (pMessageDetails.Secure) {
				if (_includeSecureMessages == false) {
					Logger.Log("            Skipping secure messages as they are not selected for backup");
					GlobalItems.DeleteTempFile(tempFilePath, "(warning) failure deleting temporary wav file name in AddMessageToAccessDatabase");
					return true;
				}
				if (_secureMessagePassword.Length < 8) {
					if (Debugger.IsAttached)  {
						Debugger.Break();
					}
					Logger.Log("(error) secure message encountered but no secure message password collected prior to export - skipping message.");
					GlobalItems.DeleteTempFile(tempFilePath, "(warning) failure deleting temporary wav file name in AddMessageToAccessDatabase");
					return false;
				}
			}
			
			// insert the file into the Access database as a blob so the index value returned can be used to set the row values with the @key keyword
			if (CompressedFiles.CompressFilesToZip(tempFilePath + ".zip",pMessageDetails.Secure, _secureMessagePassword, new string[] {tempFilePath}) == false) {
				if (Debugger.IsAttached)  {
					Debugger.Break();
				}
				Logger.Log("(error) message failed to compress/encrypt prior to insertion into backup database - skipping message.");
				GlobalItems.DeleteTempFile(tempFilePath, "(warning) failure deleting temporary wav file name in AddMessageToAccessDatabase");
				return false;
			}
			
			GlobalItems.DeleteTempFile(tempFilePath, "(warning) failed to delete temporary compressed message file in AddMessageToAccessDatabase");
			tempFilePath = tempFilePath + ".zip";
			Logger.Log("        Creating temp zip path for message:" + tempFilePath, showInConsole:false, overrideLogLimits:true);

			_accessDatabaseHelper.ClearValues();
			_accessDatabaseHelper.AddValue("FromAddress", pEmail.FromAddress);
			_accessDatabaseHelper.AddValue("FromAlias", FetchAliasFromAddress(pEmail.FromAddress));
			_accessDatabaseHelper.AddValue("ToSubscriberObjectID", pMessageDetails.RecipientObjectId);
			_accessDatabaseHelper.AddValue("ToAlias", pMessageDetails.RecipientAlias);
			_accessDatabaseHelper.AddValue("ArrivalTime", pEmail.EmailDate);
			_accessDatabaseHelper.AddValue("Subject", pEmail.Subject);
			_accessDatabaseHelper.AddValue("CallerANI", pMessageDetails.CallerAni);
			_accessDatabaseHelper.AddValue("SensitivityPrivate", pMessageDetails.Private);
			_accessDatabaseHelper.AddValue("PriorityUrgent", pMessageDetails.Urgent);
			_accessDatabaseHelper.AddValue("Read", pMessageDetails.Read);
			_accessDatabaseHelper.AddValue("IsSecure", pMessageDetails.Secure);
			int newMessageIndex;	
			bool messageAdded = false;
			if (_accessDatabaseHelper.CommitValues("Messages", "", out newMessageIndex) == false)
				Logger.Log("(error) Inserting new message record in AddMessageToAccessDatabase on ConnectionMessageBackupFunctions");
			else if (_accessDatabaseHelper.PackBlobIntoMdb("index=" + newMessageIndex, "Messages", "MessageAttachment", tempFilePath, null) == false)
				Logger.Log("(error) packing EML file into new database record in AddMessageToAccessDatabase");
			else
				messageAdded = true;
			
			// add a tally count so we can keep track of the number of messages we import
			if (messageAdded)
				_messagesFetchedFromServer++;
			
			GlobalItems.DeleteTempFile(tempFilePath, "(warning) failure deleting temporary file in AddMessageToAccessDatabase");
			return messageAdded;
		}
		
		
		/// <summary>
		/// Basically just gets the 'Alias' from the email address and fakes up a 'Domain' section by using the server name
		/// </summary>
		/// <param name="pFromAddress"></param>
		/// <returns></returns>
		string FetchAliasFromAddress(string pFromAddress) {
			if (string.IsNullOrEmpty(pFromAddress)) {
				Logger.Log("(warning) empty address passed to FetchAlisFromAddress");
				return "";
			}
			if (pFromAddress.Length < 4) {
				Logger.Log("(warning) invalid address passed to FetchAlisFromAddress:" + pFromAddress);
				return "";
			}
			if (pFromAddress.Equals("unityconnection", StringComparison.InvariantCultureIgnoreCase))
				return "unityconnection";
			string[] split = pFromAddress.Split('@');
            if (split.Length != 2)
            {
                Logger.Log("(warning) invalid address passed to FetchAlisFromAddress:" + pFromAddress);
                return "";
            }
            else
                return split[0];
		}
		
		
		void BackgroundMessageDownload_DoWork(object sender, DoWorkEventArgs e) {
			Logger.Log("Message backup task running on thread #" + Thread.CurrentThread.ManagedThreadId);
			if (MessageProcessingBackroundTask() == ReturnValue.Canceled) 
				e.Cancel = true;
		}


		void _backgroundMessageDownload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Logger.Log("[debug] Entering _backgroundMessageDownload_RunWorkerCompleted in ConnectionCUMIFunctions.cs");
			// do nothing of the user canceled the task
			if (e.Cancelled)
				return;
			
			// check if anythign bad happened
			if (e.Error != null) {
				Logger.Log("Exited with error:" + e.Error.Message);
				return;
			}
			Logger.Log("Message downloads completed.");
		}		
		

		void BackgroundMessageDownload_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			_messagesProcessed++;
		}
		
		
		bool CancelationRequested() {
			Thread.Sleep((int)ProcessingPriority);
			if (GlobalItems.UserCancelationRequested) {
				FinishedProcessingMessages = true;
				return true;
			}
			return false;
		}
		
		
		bool GenerateNewMessageBackupFileName(string pTargetParentFolder, string pTenantName) {
			Logger.Log("[debug] Entering GenerateNewMessageBackupFileName in ConnectionCUMIFunctions.cs");
			String appendDateString = DateTime.Now.ToString("yyyyMMdd_HH_mm_ss");
			if (pTargetParentFolder.EndsWith("\\") == false)
				pTargetParentFolder += "\\";
			
			// validate the path is valid
			if (Directory.Exists(pTargetParentFolder) == false) {
				Logger.Log("(error) target backup folder passed to GenerateNewMessageBackupFilename on ConnectionMessageBackupFunctions does not exist:" + pTargetParentFolder);
				return false;
			}
			
			if (string.IsNullOrEmpty(pTenantName) == false)
				pTenantName = "_" + pTenantName;
			
			string target = string.Format("{0}UnityMessage_Backup_{1}{2}_{3}.MDB", pTargetParentFolder, _odbcConnectionServer.DatabaseServerName, pTenantName, appendDateString);
			PathToCurrentMessageBackupFile = "";
			
			// we now copy the existing blank file from the installation path into the target path
			// validate the target file is here
			if (File.Exists(Application.StartupPath + "\\emptyMessages.mdb") == false) {
				Logger.Log("(error) Empty database file 'emptyMessages.mdb' not found in the application installation folder in GenerateNewMessageBackupFileName creation");
				return false;
			}
			
			// copy from the startup path into the target folder
			try {
				File.Copy(Application.StartupPath + "\\emptyMessages.mdb", target);
			} catch (Exception e) {
				Logger.Log("(error) Failure copying EmptyMessages.mdb file from the application folder to the target in GenerateNewMessageBackupFileName:" + target + ", error=" + e.Message);
				return false;
			}
			
			// move on anyway - no matter what our path 'should' be the value file
			PathToCurrentMessageBackupFile = target;
			return true;
		}
		
		
		
		/// <summary>
		/// This static function is used to determine if we can reach the target Connection server and login using the ODBC settings and that the target user has the correct role access
		/// to the user account and that the optional secure sppech option in the connection server has been selected and 
		/// </summary>
		/// <param name="pIncludeSecureMessages"></param>
		/// <param name="pConnectionServer"></param>
		/// <returns></returns>
		public static bool CanConnectViaCumi(bool pIncludeSecureMessages, ConnectionServer pConnectionServer) {
			Logger.Log("[debug] Entering CanConnectViaCumi in ConnectionCUMIFunctions.cs");
			// check version
			if (pConnectionServer.IsConnectionVersionAtLeast(8, 5, 0, 0, 0) == false) {
				Logger.Log("(warning) CUMI message backup option is configured however the target Connection server is not at least at 8.5.");
				return false;
			}
			
			try {
				var restServer = new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(pConnectionServer.DatabaseServerName, pConnectionServer.DatabaseLoginName, pConnectionServer.DatabaseLoginPassword, true, true, false);
				Logger.Log("Connected to server for CUPI functionality using TLS");
			}
			catch (Exception e) {
				if (e.Message.Contains("Could not create SSL/TLS secure channel")) {
					try {
						var restServer = new Calranex.UnityConnection.RestFunctions.ConnectionServerRest(pConnectionServer.DatabaseServerName, pConnectionServer.DatabaseLoginName, pConnectionServer.DatabaseLoginPassword, true, true, false);
						Logger.Log("Connected to server for CUPI functionality using TLS");
					} catch (Exception f) {
						Logger.Log("(error) failure creating CUPI Connection server instance in ConnectionCUMIMessageFunctions constructor:" + f.Message);
						return false;
					}
				} else {
					Logger.Log("(error) failed to log into Connection server via CUMI using the login credentials provided:" + e.Message);
					return false;
				}
			}

			// check delegate role access
			if (DoesLoginAccountHaveDelegateMailAccessRole(pConnectionServer) == false) {
				Logger.Log("(warning) the current login user does not have the 'Mailboxes Access Delegate Account' role which is required for exporting messages");
				return false;
			}

			// check if they're using the secure message option and do not have the system policy set to allow this option
			if (pIncludeSecureMessages) {
				// 1 = API is allowed to access the secure messages for other people
				string val = pConnectionServer.DatabaseFunctions.GetSingleValueFromQuery("SELECT Value FROM vw_Configuration WHERE FullName='System.API.CumiAccessSecureMessageAttachments'");
				int intVal;
				if (string.IsNullOrEmpty(val) || int.TryParse(val, out intVal) == false || intVal != 1) {
					Logger.Log("(warning) Secure messages selected for backup and CUMI message extraction is enabled however you do not have the option in 'Advanced | API Settings |  Allow Access to Secure Message Recordings through CUMI' set.");
					return false;
				}
			}
			return true;
		}
		
		
		/// <summary>
		/// Validates if the user used by ODBC authentication to connect to the server has the appropriate role to access users via CUMI
		/// </summary>
		/// <param name="pConnectionServer"></param>
		/// <returns></returns>
		static bool DoesLoginAccountHaveDelegateMailAccessRole(ConnectionServer pConnectionServer) {
			// connect to the database and find out if the ODBC user has the required access rights to use CUMI
			string loginName = (pConnectionServer.DatabaseLoginName ?? "").Replace("'", "''");
			string queryString = string.Format("Select COUNT(*) FROM vw_role, vw_Policy WHERE vw_Policy.Alias='{0}' AND vw_Role.roleName='Mailbox Access Delegate Account' AND vw_Role.ObjectId = vw_Policy.RoleObjectId", loginName);
			return pConnectionServer.DatabaseFunctions.GetCount(queryString) > 0;
		}
		
		
		static bool IsFileAWav(string pPathToFile) {
			if (FileMimeType.GetMimeFromFile(pPathToFile).Equals("audio/wav", StringComparison.InvariantCultureIgnoreCase))
				return true;
			return false;
		}

		public void Dispose()  {
			// wait while the background task works through the queue
			for (int i=0; _backgroundMessageDownload != null && _backgroundMessageDownload.IsBusy; i++) {
				if (_messageQueue.IsEmpty && FinishedProcessingMessages)
					break;
				Thread.Sleep(500);
			}
			_accessDatabaseHelper.Dispose();
		}
	}
}
