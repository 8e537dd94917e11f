/*
 * Reads and writes an encryption key on a server through a REST session. GetCCMEncryptionKey
 * fetches the key into CCMEncryptionKey, and AddCCMEncryptionKey posts whatever that property
 * holds; each first opens a fresh session with the stored credentials via CanConnectViaCumi.
 * Because the property is publicly settable, a value read through one instance can be assigned to
 * another before posting. Two static checks test server version thresholds through delegates
 * supplied by the caller.
 */
using Calranex.UnityConnection.RestFunctions;
using Calranex.Utility;
using System;
using System.Linq;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Dispose releases nothing; the session created by CanConnectViaCumi is simply dropped with
    /// the instance.
    /// </summary>
    public class EncryptionKeyHelper : IDisposable
    {
        public EncryptionKeyHelper(string pServerName, string pLogin, string pPassword)
        {
            _serverName = pServerName;
            _login = pLogin;
            _password = pPassword;
        }

        #region IDisposable Support
        public void Dispose()
        {
        }
        #endregion

        #region Public Variables
        /// <summary>
        /// Stays null until a successful fetch finds a "key" entry in the JSON response.
        /// </summary>
        public string CCMEncryptionKey { get; set; } = null;
        public bool IsKeyDownloaded { get; set; } = false;
        /// <summary>
        /// Format string with two placeholders that the caller fills with string.Format.
        /// </summary>
        public string BugShowMessage = "CAUTION : {0} Connection Server ({1}) is not having fix of Bug CSCvv365269. Login of imported users will not work after restore to the target server. Administrator must use Bulk Edit Functionality to reset pin/password and enable 'User Must Change at Next Sign-In' configuration for imported users. Refer Bug Link https://bugtracker.example/bug/CSCvv36526 for more details.";

        #endregion

        /// <summary>
        /// Returns true when the delegate reports the version at least one of the two five-part
        /// thresholds; it returns false and logs only when both fail.
        /// </summary>
        public static bool IsConnectionVersionValid(Func<int,int,int,int,int,bool> isVersionAtLeast)
        {
            Logger.Log("[debug] Entering IsConnectionVersionValid in EncryptionKeyHelper.cs", true, true, false, true);


            if (!isVersionAtLeast(12, 5, 1, 201, 0) && !isVersionAtLeast(12, 5, 1, 0, 18))
            {
                Logger.Log("[debug] Connection server is neither at least at 12.5 SU4 nor at 12.5 ES18. Fix of Bug CSCvv36526 is not available.", true, true, false, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same two thresholds as IsConnectionVersionValid, but passes true as the delegate's sixth
        /// argument, whose meaning belongs to the caller's delegate.
        /// </summary>
        public static bool IsBackedUpConnectionVersionValid(Func<int, int, int, int, int, bool?, bool> isVersionAtLeast)
        {
            Logger.Log("[debug] Entering IsBackedUpConnectionVersionValid in EncryptionKeyHelper.cs", true, true, false, true);


            if (!isVersionAtLeast(12, 5, 1, 201, 0, true) && !isVersionAtLeast(12, 5, 1, 0, 18, true))
            {
                Logger.Log("[debug] BackedUp Connection server is neither at least at 12.5 SU4 nor at 12.5 ES18. Fix of Bug CSCvv36526 is not available.", true, true, false, true);
                return false;
            }
            return true;
        }
       
        
        /// <summary>
        /// Builds a new session on every call, replacing any earlier one. The first attempt uses
        /// (true, true). Only if the failure message contains the SSL/TLS channel text does it
        /// retry once with an extra false argument; any other failure, or a second failure, returns
        /// false.
        /// </summary>
        public bool CanConnectViaCumi()
        {
            Logger.Log("[debug] Entering CanConnectViaCumi in EncryptionKeyHelper.cs", true, true, false, true);
            // try connecting via tls
            Logger.Log("[debug] Checking for cupi connectivity for CCM Encryption Key", true, true, false, true);
            try
            {
                _cupiConnectionServer = new ConnectionServerRest(_serverName, _login, _password, true, true);
                Logger.Log("[debug] Connected to server for CUPI functionality using TLS", true, true, false, true);
            }
            catch (System.Exception ex)
            {
              
                //
                // Try TLS once more
                //
                if (ex.Message.Contains("Could not create SSL/TLS secure channel"))
                {
                    try
                    {
                        _cupiConnectionServer = new ConnectionServerRest(_serverName, _login, _password, true, true, false);
                        Logger.Log("[debug] Connected to server for CUPI functionality using TLS", true, true, false, true);
                    }
                    catch (System.Exception ex2)
                    {
                        Logger.Log("(error) failure creating CUPI Connection server instance in CanConnectViaCumi " + ex2.Message, returnLogAtVerboseLevel: false);
                        return false;
                    }
                }
                else
                {
                    Logger.Log("(error) failed to log into Connection server via CUMI using the login credentials provided:" + ex.Message, returnLogAtVerboseLevel: false);
                    return false;
                }
            }
            return true;
        }

        public bool GetCCMEncryptionKey()
        {
            Logger.Log("[debug] Entering GetCCMEncryptionKey in EncryptionKeyHelper.cs", true, true, false, true);

            if (!CanConnectViaCumi())
            {
                return false;
            }

            Logger.Log("Fetching CCMEncryptionKey from source Connection server");
            // Issues a GET to the base URL plus "key". A failed call, or one with no parsed JSON
            // dictionary, returns false without touching CCMEncryptionKey.
            WebCallResult webResult = _cupiConnectionServer.GetCupiResponse(_cupiConnectionServer.BaseUrl + "key", MethodType.Get, "", true);
            if (!webResult.Success || webResult.JsonDictionary == null)
            {
                Logger.Log("(error) Failed to fetch CCMEncryptionKey from source Connection server : " + webResult.ResponseText);
                return false;
            }
            object value;
            if (webResult.JsonDictionary.TryGetValue("key", out value))
            {
                CCMEncryptionKey = value.ToString();
            }

            return true;
        }
        public bool AddCCMEncryptionKey()
        {
            Logger.Log("[debug] Entering AddCCMEncryptionKey in EncryptionKeyHelper.cs", true,true,false,true);
           
            // Connects before the key is checked, so an empty key still opens a session first.
            if (!CanConnectViaCumi())
            {
                return false;
            }
            string body;
            if (string.IsNullOrEmpty(CCMEncryptionKey))
            {
                Logger.Log("(error) CCM Encryption key is empty");
                return false;
            }
            // Builds the POST body by plain string concatenation. For example, a key of abc gives
            // <KeyInformation><key>abc</key></KeyInformation>.
            body = "<KeyInformation>";
            body = body + string.Format("<{0}>{1}</{0}>", "key", CCMEncryptionKey);
            body = body + "</KeyInformation>";

            Logger.Log("Adding CCMEncryptionKey at target Connection server");
            // Posts to the same base-plus-"key" URL used by the fetch; the result is reduced to
            // Success, with the response text logged on failure.
            WebCallResult webResult = _cupiConnectionServer.GetCupiResponse(string.Format("{0}key", _cupiConnectionServer.BaseUrl), MethodType.Post, body, false);
            if (!webResult.Success)
            {
                Logger.Log("(error) Failed to add CCMEncryptionKey at target Connection server : " + webResult.ResponseText);
                return false;
            }

            return true;
        }
        #region Private Variables
        private ConnectionServerRest _cupiConnectionServer;
        private string _serverName;
        private string _login;
        private string _password;
        #endregion
    }
}
