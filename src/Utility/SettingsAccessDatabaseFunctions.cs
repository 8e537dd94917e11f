using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace Calranex.Utility
{
    /// <summary>
    /// The settings database (settings.mdb) beside the program: saved server logins, backup settings per server and
    /// the email notification settings. Passwords are kept as entered, since the login form and the silent start log in
    /// with the stored value.
    /// </summary>
    public static class SettingsAccessDatabaseFunctions
    {
        private static OleDbConnection _connection;

        public static bool OpenDatabase(string pPathToDatabase)
        {
            if (string.IsNullOrEmpty(pPathToDatabase))
                pPathToDatabase = Application.StartupPath + "\\settings.mdb";
            try
            {
                _connection?.Dispose();
                _connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPathToDatabase);
                _connection.Open();
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("(error) opening settings database in OpenDatabase on SettingsAccessDatabaseFunctions:" + pPathToDatabase + ", error=" + e.Message);
                _connection = null;
                return false;
            }
        }

        public static bool DoesTableExist(string pTableName)
        {
            return Execute("DoesTableExist", "SELECT COUNT(*) FROM [" + pTableName + "]", false);
        }

        public static bool DoesColumnExists(string pTableName, string pColumnName)
        {
            try
            {
                using (OleDbCommand command = Command("SELECT * FROM [" + pTableName + "] WHERE 1=0"))
                {
                    OleDbDataReader reader = command.ExecuteReader();
                    for (int i = 0; i < reader.FieldCount; i++)
                        if (reader.GetName(i).Equals(pColumnName, StringComparison.OrdinalIgnoreCase))
                            return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log("(error) in DoesColumnExists on SettingsAccessDatabaseFunctions:" + e.Message);
            }
            return false;
        }

        public static bool AddTableToAccessDatabase(string pTableName)
        {
            return Execute("AddTableToAccessDatabase", "CREATE TABLE [" + pTableName + "] ([ID] COUNTER)");
        }

        public static bool AddColumnToAccessTable(string pTableName, string pColumnName, string pColumnType)
        {
            return Execute("AddColumnToAccessTable", "ALTER TABLE [" + pTableName + "] ADD COLUMN [" + pColumnName + "] " + pColumnType);
        }

        public static bool AddServerLoginInfo(string pServerName, string pLoginName, long pPort, string pPassword, bool pRootLogin,
            string pProxyLoginName, string pProxyPassword, bool pUseProxy)
        {
            return Execute("AddServerLoginInfo", "DELETE FROM Servers WHERE ServerName=? AND RootLogin=?", true, pServerName, pRootLogin) &&
                   Execute("AddServerLoginInfo", "INSERT INTO Servers (ServerName, LoginName, Port, PWHash, RootLogin, HTTPProxyLogin, HTTPProxyPWHash) VALUES (?,?,?,?,?,?,?)", true,
                       pServerName, pLoginName, pPort, pPassword, pRootLogin, pUseProxy ? pProxyLoginName ?? "" : "", pUseProxy ? pProxyPassword ?? "" : "");
        }

        public static bool GetServerLoginInfo(string pServerName, bool pRootLogin, out string pLoginName, out long pPort, out string pPassword,
            out string pProxyLoginName, out string pProxyPassword)
        {
            pLoginName = pPassword = pProxyLoginName = pProxyPassword = "";
            pPort = 0;
            Dictionary<string, object> values;
            if (!GetRow("SELECT * FROM Servers WHERE ServerName=? AND RootLogin=?", out values, pServerName, pRootLogin))
                return false;
            pLoginName = values["LoginName"].ToString();
            pPort = values["Port"] is DBNull ? 0 : Convert.ToInt64(values["Port"]);
            pPassword = values["PWHash"].ToString();
            pProxyLoginName = values["HTTPProxyLogin"].ToString();
            pProxyPassword = values["HTTPProxyPWHash"].ToString();
            return true;
        }

        public static void FillInDropDownServerList(ComboBox pComboBox, bool pRootLogin)
        {
            pComboBox.Items.Clear();
            try
            {
                using (OleDbCommand command = Command("SELECT ServerName FROM Servers WHERE RootLogin=? ORDER BY ID DESC", pRootLogin))
                {
                    OleDbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                        pComboBox.Items.Add(reader["ServerName"].ToString());
                }
            }
            catch (Exception e)
            {
                Logger.Log("(error) reading servers in FillInDropDownServerList on SettingsAccessDatabaseFunctions:" + e.Message);
            }
            if (pComboBox.Items.Count > 0)
                pComboBox.SelectedIndex = 0;
        }

        public static bool SaveEmailNotificationSettings(string pServer, string pLogin, string pPassword, int pPort, string pSubject,
            string pFromAddress, string pToAddresses, bool pEnabled)
        {
            return SaveEmailNotificationSettings(pServer, pLogin, pPassword, pPort, pSubject, pFromAddress, pToAddresses, pEnabled, null);
        }

        public static bool SaveEmailNotificationSettings(string pServer, string pLogin, string pPassword, int pPort, string pSubject,
            string pFromAddress, string pToAddresses, bool pEnabled, bool? pUseSsl)
        {
            Dictionary<string, object> values;
            if (pUseSsl == null && GetRow("SELECT UseSSL FROM EmailNotification", out values))
                pUseSsl = values["UseSSL"] as bool?;
            return Execute("SaveEmailNotificationSettings", "DELETE FROM EmailNotification") &&
                   Execute("SaveEmailNotificationSettings", "INSERT INTO EmailNotification (SMTPServer, SMTPLogin, SMTPPassword, SMTPPort, Subject, FromAddress, ToAddress, EmailNotificationEnabled, UseSSL) VALUES (?,?,?,?,?,?,?,?,?)", true,
                       pServer, pLogin, pPassword, pPort, pSubject, pFromAddress, pToAddresses, pEnabled, pUseSsl ?? false);
        }

        public static bool GetEmailNotificationSettings(out string pServer, out string pLogin, out string pPassword, out int pPort, out string pSubject,
            out string pFromAddress, out string pToAddresses, out bool pEnabled)
        {
            bool useSsl;
            return GetEmailNotificationSettings(out pServer, out pLogin, out pPassword, out pPort, out pSubject, out pFromAddress, out pToAddresses, out pEnabled, out useSsl);
        }

        public static bool GetEmailNotificationSettings(out string pServer, out string pLogin, out string pPassword, out int pPort, out string pSubject,
            out string pFromAddress, out string pToAddresses, out bool pEnabled, out bool pUseSsl)
        {
            pServer = pLogin = pPassword = pSubject = pFromAddress = pToAddresses = "";
            pPort = 0;
            pEnabled = pUseSsl = false;
            Dictionary<string, object> values;
            if (!GetRow("SELECT * FROM EmailNotification", out values))
                return false;
            pServer = values["SMTPServer"].ToString();
            pLogin = values["SMTPLogin"].ToString();
            pPassword = values["SMTPPassword"].ToString();
            pPort = values["SMTPPort"] is DBNull ? 0 : Convert.ToInt32(values["SMTPPort"]);
            pSubject = values["Subject"].ToString();
            pFromAddress = values["FromAddress"].ToString();
            pToAddresses = values["ToAddress"].ToString();
            pEnabled = values["EmailNotificationEnabled"] as bool? ?? false;
            pUseSsl = values["UseSSL"] as bool? ?? false;
            return true;
        }

        /// <summary>
        /// The BackupSettings row of a server, column name to value (DBNull where empty).
        /// </summary>
        public static bool GetBackupSettings(string pServerName, out Dictionary<string, object> pValues)
        {
            return GetRow("SELECT * FROM BackupSettings WHERE ServerName=?", out pValues, pServerName);
        }

        /// <summary>
        /// Replaces the BackupSettings row of a server; pValues holds the columns other than ID and ServerName.
        /// </summary>
        public static bool SaveBackupSettings(string pServerName, Dictionary<string, object> pValues)
        {
            string columns = string.Concat(pValues.Keys.Select(k => ", [" + k + "]"));
            string markers = string.Concat(pValues.Keys.Select(k => ",?"));
            return Execute("SaveBackupSettings", "DELETE FROM BackupSettings WHERE ServerName=?", true, pServerName) &&
                   Execute("SaveBackupSettings", "INSERT INTO BackupSettings ([ServerName]" + columns + ") VALUES (?" + markers + ")", true,
                       new object[] { pServerName }.Concat(pValues.Values).ToArray());
        }

        private static OleDbCommand Command(string pSql, params object[] pValues)
        {
            var command = new OleDbCommand(pSql, _connection);
            foreach (object value in pValues)
                command.Parameters.AddWithValue("?", value ?? DBNull.Value);
            return command;
        }

        private static bool Execute(string pCaller, string pSql, bool pLogError = true, params object[] pValues)
        {
            try
            {
                using (OleDbCommand command = Command(pSql, pValues))
                    command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                if (pLogError)
                    Logger.Log(string.Format("(error) in {0} on SettingsAccessDatabaseFunctions. Query={1}, error={2}", pCaller, pSql, e.Message));
                return false;
            }
        }

        private static bool GetRow(string pSql, out Dictionary<string, object> pValues, params object[] pParams)
        {
            pValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (OleDbCommand command = Command(pSql, pParams))
                {
                    OleDbDataReader reader = command.ExecuteReader();
                    if (!reader.Read())
                        return false;
                    for (int i = 0; i < reader.FieldCount; i++)
                        pValues[reader.GetName(i)] = reader[i];
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("(error) reading settings database on SettingsAccessDatabaseFunctions. Query={0}, error={1}", pSql, e.Message));
                return false;
            }
        }
    }
}
