using System;
using System.Configuration;
using System.Data.Odbc;
using System.Threading;
using System.Threading.Tasks;

namespace Calranex.Utility
{
    /// <summary>
    /// The Connection server that the tool is logged into: its database login over ODBC, its version and the
    /// credentials used for its other interfaces.
    /// </summary>
    public class ConnectionServer : IDisposable
    {
        public const int DatabasePort = 20532;

        /// <summary>
        /// ODBC connection string template from the program's config file: {0}=server, {1}=login, {2}=password,
        /// {3}=database, {4}=port; literal braces are doubled.
        /// </summary>
        public static string OdbcConnectionStringTemplate { get; set; } = ConfigurationManager.AppSettings["OdbcConnectionStringTemplate"];

        public delegate void ConnectionStatusChangeHandler(ConnectionServer pConnectionServer);
        public event ConnectionStatusChangeHandler ConnectionStatusChange;

        public string DatabaseServerName { get; private set; } = "";
        public string DatabaseLoginName { get; private set; } = "";
        public string DatabaseLoginPassword { get; private set; } = "";
        public ConnectionStatus DatabaseConnectionStatus { get; private set; } = ConnectionStatus.NotConnected;
        public string DatabaseLastError { get; private set; } = "";
        public ConnectionOdbcDatabaseFunctions DatabaseFunctions { get; private set; }

        public string HttpProxyLoginName { get; private set; } = "";
        public string HttpProxyPassword { get; private set; } = "";
        public string CliLoginName { get; set; } = "";
        public string CliLoginPassword { get; set; } = "";

        public string UnityVersionString { get; private set; } = "";
        public int UnityVersionMajor => VersionPart(0);
        public int UnityVersionMinor => VersionPart(1);
        public string PrimaryLocationObjectId { get; private set; } = "";

        /// <summary>
        /// Version parts in order: major, minor, revision, build, engineering special (e.g. "12.5.1.12900-18").
        /// </summary>
        private int VersionPart(int pIndex)
        {
            string[] parts = UnityVersionString.Split('.', '-');
            int value;
            return pIndex < parts.Length && int.TryParse(parts[pIndex], out value) ? value : 0;
        }

        /// <summary>
        /// A build of 0 with an engineering special asks for that special on any build of the release.
        /// </summary>
        public bool IsConnectionVersionAtLeast(int pMajor, int pMinor = 0, int pRevision = 0, int pBuild = 0, int pEs = 0)
        {
            int[] wanted = { pMajor, pMinor, pRevision, pBuild, pEs };
            for (int i = 0; i < wanted.Length; i++)
            {
                if (VersionPart(i) != wanted[i] && !(i == 3 && pBuild == 0 && pEs > 0))
                {
                    return VersionPart(i) > wanted[i];
                }
            }
            return true;
        }

        /// <summary>
        /// Logs in on a background thread; ConnectionStatusChange is raised on the caller's thread.
        /// </summary>
        public void LoginDatabaseBackground(string pLoginName, string pPassword, string pServerName, string pProxyLoginName, string pProxyPassword, string pDatabaseName)
        {
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            SetStatus(ConnectionStatus.Connecting);
            Task.Run(() =>
            {
                LoginDatabase(pLoginName, pPassword, pServerName, pProxyLoginName, pProxyPassword, pDatabaseName);
                context.Post(_ => ConnectionStatusChange?.Invoke(this), null);
            });
        }

        public bool LoginDatabaseBlocking(string pLoginName, string pPassword, string pServerName, string pProxyLoginName, string pProxyPassword)
        {
            bool result = LoginDatabase(pLoginName, pPassword, pServerName, pProxyLoginName, pProxyPassword, "");
            ConnectionStatusChange?.Invoke(this);
            return result;
        }

        private void SetStatus(ConnectionStatus pStatus)
        {
            DatabaseConnectionStatus = pStatus;
            ConnectionStatusChange?.Invoke(this);
        }

        private bool LoginDatabase(string pLoginName, string pPassword, string pServerName, string pProxyLoginName, string pProxyPassword, string pDatabaseName)
        {
            Logger.Log("[debug] Entering LoginDatabase in ConnectionServer.cs", true, true, false, true);
            DatabaseServerName = pServerName;
            DatabaseLoginName = pLoginName;
            DatabaseLoginPassword = pPassword;
            HttpProxyLoginName = pProxyLoginName ?? "";
            HttpProxyPassword = pProxyPassword ?? "";
            try
            {
                string connectionString = string.Format(OdbcConnectionStringTemplate ?? "", pServerName, pLoginName, pPassword,
                    string.IsNullOrEmpty(pDatabaseName) ? "unitydirdb" : pDatabaseName, DatabasePort);
                using (var connection = new OdbcConnection(connectionString))
                {
                    connection.Open();
                }
                DatabaseFunctions = new ConnectionOdbcDatabaseFunctions(connectionString);
                UnityVersionString = DatabaseFunctions.GetSingleValueFromQuery("SELECT Version FROM vw_LocalVMS");
                PrimaryLocationObjectId = DatabaseFunctions.GetSingleValueFromQuery("SELECT ObjectID FROM vw_LocalVMS");
                DatabaseLastError = "";
                DatabaseConnectionStatus = ConnectionStatus.Connected;
                Logger.Log($"Logged into Connection server {pServerName}, version {UnityVersionString}");
                return true;
            }
            catch (Exception ex)
            {
                DatabaseLastError = $"Failed to log into the database on {pServerName}: {ex.Message}";
                DatabaseConnectionStatus = ConnectionStatus.FailedWithError;
                Logger.Log("(error) " + DatabaseLastError);
                return false;
            }
        }

        /// <summary>
        /// Nothing to release: each query opens and closes its own connection.  The login stays usable, since the
        /// limited backup disposes the server it was handed, which is the program's shared one.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
