/*
 * Reads switches of the form /Name=[value] or /Name=value out of the text held in
 * CommandLineArguments, which must be set before any of these methods runs. ParseHotModeCliParams
 * drives the hot-mode path: it asks GetCliChunk for each required value in turn, checks that the
 * Access database file exists, and stops at the first missing piece. GetCommandLineForLog masks
 * password values before the command line goes into error messages. GetActiveCommandLineOptions
 * builds a readable summary of the recognised switches. LimitedBackupObject is a small record
 * describing one object picked for a limited backup.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text.RegularExpressions;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport 
{
    /// <summary>
    /// COBRAS Export backup functionality specific to creating a Limited hot-mode backup
    /// </summary>
    public class LimitedBackupObject
    {
        public string ObjectId;
        public string SubscriberObjectId;
        public UnityObjectType ObjectType;
        public string DisplayName;

        /// <summary>
        /// Gives the DisplayName followed by the ObjectType name in square brackets.
        /// </summary>
        public override string ToString()
        {
            return $"{DisplayName} [{ObjectType.ToString()}]";
        }
    }

    /// <summary>
    /// Static, so every caller shares the one CommandLineArguments value.
    /// </summary>
    internal static class ApplicationCommandLineFunctions
    {
        /// <summary>
        /// Shared input for every parser here. GetActiveCommandLineOptions calls ToLower on it
        /// directly, so it must be non-null before that call, while GetCommandLineForLog treats
        /// null as empty.
        /// </summary>
        internal static string CommandLineArguments { get; set; }

        /// <summary>
        /// Returns true only when HotModeTarget, Server, Login and PW are all present and the
        /// target file exists; every value is read from CommandLineArguments. On the first failure
        /// it returns false, and any out values not yet reached stay empty strings.
        /// </summary>
        internal static bool ParseHotModeCliParams(string pCommandLine, out string pAccessDatabasePath, out string pTargetConnectionServer, out string pLoginName, out string pLoginPw, out string pLoginNameProxy, out string pLoginPwProxy)
        {
            pTargetConnectionServer = "";
            pLoginName = "";
            pLoginPw = "";
            pLoginNameProxy = "";
            pLoginPwProxy = "";

            Logger.Log("[debug] Entering ParseHotModeCliParams on ConnectionLimitedBackupFunctions.cs", true, true, false, true);

            if (!GetCliChunk(CommandLineArguments, "HotModeTarget", out pAccessDatabasePath, true))
            {
                Logger.Log("(error) Hot Mode target database could not be fetched from command line in ParseHotModeCliParams:" + GetCommandLineForLog());
                return false;
            }
            else
            {
                // A HotModeTarget path that does not point to an existing file fails the whole
                // parse before the server and login switches are read.
                if (!File.Exists(pAccessDatabasePath))
                {
                    Logger.Log("(error) Hot mode backup failure, could not find target Access database at provided path:" + pAccessDatabasePath);
                    return false;
                }    
            }

            if (!GetCliChunk(CommandLineArguments, "Server", out pTargetConnectionServer, true))
            {
                Logger.Log("(error) target server could not be fetched from command line in ParseHotModeCliParams:" + GetCommandLineForLog());
                return false;
            }

            if (!GetCliChunk(CommandLineArguments, "Login", out pLoginName, true))
            {
                Logger.Log("(error) Login name could not be fetched from command line in ParseHotModeCliParams:" + GetCommandLineForLog());
                return false;
            }

            if (!GetCliChunk(CommandLineArguments, "PW", out pLoginPw, true))
            {
                Logger.Log("(error) Login password could not be fetched from command line in ParseHotModeCliParams:" + GetCommandLineForLog());
                return false;
            }
            // Proxy credentials are optional. Their results are ignored, and GetCliChunk leaves
            // the out value as an empty string when the switch is absent.
            GetCliChunk(CommandLineArguments, "ProxyLogin", out pLoginNameProxy, true);
            GetCliChunk(CommandLineArguments, "ProxyPw", out pLoginPwProxy, true);


            return true;
        }

        /// <summary>
        /// Masks the bracketed value after /PW= or /ProxyPw=, ignoring case, and keeps the prefix
        /// through $1; for example /PW=[abc] /Server=[s1] becomes /PW=[****] /Server=[s1].
        /// </summary>
        private static string GetCommandLineForLog()
        {
            return Regex.Replace(CommandLineArguments ?? "", @"(/(PW|ProxyPw)=\[)[^\]]*", "$1****", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Finds the first /Name=[ (or /Name= when brackets are not expected) with a case-sensitive
        /// search. It returns the text up to the next ], or, without brackets, up to the next space
        /// or the end of the line. The leading slash keeps Login from matching inside
        /// /ProxyLogin=[, and pData is empty whenever false is returned.
        /// </summary>
        internal static bool GetCliChunk(string pCommandLine, string pChunkName, out string pData, bool pExpectBrackets = true)
        {
            pData = "";

            Logger.Log("[debug] Entering GetCliChunk on ConnectionLimitedBackupFunctions.cs", true, true, false, true);

            if (string.IsNullOrEmpty(pCommandLine))
            {
                Logger.Log("(warning) invalid empty command line string passed to GetCliChunk on ConnectionHotModeBackupFunctions");
                return false;
            }

            if (string.IsNullOrEmpty(pChunkName))
            {
                Logger.Log("(warning) invalid empty chunk name string passed to GetCliChunk on ConnectionHotModeBackupFunctions");
                return false;
            }

            // A command line shorter than the name cannot contain it.
            if (pCommandLine.Length < pChunkName.Length)
            {
                Logger.Log("(warning) invalid empty chunk name string passed to GetCliChunk on ConnectionHotModeBackupFunctions");
                return false;
            }

            int chunkStart;

            if (pExpectBrackets)
            {
                chunkStart = pCommandLine.IndexOf($"/{pChunkName}=[");
            }
            else
            {
                chunkStart = pCommandLine.IndexOf($"/{pChunkName}=");
            }

            if (chunkStart < 0)
            {
                return false;
            }

            int chunkCloser;
            if (pExpectBrackets)
            {
                // Searching from chunkStart finds the ] that closes this switch rather than one
                // belonging to an earlier switch, so a value cannot itself contain ].
                chunkCloser = pCommandLine.IndexOf("]", chunkStart);
            }
            else
            {
                // Without brackets the value ends at the next space, or at the end of the string
                // when IndexOf finds none and returns -1.
                chunkCloser =  pCommandLine.IndexOf(" ", chunkStart);
                if (chunkCloser < 1)
                {
                    chunkCloser = pCommandLine.Length;
                }
            }
            
            // Catches a bracketed switch with no closing ], where IndexOf returns -1, which is
            // below chunkStart.
            if (chunkCloser <= chunkStart)
            {
                return false;
            }

            if (pExpectBrackets)
            {                
                // Skips the slash, the name, = and [ (name length plus 3). With /Server=[abc] at
                // index 0 the closer is at 12, so the start is 9 and the length is 12-0-6-3 = 3,
                // giving abc; /PW=[] gives an empty string and true.
                pData = pCommandLine.Substring(chunkStart + pChunkName.Length + 3, chunkCloser - chunkStart - pChunkName.Length - 3);
            }
            else
            {
                // Same arithmetic without the bracket: /Server=abc followed by a space at index 11
                // gives start 8 and length 3.
                pData = pCommandLine.Substring(chunkStart + pChunkName.Length + 2, chunkCloser - chunkStart - pChunkName.Length - 2);
            }    

            return true;
        }

        /// <summary>
        /// Needs CommandLineArguments set. Matching is a lowercase substring test, so any switch
        /// that begins with the text counts; for example /HotModeTarget=[...] alone adds the
        /// /HotMode line.
        /// </summary>
        internal static string GetActiveCommandLineOptions()
        {
            string commandLineLower = CommandLineArguments.ToLower();
            string retVal = $"Current command line options:{Environment.NewLine}{CommandLineArguments}{Environment.NewLine}{Environment.NewLine}";

            // new options to force ssl3? 
            if (commandLineLower.Contains("/forcessl3"))
            {
                retVal += "/ForceSSL3 - this is an unsupported option for forcing HTTPS connections to use SSL3 instead of TLS for downloading greetings and voice names." + Environment.NewLine + Environment.NewLine;
            }

            // new options to force TLS?
            if (commandLineLower.Contains("/forcetls"))
            {
                retVal += "/ForceTLS - this is an unsupported option for forcing HTTPS connections to use TLS 1.1/1.2 instead of SSL3 for downloading greetings and voice names." + Environment.NewLine + Environment.NewLine;
            }

            // new options to just backup voice messages?
            if (commandLineLower.Contains("/justmessages"))
            {
                retVal += "/JustMessages - this is an unsupported option for skipping directly to the message backup section of COBRAS backup." + Environment.NewLine + Environment.NewLine;
            }

            // new options to use CUMI for message backup?
            if (commandLineLower.Contains("/usecumi"))
            {
                retVal += "/UseCUMI - this provides an alternative method of fetching messages via HTTP instead of IMAP for cases where secure IMAP is not supported." + Environment.NewLine + Environment.NewLine;
            }
            //do limited backup
            if (commandLineLower.Contains("/limitedbackup"))
            {
                retVal += "/LimtiedBackup - this provides a way to backup just selected subscribers and the ojects they reference." + Environment.NewLine + Environment.NewLine;
            }

            // HotMode backup?
            if (commandLineLower.Contains("/hotmode"))
            {
                retVal += "/HotMode - This is an automated mode that COBRAS Export runs in when it's driven by COBRAS Import for Unity or Connection when in 'hot mode' moving users between system son the fly." + Environment.NewLine + Environment.NewLine;
            }

             // option to skip testing of URl downloads up-front?
            if (commandLineLower.Contains("/skipwavdownloadtest"))
            {
                retVal += "/SkipWavDownloadTest - this unsupported option skips the test up front for WAV download capability - used for QA testing." + Environment.NewLine + Environment.NewLine;
            }

            // override to store WAV files outside of the database?
            if (commandLineLower.Contains("/storegreetingsinzip"))
            {
                retVal += "/StoreGreetingsInZip - this option stores WAV files for greetings for users and call handlers in a seperate ZIP file archive instead of directly in the Access database file.  This is useful for very large backups or systems that have very long greetings." + Environment.NewLine + Environment.NewLine;
            }

            return retVal;
        }
    }
}
