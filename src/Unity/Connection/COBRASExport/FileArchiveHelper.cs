/*
 * Builds and extends a ZIP archive on disk through one long-lived ZIP component object, optionally
 * encrypting entries with a password. The constructor unlocks the component and records the target
 * path; OpenNewArchive or OpenExistingArchive can then point it at a file. AddFileToArchive checks
 * the paths and works out each entry name relative to a local root. When the caller wants the
 * source deleted, it quick-appends that single file straight onto the disk file; otherwise it
 * queues the entry in memory. Queued entries reach disk only when CloseArchive or Dispose writes
 * the archive, so one of them must run after the last add.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Calranex.Unity.Connection.COBRASExport
{
    public class FileArchiveHelper : IDisposable
    {
        /// <summary>
        /// Incremented with Interlocked once the constructor has unlocked the component, and
        /// decremented in the finalizer, so it counts instances not yet finalized rather than
        /// instances not yet disposed.
        /// </summary>
        public static int ClassCount;
        private readonly string _archivePassword;
        /// <summary>
        /// Milliseconds to pause after each AddFileToArchive call; zero or a negative value skips
        /// the pause.
        /// </summary>
        private readonly int _threadSleepTime;
        public string PathToLocalZip { get; private set; }
        /// <summary>
        /// Used for both the main archive object and the per-file quick-append object, so every
        /// entry is compressed at the same level.
        /// </summary>
        private const int CompressionLevel = 2;
        public int TotalFilesBackedUp { get; private set; }
        public long TotalBytesBackedUp { get; private set; }
        /// <summary>
        /// CloseArchive disposes this object and sets it to null, which is what the null checks in
        /// the other methods guard against.
        /// </summary>
        private Chilkat.Zip _zipArchive = new Chilkat.Zip();

        public FileArchiveHelper(int sleepTime, string pArchivePassword = "", string pPathToZip = "")
        {
            // A failed unlock throws instead of returning, so a constructed instance always starts
            // with an unlocked component.
            Calranex.Utility.Logger.Log("[debug] Entering FileArchive  constructor in FileArchive.exe", true, true, false, true);
            if (!_zipArchive.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER"))
            {
                Calranex.Utility.Logger.Log("(error) unable to register ChilKat ZIP component in FileArchive:" + _zipArchive.LastErrorText, true, true, false, false, true);
                throw new Exception("Unable to unlock ZIP component library in FileArchive constructor.");
            }

            _threadSleepTime = sleepTime;
            _archivePassword = pArchivePassword;
            PathToLocalZip = pPathToZip;
            // Setting FileName here lets AddFileToArchive_Single test File.Exists on it to choose
            // between building the archive and quick-appending to it.
            _zipArchive.FileName = pPathToZip;
            Interlocked.Increment(ref ClassCount);
        }

        ~FileArchiveHelper()
        {
            // Only adjusts the instance counter; the ZIP object is released by Dispose or
            // CloseArchive, not here.
            Interlocked.Decrement(ref ClassCount);
        }

        public void Dispose()
        {
            // Returns early when CloseArchive has already run, because that method nulls the
            // field.
            if ( _zipArchive == null ) return;

            //write only files still held in memory - quick-appended ones are already on disk
            if (_zipArchive.FileCount > 0) _zipArchive.WriteZipAndClose();
            _zipArchive.Dispose();
        }

        //check if a file exists in this archive
        //(does not check the disk for the file itself)
        public bool FilePresentInArchive(string strFullPath)
        {
            // Converts forward slashes to backslashes and strips leading backslashes before the
            // lookup, e.g. "/calls/a.wav" becomes "calls\a.wav".
            var relativePath = strFullPath.Replace("/", "\\").TrimStart('\\');

            return _zipArchive.GetEntryByName(relativePath) != null;
        }

        public bool OpenNewArchive(string pPathToNewArchive)
        {
            Calranex.Utility.Logger.Log("[debug] Entering OpenNewArchive in FileArchive.cs", true, true, false, true);
            // An empty path is rejected before any file on disk is touched.
            if (pPathToNewArchive.Length < 1)
            {
                Calranex.Utility.Logger.Log("(error) invalid empty path passed into OpenNewArchive on FileArchive", true, true, false, false, true);
                return false;
            }

            // A leftover file at the target path is removed first; if File.Delete throws, the
            // exception reaches the caller rather than producing a false return.
            if (File.Exists(pPathToNewArchive))
            {
                Calranex.Utility.Logger.Log("    Existing archive file being deleted in OpenNewArchive:" + pPathToNewArchive);
                File.Delete(pPathToNewArchive);
            }

            if (!_zipArchive.NewZip(pPathToNewArchive))
            {
                Calranex.Utility.Logger.Log(
                    "(error) unable to open new ZIP archive in FileArchive.  New ZIP Path=" + pPathToNewArchive +
                    ", Error=" + _zipArchive.LastErrorText, true, true, false, false, true);
                return false;
            }
            PathToLocalZip = pPathToNewArchive;
            // Writing at once puts the empty archive on disk, so the next AddFileToArchive_Single
            // finds the file and quick-appends instead of building a new one.
            _zipArchive.WriteZipAndClose();
            TotalFilesBackedUp = 0;
            TotalBytesBackedUp = 0;

            return true;
        }

        public bool OpenExistingArchive(string pPathToExistingArchive, string pServerName, string pPassword = "")
        {
            Calranex.Utility.Logger.Log("[debug] Entering OpenExistingArchive on FileArchive.cs", true, true, false, true);
            if (String.IsNullOrEmpty(pPathToExistingArchive))
            {
                Calranex.Utility.Logger.Log("(error) invalid empty path passed into FileArchive creation routine on FileArchive.", true, true, false, false, true);
                return false;
            }

            if (!File.Exists(pPathToExistingArchive))
            {
                Calranex.Utility.Logger.Log("(error) invalid path passed into OpenExistingArchive on FileArchive:" + pPathToExistingArchive, true, true, false, false, true);
                return false;
            }

            // The server name only has to be non-empty here; nothing later in this method reads
            // it.
            if (pServerName.Length < 1)
            {
                Calranex.Utility.Logger.Log("(error) invalid empty server name passed to OpenExistingArchive on FileArchive.");
                return false;
            }

            if (_zipArchive.OpenZip(pPathToExistingArchive) == false)
            {
                Calranex.Utility.Logger.Log("(error) failed to open ZIP archive in OpenExistingArchive on FileArchive.  Path=" + pPathToExistingArchive + ", error=" + _zipArchive.LastErrorText);
                return false;
            }
            PathToLocalZip = pPathToExistingArchive;

            // The password is applied only when one is supplied; otherwise the archive is opened
            // as it is.
            if (String.IsNullOrEmpty(pPassword) == false)
            {
                _zipArchive.SetPassword(pPassword);
            }

            try
            {
                // Files ending in "wav" are added without compression from this point on, and
                // WriteZip then writes the opened archive. An exception from either call becomes a
                // false return.
                _zipArchive.AddNoCompressExtension("wav");
                _zipArchive.WriteZip();
                return true;
            }
            catch (Exception ex)
            {
                Calranex.Utility.Logger.Log("(error) in OpenExistingArchive on Archive.cs:" + ex);
                return false;
            }
        }

        /// <summary>
        /// Because this is a constant true, the choice between the single and batch paths depends
        /// only on pDeleteAfterAdd.
        /// </summary>
        private const bool QUICK_APPEND = true;

        // Add file to a zip archive
        public bool AddFileToArchive(string pPathToAddToArchive, string pLocalRootPath, bool pDeleteAfterAdd, bool pUseRelativePath = true, string pAlternateFileName = "" )
        {
            // Validation order matters: the component must exist and be unlocked, and only in
            // relative mode must the file and root exist and the file path start with the root.
            Calranex.Utility.Logger.Log("[debug] Entering AddFiletoArchive on FileArchive.cs", true, true, false, true);

            if (_zipArchive == null)
            {
                Calranex.Utility.Logger.Log("(error) ZIP component not initalized in bAddFilesToArchive on FileArchive.");
                return false;
            }

            if (_zipArchive.IsUnlocked() == false)
            {
                Calranex.Utility.Logger.Log("(error) ZIP component not unlocked in bAddFilesToArchive on FileArchive.");
                return false;
            }

            if ( (pUseRelativePath) && (!File.Exists(pPathToAddToArchive)) )
            {
                Calranex.Utility.Logger.Log("(error) File not found in AddFileToArchive on clsARchive:" + pPathToAddToArchive);
                return false;
            }

            if ( (pUseRelativePath) && (!Directory.Exists(pLocalRootPath)) )
            {
                Calranex.Utility.Logger.Log("(error) LocalRootPath passed into AddFileToArchive on clsARchive does not exist:" + pLocalRootPath);
                return false;
            }

            if ( (pUseRelativePath) && (!pPathToAddToArchive.StartsWith( pLocalRootPath )) )
            {
                Calranex.Utility.Logger.Log("(error) local root path is not a sub path of the full file path in AddFileToArchive on FileArchive.  Local root path=" + pLocalRootPath + ", full path=" + pPathToAddToArchive);
                return false;
            }

            string strRelativePath;

            //calculate the path we need to use inside the file
            if (pUseRelativePath)
            {
                // Example: root "C:\Rec" and file "C:\Rec\2\a.wav" give "\2\a.wav", and the check
                // below trims it to "2\a.wav". With root "C:\Rec\" the substring is already
                // "2\a.wav".
                strRelativePath = pPathToAddToArchive.Substring(pLocalRootPath.Length);

                //remove the leading directory separator
                if ( strRelativePath.StartsWith("\\") ) strRelativePath = strRelativePath.Substring(1);
            }
            else
            {
                // Without relative mode the full path is passed on as is, and none of the
                // existence checks above have run.
                strRelativePath = pPathToAddToArchive;
            }

            //change the file name if requested (pAlternateFileName.Length > 0)
            bool bRet;
            // Only files that will be deleted go through the single path, which writes them to
            // disk at once. Batch entries stay in memory, so their source files must remain until
            // the archive is written. pAlternateFileName is honoured only on the single path.
            if (QUICK_APPEND && pDeleteAfterAdd)
            {
                bRet = AddFileToArchive_Single(strRelativePath, pLocalRootPath, pAlternateFileName);
            }
            else
            {
                bRet = AddFileToArchive_Batch(strRelativePath, pLocalRootPath);
            }

            //optionally insert short sleep here to be less of a hog
            if (_threadSleepTime > 0) Thread.Sleep(_threadSleepTime);

            return bRet;
        }

        private bool AddFileToArchive_Single(string pRelativePath, string pLocalRootPath, string pAlternateName = "")
        {
            // A separate ZIP object holds just this one file for quick-append; the using
            // declaration disposes it on every return path.
            using var qa = new Chilkat.Zip();
            // Joins root and relative path with exactly one backslash, e.g. "C:\Rec" plus
            // "2\a.wav" gives "C:\Rec\2\a.wav", while "C:\Rec\" is joined without adding one.
            string strFullPath = pLocalRootPath.Length == 0 || pLocalRootPath.EndsWith("\\") ? pLocalRootPath + pRelativePath : pLocalRootPath + "\\" + pRelativePath;
            
            if (!File.Exists(strFullPath))
            {
                Calranex.Utility.Logger.Log("(error) invalid file reference passed to AddfileToArchive_single:" + strFullPath);
                return false;
            }

            //rename part of the file path if new file name provided:
            if (RenameTargetFile(ref strFullPath, pAlternateName) == false)
            {
                return false;
            }

            // First file for this archive: when nothing exists on disk yet, the main object
            // appends the file and writes the archive, which creates it. Later calls find the file
            // and take the quick-append path below.
            if ( File.Exists(_zipArchive.FileName) == false )
            {
                _zipArchive.AppendFromDir = pLocalRootPath;
                _zipArchive.SetCompressionLevel(CompressionLevel);
                SetArchiveEncryption(_zipArchive);

                //now create the archive if it does not already exist
                if (_zipArchive.AppendOneFileOrDir(strFullPath, false) == false)
                {
                    Calranex.Utility.Logger.Log("(error) failed appending file into ZIP archive in AddFileToArchive on FileArchive.  Relative file path=" + pRelativePath + ", local root path=" + pLocalRootPath + ", error=" + _zipArchive.LastErrorText);
                    return false;
                }
                try
                {
                    if (_zipArchive.WriteZipAndClose() == false)
                    {
                        Calranex.Utility.Logger.Log("(warning) error closing and creating zip file in AddFileToArchive_single on Archive.cs:" + _zipArchive.LastErrorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Calranex.Utility.Logger.Log("(warning) error closing and creating zip file in AddFileToArchive_single on Archive.cs:" + ex);
                    return false;
                }

                // On this path, deleting the source is handed to GlobalItems.DeleteTempFile with a
                // log prefix, and the method reports success regardless of how that goes.
                GlobalItems.DeleteTempFile(strFullPath, "(warning) failure deleting temporary file in AddFileToArchive_single on FileARchive.cs - path=");

                return true;
            }

            //we have previously built the file, so quick-append it:
            qa.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
            // The quick-append object needs a fresh archive before it can take entries. It is
            // never written itself in this method; its entry reaches the main file through
            // QuickAppend.
            if (qa.NewZip("notUsed.zip") == false)
            {
                if (Debugger.IsAttached) Debugger.Break();
                return false;
            }
            qa.AppendFromDir = pLocalRootPath;
            // Uses the same encryption and compression settings as the main object, so appended
            // entries match those already in the file.
            SetArchiveEncryption(qa);

            qa.SetCompressionLevel(CompressionLevel);
            if (qa.AppendOneFileOrDir(strFullPath, false))
            {
                if (qa.QuickAppend(_zipArchive.FileName) == false)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Calranex.Utility.Logger.Log("(error) Quick-appending file to ZIP in AddFiletoArchive_single on FileARchive.cs:" + qa.LastErrorText);
                    return false;
                }

                try
                {
                    // A failed delete is only logged; the method still returns true because the
                    // entry is already in the archive.
                    File.Delete(strFullPath);
                }
                catch (Exception ex)
                {
                    Calranex.Utility.Logger.Log("(warning) failure deleting temporary file in AddFileToArchive_single on FileARchive.cs - path=" + strFullPath + ", error=" + ex);
                }

                return true;
            }

            //failure
            if (Debugger.IsAttached) Debugger.Break();
            Calranex.Utility.Logger.Log("(error) appending single file to ZIP in AddFiletoArchive_single on FileARchive.cs:" + qa.LastErrorText);
            return false;
        }

        //encrypt what goes into pZip when the archive has a password:
        private void SetArchiveEncryption(Chilkat.Zip pZip)
        {
            // Encryption settings are applied only when a password was given to the constructor;
            // otherwise entries are stored unencrypted.
            if (String.IsNullOrEmpty(_archivePassword) == false)
            {
                pZip.Encryption = 4;
                // The key length and password are set together with the encryption mode on
                // whichever ZIP object is passed in, main or quick-append.
                pZip.EncryptKeyLength = 128;
                pZip.EncryptPassword = _archivePassword;
            }
        }

        //alter the path to the file we are working on:
        private bool RenameTargetFile(ref string pSourcefilePath, string pTargetfileName)
        {
            //leave if nothing to do:
            if ( String.IsNullOrEmpty(pTargetfileName) ) return true;

            //calculate new file path
            string strTargetFilePath = Directory.GetParent(pSourcefilePath) + "\\" + pTargetfileName;

            //ensure no clash with existing file name:
            if (File.Exists(strTargetFilePath))
            {
                try
                {
                    // An existing file with the target name is removed first, because File.Move
                    // throws when the destination already exists.
                    File.Delete(strTargetFilePath);
                }
                catch (Exception ex)
                {
                    Calranex.Utility.Logger.Log("(error) removing conflicting file in AddFileToArchive_Single on FileArchiveHelpers:" + ex);
                    return false;
                }
            }
            try
            {
                File.Move(pSourcefilePath, strTargetFilePath);
            }
            catch (Exception ex)
            {
                Calranex.Utility.Logger.Log("(error) renaming file in AddFileToArchive_Single on FileArchiveHelpers:" + ex);
                return false;
            }

            // The caller's path changes only after the move succeeds, so on failure it still
            // points at the original file.
            pSourcefilePath = strTargetFilePath;

            return true;
        }

        private bool AddFileToArchive_Batch(string pRelativePath, string pLocalRootPath )
        {
            // AppendFromDir is reset on every call because the root can differ between calls. The
            // entry lives only in memory until CloseArchive or Dispose writes the archive.
            _zipArchive.AppendFromDir = pLocalRootPath;
            if ( _zipArchive.AppendOneFileOrDir(pRelativePath, true) == false )
            {
                Calranex.Utility.Logger.Log("(error) failed appending file into ZIP archive in AddFileToArchive on FileArchive.  Relative file path=" + pRelativePath + ", local root path=" + pLocalRootPath + ", error=" + _zipArchive.LastErrorText);
                return false;
            }

            return true;
        }

        public bool CloseArchive()
        {
            // Stays false unless a write or close below succeeds.
            bool bRet = false;

            Calranex.Utility.Logger.Log("[debug] Entering CloseArchive on FileArchive.cs", true, true, false, true);

            if (_zipArchive == null)
            {
                Calranex.Utility.Logger.Log("(error) ZIP component not initalized in bAddFilesToArchive on FileArchive for " + PathToLocalZip);
                return false;
            }

            if (_zipArchive.IsUnlocked() == false)
            {
                Calranex.Utility.Logger.Log("(error) ZIP component not unlocked in bAddFilesToArchive on FileArchive for " + PathToLocalZip);
                return false;
            }

            // A non-zero FileCount means there are entries to write, so the archive is written;
            // otherwise it is just closed.
            if (_zipArchive.FileCount > 0)
            {
                if (_zipArchive.WriteZipAndClose() == false)
                {
                    Calranex.Utility.Logger.Log("(error) writing and closing ZIP archive in CloseArchive on FileArchive for " + PathToLocalZip + ":" + _zipArchive.LastErrorText, true, true, false, false, true);
                }
                else
                {
                    bRet = true;
                }
            }
            else
            {
                _zipArchive.CloseZip();
                bRet = true;
            }

            // The object is disposed and nulled even when the write failed, so a second
            // CloseArchive returns false and a later Dispose does nothing.
            _zipArchive.Dispose();
            _zipArchive = null;

            return bRet;
        }
    }
}
