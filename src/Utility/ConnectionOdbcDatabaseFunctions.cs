using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Windows.Forms;

namespace Calranex.Utility
{
    /// <summary>
    /// Queries against the Connection server's database over ODBC.  Each query opens its own connection, which
    /// closes with its reader, so that the background exports and the UI can query at the same time.
    /// </summary>
    public class ConnectionOdbcDatabaseFunctions
    {
        private readonly string _connectionString;

        public ConnectionOdbcDatabaseFunctions(string pConnectionString)
        {
            _connectionString = pConnectionString;
        }

        private OdbcCommand NewCommand(string pQuery, object[] pParams)
        {
            var command = new OdbcCommand(pQuery, new OdbcConnection(_connectionString));
            foreach (object param in pParams ?? new object[0])
            {
                command.Parameters.AddWithValue("", param ?? DBNull.Value);
            }
            command.Connection.Open();
            return command;
        }

        public DbFetchResult FillDataReader(string pQuery, out OdbcDataReader pDataReader, bool pFailIfNoData = false, params object[] pParams)
        {
            Logger.Log("[debug] Entering FillDataReader in ConnectionOdbcDatabaseFunctions.cs", true, false, false, true);
            var result = new DbFetchResult { Successful = false, ErrorDetails = "", SqlQuery = pQuery };
            pDataReader = null;
            try
            {
                OdbcCommand command = NewCommand(pQuery, pParams);
                pDataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                result.ErrorDetails = ex.Message;
                return result;
            }
            if (pFailIfNoData && !pDataReader.HasRows)
            {
                result.ErrorDetails = "No data returned on a query that required results";
                return result;
            }
            result.Successful = true;
            return result;
        }

        public DbFetchResult FillDataTableBlocking(string pQuery, out DataTable pDataTable, bool pFailIfNoData = false, params object[] pParams)
        {
            pDataTable = new DataTable();
            OdbcDataReader reader;
            DbFetchResult result = FillDataReader(pQuery, out reader, pFailIfNoData, pParams);
            if (reader != null)
            {
                using (reader)
                {
                    pDataTable.Load(reader);
                }
            }
            return result;
        }

        public int GetCount(string pCountQuery)
        {
            string value = GetSingleValueFromQuery(pCountQuery);
            int count;
            return int.TryParse(value, out count) ? count : 0;
        }

        public string GetSingleValueFromQuery(string pQuery, bool pLogIfNoValue = false, string pDefaultValue = "", params object[] pParams)
        {
            try
            {
                using (OdbcCommand command = NewCommand(pQuery, pParams))
                using (command.Connection)
                {
                    object value = command.ExecuteScalar();
                    if (value != null && value != DBNull.Value)
                    {
                        return value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("(error) in GetSingleValueFromQuery on ConnectionOdbcDatabaseFunctions.cs:" + ex.Message + ", query=" + pQuery);
                return pDefaultValue;
            }
            if (pLogIfNoValue)
            {
                Logger.Log("(warning) no value returned in GetSingleValueFromQuery for query=" + pQuery);
            }
            return pDefaultValue;
        }

        /// <summary>
        /// Finds one user by alias or by primary extension.  Returns true only when exactly one user matches.
        /// </summary>
        public bool FindUserByAliasOrExtension(string pAlias, string pExtension, bool pIgnoreCase, ref int pMatchCount, ref string pObjectId, ref string pFailureReason)
        {
            string query = pIgnoreCase
                ? "SELECT ObjectID FROM vw_Subscriber WHERE fn_tolower(Alias)=? OR DTMFAccessID=?"
                : "SELECT ObjectID FROM vw_Subscriber WHERE Alias=? OR DTMFAccessID=?";
            DataTable table;
            DbFetchResult result = FillDataTableBlocking(query, out table, false, pIgnoreCase ? (pAlias ?? "").ToLower() : pAlias ?? "",
                string.IsNullOrEmpty(pExtension) ? null : pExtension);
            if (!result.Successful)
            {
                pFailureReason = "Error searching for user: " + result.ErrorDetails;
                return false;
            }
            pMatchCount = table.Rows.Count;
            if (pMatchCount != 1)
            {
                pFailureReason = pMatchCount == 0
                    ? $"No user found with alias={pAlias} or extension={pExtension}"
                    : $"{pMatchCount} users found with alias={pAlias} or extension={pExtension}";
                return false;
            }
            pObjectId = table.Rows[0]["ObjectID"].ToString();
            return true;
        }

        /// <summary>
        /// Fills a combo box with the objects of a view: the display column is shown and the id column kept as value.
        /// </summary>
        public bool FillComboBoxWithObjects(ComboBox pComboBox, string pViewName, string pDisplayColumn, string pIdColumn, bool pSortByDisplayName, string pWhereClause, string pSelectedObjectId)
        {
            string query = $"SELECT {pDisplayColumn}, {pIdColumn} FROM {pViewName}";
            if (!string.IsNullOrEmpty(pWhereClause))
            {
                query += " WHERE " + pWhereClause;
            }
            if (pSortByDisplayName)
            {
                query += " ORDER BY " + pDisplayColumn;
            }
            DataTable table;
            DbFetchResult result = FillDataTableBlocking(query, out table);
            if (!result.Successful)
            {
                Logger.Log("(error) filling combo box in FillComboBoxWithObjects on ConnectionOdbcDatabaseFunctions.cs:" + result);
                return false;
            }
            pComboBox.DataSource = null;
            pComboBox.DisplayMember = table.Columns[0].ColumnName;
            pComboBox.ValueMember = table.Columns[1].ColumnName;
            pComboBox.DataSource = table;
            if (!string.IsNullOrEmpty(pSelectedObjectId))
            {
                pComboBox.SelectedValue = pSelectedObjectId;
            }
            return true;
        }

        public static string GetIdFromCurrentComboBoxItem(ComboBox pComboBox)
        {
            return pComboBox.SelectedValue?.ToString() ?? "";
        }

        public static bool IsValidExtension(string pExtension, int pMinLength, bool pAllowEmpty, bool pAllowSpecialCharacters)
        {
            if (string.IsNullOrEmpty(pExtension))
            {
                return pAllowEmpty;
            }
            if (pExtension.Length < pMinLength)
            {
                return false;
            }
            return pExtension.All(c => char.IsDigit(c) || (pAllowSpecialCharacters && (c == '*' || c == '#')));
        }
    }
}
