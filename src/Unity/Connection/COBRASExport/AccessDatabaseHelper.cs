/*
 * Wraps one OleDb connection to an Access database file and offers a few ways to read and write
 * it. Column values for a single row are staged in an in-memory dictionary with AddValue, then
 * CommitValues turns them into an INSERT, or into an UPDATE when a WHERE clause matches exactly
 * one row. AddSingleRowToAccessTable and the two CommitValues overloads can return the new
 * autonumber through SELECT @@IDENTITY on the same connection. Readers, counts and name/value
 * lookups run ad hoc SQL. Binary files move between disk and a table column, or into a zip
 * archive, through PackBlobIntoMdb and UnPackBlobFromMdb. Writes are serialized per instance by
 * two separate monitor locks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Holds a single connection for its whole lifetime and disposes it in Dispose, including a
    /// connection that the caller supplied. Staged values are kept until ClearValues is called, so
    /// a caller that writes several rows must clear them between rows.
    /// </summary>
    public class AccessDatabaseHelper : IDisposable
    {
        /// <summary>
        /// Shared by every query method; most of them refuse to run unless it is Open, while
        /// PackBlobIntoMdb reopens a temporary copy from the stored connection string instead.
        /// </summary>
        readonly OleDbConnection _oConnection;
        /// <summary>
        /// Kept so PackBlobIntoMdb can build a fresh connection to the same file if _oConnection is
        /// no longer open.
        /// </summary>
        readonly string _currentAccessConnectionString;
        /// <summary>
        /// Column name to value for the row being built; insertion order here decides both the
        /// column list and the parameter order in CommitValues.
        /// </summary>
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Guards CommitValues only; AddSingleRowToAccessTable uses _lockObjectSingleAdd, so the
        /// two kinds of write do not exclude each other.
        /// </summary>
        readonly object _lockObject = new object();
        readonly object _lockObjectSingleAdd = new object();
        /// <summary>
        /// Adopts an already-open connection; a null or closed connection is rejected with an
        /// ArgumentException before any field is set.
        /// </summary>
        public AccessDatabaseHelper(OleDbConnection pConnection)
        {
            Logger.Log("[debug] Entering AccessDatabaseHelper constructor", isDebug: true);

            if (pConnection==null || pConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) OleDBConnection passed to AccessDatbaseHelper constructor not open to an Access database.");
                throw  new ArgumentException("OleDBConnection passed to AccessDatbaseHelper constructor not open to an Access database.");
            }

            _oConnection = pConnection;
            _currentAccessConnectionString = pConnection.ConnectionString;
            Logger.Log("[debug] AccessDatabaseHelper class constructed to existing datasource=" +  pConnection.ConnectionString, true, false, false, true);
        }
        /// <summary>
        /// Opens a new connection to the given file through the Jet 4.0 OLE DB provider after
        /// checking that the path is non-empty and the file exists.
        /// </summary>
        public AccessDatabaseHelper(string pPathToAccessDatabaseFile)
        {
            Logger.Log("[debug] Entering AccessDatabaseHelper constructor", isDebug: true);

            if (String.IsNullOrEmpty(pPathToAccessDatabaseFile))
            {
                Logger.Log("(error) Path to Access DB passed to AccessDatbaseHelper constructor does not exists:" + pPathToAccessDatabaseFile);
                throw new ArgumentException("Path to Access DB passed to AccessDatbaseHelper constructor empty.");
            }

            if (!File.Exists(pPathToAccessDatabaseFile))
            {
                Logger.Log("(error) Path to Access DB passed to AccessDatbaseHelper constructor does not exists:" + pPathToAccessDatabaseFile);
                throw new ArgumentException("Path to Access DB passed to AccessDatbaseHelper constructor does not exists:" + pPathToAccessDatabaseFile);
            }
            String connectionString;
            connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPathToAccessDatabaseFile;

            // Any failure to construct or open the connection is logged and rethrown as
            // ArgumentException carrying the original message, so callers see one exception type
            // for every constructor failure.
            try
            {
                _oConnection = new OleDbConnection(connectionString);
                _oConnection.Open();
                _currentAccessConnectionString = connectionString;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("(error) Failed to create new OleDBConnection object in AccessDatabaseHelper constructor using connection string={0}\nError={1}",connectionString,e.Message));
                throw new ArgumentException(string.Format("Failed to create new OleDBConnection object in AccessDatabaseHelper constructor using connection string={0}\n{1}", connectionString, e.Message));
            }
            Logger.Log("[debug] AccessDatabaseHelper class constructed to new datasource=" + connectionString, isDebug: true);
        }
        public void ClearValues()
        {
            _values.Clear();
        }
        /// <summary>
        /// Dictionary.Add throws on a duplicate or null column name; that is caught here and
        /// reported as false, leaving the first value for that name in place.
        /// </summary>
        public bool AddValue(String pColumnName, Object pValue)
        {
            try
            {
                _values.Add(pColumnName, pValue);
            }
            catch(Exception e)
            {
                Logger.Log("(error) adding value in AddValue on AccessDatabaseHelper:" + e.Message);
                return false;
            }
            return  true;
        }
        /// <summary>
        /// Writes the staged values as one row and returns false rather than throwing on every
        /// failure path. With no WHERE clause it always inserts. With a clause it counts matches
        /// first: 0 matches inserts a new row, 1 match updates that row, and more than 1 or a
        /// failed count aborts. For example, values {Name="A", Id=5} and clause "Id=5" on a table
        /// with no such row produce "INSERT INTO T ([Name],[Id]) VALUES (?,?)".
        /// </summary>
        public bool CommitValues(String pTableName, string pWhereClause = "")
        {
            Logger.Log("[debug] Entering CommitValues constructor in AccessDatabaseHelper.cs", isDebug: true);

            String localWhereClause = "";

            if (_oConnection == null || _oConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) database connection in AccessDatabaseHelper is not attached to an open database.");
                return false;
            }

            if (String.IsNullOrEmpty(pTableName))
            {
                Logger.Log("(error) table name passed to CommitValues on AccessDatabaseHelper is empty");
                return false;
            }
            if (_values.Count == 0)
            {
                Logger.Log("(error) CommitValues on AccessDatabaseHelper called but no values have been provided to add to the database.");
                return false;
            }
            if (!String.IsNullOrEmpty(pWhereClause))
            {
                // The count is taken before the lock is acquired, so it is not covered by
                // _lockObject.
                int recordExists = RecordExists(pTableName, pWhereClause);
                if (recordExists < 0)
                    return false;
                if (recordExists>1)
                    return false;
                // An empty localWhereClause is what makes GenerateCommandText emit INSERT instead
                // of UPDATE.
                localWhereClause = recordExists == 0 ? "" : pWhereClause;
            }
            // Waits up to 5 seconds for the per-instance lock and gives up with false if another
            // thread is still inside CommitValues.
            if (!Monitor.TryEnter(_lockObject, 5000))
            {
                Logger.Log("(error) Could not get lock to update Access MDB file in CommitValues on AccessDatabaseHelper");
                return false;
            }

            using (OleDbCommand command = new OleDbCommand())
            {
                try
                { 
                    command.Connection = _oConnection;
                    command.CommandType = CommandType.Text;
                    // Parameters must be added before the command text is built from the same
                    // dictionary; both walks skip null values in the same order, so the n-th
                    // marker binds to the n-th parameter. OleDb binds by position, not by the
                    // @name text.
                    if (!AddCommandParameters(command))
                        return false;

                    command.CommandText = GenerateCommandText(pTableName, localWhereClause);

                    // If parameter creation fails, the early return still passes through the
                    // finally block, so the lock is released on every path out of this try.
                    command.ExecuteNonQuery();
                    if(Logger.DebugMode)
                    { 
                        Logger.Log(String.Format("[debug] CommitValues on AccessDatabaseHelper.\n Command text={0}",command.CommandText ), true, false);
                        DumpParamsToLog();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Logger.Log(String.Format("(error) in CommitValues on AccessDatabaseHelper.\n Command text={0}\n Error={1}", command.CommandText,e.Message));
                    DumpParamsToLog();

                    return false;
                }
                finally
                {
                    // Exit runs only after TryEnter succeeded, because the unlocked path returned
                    // before the using block.
                    try {  Monitor.Exit(_lockObject); }
                    catch (Exception ex) { Logger.Log("(error) releasing monitor lock in CommitValues on AccessDatabaseHelper:" + ex); }
                }
            }
        }
        public bool CommitValues(String pTableName, string pWhereClause,out int pIndex)
        {
            Logger.Log("[debug] Entering CommitValues constructor in AccessDatabaseHelper.cs", isDebug: true);
            pIndex = 0;
            if (CommitValues(pTableName, pWhereClause))
            { 
                using (OleDbCommand fetchIdentityValueCommand = new OleDbCommand())
                {
                    fetchIdentityValueCommand.CommandText = "SELECT @@IDENTITY"; 
                    fetchIdentityValueCommand.Connection = _oConnection;
                    fetchIdentityValueCommand.CommandType = CommandType.Text;
                    try
                    {
                        OleDbDataReader reader = fetchIdentityValueCommand.ExecuteReader();

                        if (reader != null && reader.HasRows)
                        {
                            reader.Read();
                            // GetInt32 requires the identity value to be a 32-bit integer; any
                            // other type throws and is reported as false by the catch below.
                            pIndex = reader.GetInt32(0);
                        }
                        reader?.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Log("(error) executing reader in CommitValues on AccessDatabaseHelper:" + e);
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns -1 for bad arguments, a closed connection or a failed query, 0 when the reader
        /// has no row, and otherwise the COUNT(*) result. A count above 1 is returned as is, with a
        /// warning and a dump of the staged values; CommitValues treats it as a refusal to update.
        /// </summary>
        private int RecordExists(String pTableName, string pWhereClause) 
        {
            Logger.Log("[debug] Entering RecordExists constructor in AccessDatabaseHelper.cs", isDebug:true);
            if (_oConnection == null || _oConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) database connection in AccessDatabaseHelper is not attached to an open database in RecordExists.");
                return -1;
            }
            if (String.IsNullOrEmpty(pTableName))
            {
                Logger.Log("(error) table name passed to RecordExists on AccessDatabaseHelper is empty");
                return -1;
            }
            if (String.IsNullOrEmpty(pWhereClause))
            {
                Logger.Log("(error) WHERE clause passed to RecordExists on AccessDatabaseHelper is empty");
                return -1;
            }

            using (OleDbCommand queryCountCommand = new OleDbCommand())
            {
                queryCountCommand.Connection = _oConnection;
                queryCountCommand.CommandType = CommandType.Text;

                // Table name and WHERE clause are pasted into the SQL text as given, so the clause
                // must already be valid Access SQL.
                String query = String.Format("SELECT COUNT(*) FROM {0} WHERE {1}", pTableName, pWhereClause);
                queryCountCommand.CommandText = query;
                OleDbDataReader reader;

                try
                {
                    reader = queryCountCommand.ExecuteReader();
                }
                catch(Exception e)
                {
                    // Breaks into an attached debugger before logging; without a debugger this is
                    // skipped and the method just returns -1.
                    if(Debugger.IsAttached)
                        Debugger.Break();

                    Logger.Log(String.Format("(error) reading record in RecordExists on AccessDatabaseHelper using query[{0}], error={1}", query, e.Message));
                    return -1;
                }
                if (reader == null || !reader.HasRows)
                    return 0;
                reader.Read();
                int rowCount = reader.GetInt32(0);
                reader.Close();
                if(rowCount>1)
                {
                    Logger.Log(String.Format("(warning) more than one row returned in RecordExists on AccessDatabaseHelper. Query={0}, rows returned={1}", query, rowCount));
                    DumpParamsToLog();
                }
                return rowCount;
            }
        }
        /// <summary>
        /// Adds one parameter per non-null staged value, named "@" plus the column name, in
        /// dictionary order. Returns false for a null command, no values, or an AddWithValue
        /// failure. A null value is skipped here and in GenerateCommandText alike, so that column
        /// is left out of the SQL entirely rather than written as NULL.
        /// </summary>
        private bool AddCommandParameters(OleDbCommand pCommand)
        {
            Logger.Log("[debug] Entering AddCommandParameters constructor in AccessDatabaseHelper.cs", isDebug: true);
            if(pCommand==null)
            {
                Logger.Log("(error) Command object passed to ConstructcommandParameters on AccessDatabaseHelper is null");
                return false;
            }

            if(_values.Count==0)
            {
                Logger.Log("(error) ConstructCommandParameters on AccessDatabaseHelper called but no values have been provided to add to the database.");
                return false;
            }

            foreach(var keyValuePair in _values)
            {
                if (keyValuePair.Value == null)
                {
                    if (!Debugger.IsAttached) continue;
                    Debugger.Break();
                    continue;
                }
                // The type test compares the runtime type name to "DateTime" ignoring case, rather
                // than using a type check.
                if(keyValuePair.Value.GetType().Name.Equals("DateTime",StringComparison.CurrentCultureIgnoreCase))
                {
                    // Formats the date to whole seconds inside '#' delimiters and parses it back,
                    // so the parameter carries a DateTime without fractional seconds. This
                    // conversion is outside the try below, so a parse failure propagates to
                    // CommitValues, which catches it and returns false.
                    String dateTimeString = ((DateTime)keyValuePair.Value).ToString("#yyyy-MM-dd HH:mm:ss#");
                    pCommand.Parameters.AddWithValue("@"+keyValuePair.Key,DateTime.Parse(dateTimeString));
                }
                else
                {
                    try
                    { 
                        pCommand.Parameters.AddWithValue("@" + keyValuePair.Key, keyValuePair.Value);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(String.Format("(error) adding command parameter [{0}] in AddCommandParameters on AccessDatabaseHelper:{1}", keyValuePair.Key, e.Message));
                        DumpParamsToLog();
                        return false;
                    }
                }
            }
            return true;
        }
        private String GenerateCommandText(String pTableName, String pWhereClause="")
        {
            Logger.Log("[debug] Entering GenerateCommandText constructor in AccessDatabaseHelper.cs", true, false, false, true);
            String commaSeparatedNames = "";
            String commaSeparatedParameterMarkers = "";
            
            if(_values.Count==0)
            {
                Logger.Log("(error) _value dictionary is empty in the call to GenerateCommandText on AccessDatabaseHelper");
                return "";
            }

            foreach(var keyValuePair in _values)
            {
                if (keyValuePair.Value == null)
                {
                    if (!Debugger.IsAttached) continue;
                    Debugger.Break();
                    continue;
                }

                if(String.IsNullOrEmpty(pWhereClause))
                {
                    commaSeparatedNames += string.Format("[{0}],",keyValuePair.Key);
                    commaSeparatedParameterMarkers += "?,";
                }
                else
                {
                    commaSeparatedNames += string.Format("[{0}]=@{0},", keyValuePair.Key);
                }
            }
            // Each loop pass appends a trailing comma, so the last one is trimmed; for example
            // "[A],[B]," becomes "[A],[B]".
            commaSeparatedNames = commaSeparatedNames.TrimEnd(',');
            // The marker list stays empty on the UPDATE path, so it is only trimmed when the
            // INSERT path filled it.
            if(commaSeparatedParameterMarkers.Length > 0)
                commaSeparatedParameterMarkers = commaSeparatedParameterMarkers.TrimEnd(',');

            return  String.IsNullOrEmpty(pWhereClause) ?
                        string.Format("INSERT INTO {0} ({1}) VALUES ({2})",  pTableName, commaSeparatedNames, commaSeparatedParameterMarkers) : 
                        string.Format("UPDATE {0} SET {1} WHERE {2}", pTableName, commaSeparatedNames,pWhereClause);
        }
        /// <summary>
        /// Logs every staged key and value, nulls included, and is called after failures so the log
        /// shows what was being written.
        /// </summary>
        internal void DumpParamsToLog()
        {
            Logger.Log("AccessDatabaseHelper values collection content:", true, false);
            foreach(var keyValuePair in _values)
            {
                Logger.Log(string.Format("     key=[{0}], value=[{1}]", keyValuePair.Key, keyValuePair.Value), true, false);
            }
        }
        public int AddSingleRowToAccessTable(String pInsertQueryString, params object[] pParams)
        {
            Logger.Log("[debug] Entering AddSingleRowToAccessTable constructor in AccessDatabaseHelper.cs", true, false, false, true);
            string commaSeparatedParameterMarkers = ""; 
            if (String.IsNullOrEmpty(pInsertQueryString))
            {
                Logger.Log("(error) empty query string passed to AddSingleRowToAccessTable on AccessDatabaseHelper.");
                return 0;
            }
            if (pParams==null || pParams.Length==0)
            {
                Logger.Log("(error) empty set of parameters passed to AddSingleRowToAccessTable on AccessDatabaseHelper.");
                return 0;
            }
            // Uses its own lock with the same 5-second wait as CommitValues; on timeout nothing is
            // written and 0 is returned.
            if (!Monitor.TryEnter(_lockObjectSingleAdd, 5000))
            {
                Logger.Log("(error) Could not get lock to update Access MDB file in AddSingleRowToAccessTable on AccessDatabaseHelper");
                return 0;
            }
            using (OleDbCommand addCommand = new OleDbCommand())
            {
                foreach (var param in pParams)
                {
                    // Parameters are unnamed because OleDb matches them to the "?" markers purely
                    // by position, in argument order.
                    addCommand.Parameters.AddWithValue("", param);
                    commaSeparatedParameterMarkers += "?,";
                }

                commaSeparatedParameterMarkers = commaSeparatedParameterMarkers.TrimEnd(',');
                String query = String.Format("{0} VALUES ({1})", pInsertQueryString, commaSeparatedParameterMarkers);

                addCommand.Connection = _oConnection;
                addCommand.CommandType = CommandType.Text;
                addCommand.CommandText = query;

                OleDbDataReader reader = null;
                try
                {
                    addCommand.ExecuteNonQuery();
                    // The same command object is reused for the identity query, so the insert's
                    // parameters are cleared first. The query must run on the same connection to
                    // see the identity value just generated.
                    addCommand.Parameters.Clear();
                    addCommand.CommandText = "SELECT @@IDENTITY";
                    reader = addCommand.ExecuteReader();

                    if (reader != null && reader.HasRows)
                    {
                        reader.Read();
                        // Returning from inside the try still runs the finally, which disposes the
                        // reader and releases the lock.
                        return reader.GetInt32(0);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(String.Format("(error) adding row in AddSingleRowToAcessTable on AccessDatabaseHelper. Query={0}\nError={1}", query, e.Message));
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    return 0;
                }
                finally
                {
                    if (reader != null) 
                        reader.Dispose();
                    try
                    {
                        Monitor.Exit(_lockObjectSingleAdd);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("(error) releasing monitor lock in AddSingleRowToAcessTable on AccessDatabaseHelper:" + ex);
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Copies every column of exactly one matching row into pValues, keyed by column name. A
        /// first COUNT(*) query must return exactly 1, so zero or several matches give false.
        /// pValues is always a new dictionary, empty or partly filled on failure. An empty pWhere
        /// reads the whole table, which only succeeds if the table holds a single row.
        /// </summary>
        public bool GetNameValuePairsFromTable(String pTableName, string pWhere, out Dictionary<String, Object> pValues)
        {
            Logger.Log("[debug] Entering GetNameValuePairsFromTable constructor in AccessDatabaseHelper.cs", true, false, false, true);
            OleDbDataReader reader;
            pValues = new Dictionary<string, object>();
            if(_oConnection==null || _oConnection.State!=ConnectionState.Open)
            {
                Logger.Log("(error) database connection in GetNameValuePairsFromTable is not attached to an open database.");
                return false;
            }
            if(String.IsNullOrEmpty(pTableName))
            {
                Logger.Log("(error) Empty table name sent to GetNameValuePairsFromTable");
                return false;
            }
            string query;
            if(String.IsNullOrEmpty(pWhere))
            { 
                query = String.Format("SELECT COUNT(*) FROM {0}", pTableName);
            }
            else
            {
                query = String.Format("SELECT COUNT(*) FROM {0} WHERE {1}", pTableName,pWhere);
            }
            using (OleDbCommand queryCountCommand = new OleDbCommand())
            {
                queryCountCommand.Connection = _oConnection;
                queryCountCommand.CommandType = CommandType.Text;
                queryCountCommand.CommandText = query;

                try
                {
                    reader = queryCountCommand.ExecuteReader();
                }
                catch (Exception e)
                {
                    Logger.Log(String.Format("(error) reading record in GetNameValuePairsFromTable on AccessDatabaseHelper using query[{0}], error={1}", query, e.Message));
                    return false;
                }
                if (reader == null || !reader.HasRows)
                    return false;
                
                reader.Read();
                int rowCount = reader.GetInt32(0);
                reader.Close();
                // Requires exactly one match so the name/value pairs are not taken from an
                // arbitrary first row.
                if(rowCount!=1)
                {
                    return false;
                }
            }

            if (String.IsNullOrEmpty(pWhere))
            { 
                query = String.Format("SELECT * FROM {0}", pTableName);
            }
            else
            {
                query = String.Format("SELECT * FROM {0} WHERE {1}", pTableName,pWhere);
            }

            using (OleDbCommand fetchCommand = new OleDbCommand())
            {
                fetchCommand.Connection = _oConnection;
                fetchCommand.CommandType = CommandType.Text;
                fetchCommand.CommandText = query;

                try
                {
                    reader = fetchCommand.ExecuteReader();
                }
                catch (Exception e)
                {
                    Logger.Log(String.Format("(error) reading record in GetNameValuePairsFromTable on AccessDatabaseHelper using query[{0}], error={1}", query, e.Message));
                    return false;
                }
                if (reader == null || !reader.HasRows)
                    return false;
                reader.Read();
                for(int i = 0; i < reader.FieldCount; i++)
                {
                    try
                    { 
                        // The indexer returns DBNull.Value for NULL fields, so callers see DBNull
                        // rather than null. A repeated column name in the result makes Add throw,
                        // which ends the method with false.
                        pValues.Add(reader.GetName(i), reader[i]);
                    }
                    catch(Exception e)
                    {
                        Logger.Log("(error) adding name value pair in GetNameValuePairsFromTable on AccessDatabaseHelper:" + e.Message);
                        return false;
                    }
                }
                reader.Close();
            }
            return true;
        }
        /// <summary>
        /// Opens a reader for any query, with positional parameters bound in the order given, and
        /// hands it back through pDataReader. The caller then owns and must close it. Successful is
        /// true whenever a reader was produced. With pFailIfNoData set and no rows, Successful is
        /// still true, and the empty result is signalled only through ErrorDetails and an expanded
        /// SQLQuery. pQuery must be non-null, because only its length is checked.
        /// </summary>
        public AccessDbFetchResult FillDataReader(String pQuery,out OleDbDataReader pDataReader, bool pFailIfNoData = false,params Object[] pParams)
        {
            Logger.Log("[debug] Entering FillDataReader constructor in AccessDatabaseHelper.cs", true, false, false, true); 
            AccessDbFetchResult localResult = new AccessDbFetchResult
            {
                ErrorDetails = "",
                Successful = false,
                SQLQuery = pQuery
            }; 
            pDataReader = null;

            if (_oConnection == null || _oConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) database connection in FillDataReader is not attached to an open database.");
                localResult.ErrorDetails = "Connection to access database not active";
                return localResult;
            }
            if(pQuery.Length == 0)
            {
                Logger.Log("(error) database connection in FillDataReader is not attached to an open database.");
                localResult.ErrorDetails = "Invalid empty query passed";
                return localResult;
            }

            using (OleDbCommand fetchDataCommand = new OleDbCommand())
            {
                fetchDataCommand.Parameters.Clear();

                fetchDataCommand.CommandType = CommandType.Text;
                fetchDataCommand.Connection = _oConnection;
                fetchDataCommand.CommandText = pQuery;

                // Unnamed parameters bind in array order to the "?" markers in pQuery.
                foreach(Object param in pParams)
                {
                    fetchDataCommand.Parameters.AddWithValue("",param);
                }

                try
                {
                    pDataReader = fetchDataCommand.ExecuteReader();
                }
                catch (Exception e)
                {
                    // On failure, SQLQuery is replaced with the query plus its parameter values,
                    // so callers can log exactly what ran.
                    localResult.ErrorDetails = e.Message;
                    localResult.SQLQuery = GetFullSQLQueryWithParams(pQuery, fetchDataCommand);
                    Logger.Log("(error) in FillDataReader on AccessDatabaseHelper.cs:" + e.Message);
                    return localResult;
                }

                if (pDataReader == null)
                {
                    localResult.ErrorDetails = "Query returned NULL result set";
                    localResult.SQLQuery = GetFullSQLQueryWithParams(pQuery, fetchDataCommand);
                    Logger.Log("(warning) empty data reader created in FillDataReader on ConnectionOBECDatabaseFunctions for query=" + pQuery);
                    return localResult;
                }

                if (pFailIfNoData && !pDataReader.HasRows)
                {
                    localResult.ErrorDetails = "No data returned on a query that required results";
                    localResult.SQLQuery = GetFullSQLQueryWithParams(pQuery, fetchDataCommand);
                }

                localResult.Successful = true;
            }
            return localResult;   
        }
        /// <summary>
        /// Runs a scalar query and unboxes its result as int into pCount, which stays 0 on any
        /// failure. A result of another type or a null result throws inside the try and is returned
        /// as an unsuccessful result carrying the exception message. pCountQuery must be non-null;
        /// only its length is checked.
        /// </summary>
        public AccessDbFetchResult GetCount(String pCountQuery, out int pCount)
        {
            Logger.Log("[debug] Entering GetCount constructor in AccessDatabaseHelper.cs", true, false, false, true);

            pCount = 0;
            AccessDbFetchResult localResult = new AccessDbFetchResult
            {
                ErrorDetails = "",
                Successful = false,
                SQLQuery = pCountQuery
            };

            if (_oConnection == null || _oConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) database connection in GetCount is not attached to an open database.");
                localResult.ErrorDetails = "Connection to access database not active";
                return localResult;
            }
            if (pCountQuery.Length == 0)
            {
                Logger.Log("(error) database connection in GetCount is not attached to an open database.");
                localResult.ErrorDetails = "Invalid empty query passed";
                return localResult;
            }

            using (OleDbCommand countCommand = new OleDbCommand())
            {
                countCommand.Parameters.Clear();

                countCommand.CommandType = CommandType.Text;
                countCommand.Connection = _oConnection;
                countCommand.CommandText = pCountQuery;

                try
                {
                    pCount = (int)countCommand.ExecuteScalar();
                }
                catch (Exception e)
                {
                    localResult.ErrorDetails = e.Message;
                    localResult.SQLQuery = GetFullSQLQueryWithParams(pCountQuery, countCommand);
                    Logger.Log("(error) in GetCount on AccessDatabaseHelper.cs:" + e.Message);
                    return localResult;
                }
                localResult.Successful = true;
            }
            return localResult;
        }
        /// <summary>
        /// Builds a readable dump for error reports. "SELECT * FROM T WHERE A=?" with one parameter
        /// of value 7 becomes the query, a newline, "Parameters:", a newline, then four spaces, the
        /// parameter name, " = 7" and a newline. Without parameters the query is returned
        /// unchanged.
        /// </summary>
        private string GetFullSQLQueryWithParams(String pBaseSqlQuery, OleDbCommand pCommand, String pIndentString="    " )
        {
            String fullQuery = pBaseSqlQuery;

            if (pCommand.Parameters.Count > 0)
            {
                fullQuery += Environment.NewLine + "Parameters:" + Environment.NewLine;
                foreach (OleDbParameter parameter in pCommand.Parameters)
                {
                    fullQuery += String.Format("{0}{1} = {2}{3}",
                        pIndentString, parameter.ParameterName, parameter.Value, Environment.NewLine);
                }
            }
            return fullQuery;
        }
        /// <summary>
        /// Finds the single row matching the clause, reads its "streamname" column and adds the
        /// source file to the archive under that name. No database data is changed, and pColumnName
        /// is only checked for being non-empty. Returns false if no row matches, the stream name is
        /// empty, or the query throws.
        /// </summary>
        private  bool AddWavToZipArchive(OleDbConnection pMdbConnection, String pQueryWhereClause,String pTableName, string pColumnName, string pPathToSourceBinaryFile, FileArchiveHelper pFileArchive)
        {
            Logger.Log("[debug] Entering AddWavToZipArchive in AccessDatabaseHelper.cs", true, false, false, true);

            // The single '|' evaluates every test without short-circuiting, which is harmless
            // because each operand is a simple check.
            if (String.IsNullOrEmpty(pQueryWhereClause)  | String.IsNullOrEmpty(pColumnName) | String.IsNullOrEmpty(pPathToSourceBinaryFile) | String.IsNullOrEmpty(pTableName) | pFileArchive == null)
            {
                Logger.Log("(error) empty string parameter passed to AddWavToZipArchive on AccessDatabaseHelper.cs");
                return false;
            }
            if (!File.Exists(pPathToSourceBinaryFile))
            {
                Logger.Log("(error) path to binary file passed to AddWavToZipArchive on AccessDatabaseHelper.cs is not valid:" + pPathToSourceBinaryFile);
                return false;
            }
            String streamName;
            string query = "";
            try
            {
                query = String.Format("SELECT * FROM {0} WHERE {1}", pTableName, pQueryWhereClause);

                using (OleDbCommand queryCommand = new OleDbCommand(query, pMdbConnection))
                using (OleDbDataReader queryDataReader = queryCommand.ExecuteReader())
                {
                    // Read() returning false means no row matched; only the first matching row is
                    // used, even if several match.
                    if (queryDataReader == null || !queryDataReader.Read())
                    {
                        Logger.Log("(error) no record found in AddWavToZipArchive using query where clause=" + pQueryWhereClause);
                        return false;
                    }
                    streamName = queryDataReader["streamname"].ToString();
                    if (String.IsNullOrEmpty(streamName))
                    {
                        Logger.Log("(error) empty stream name encountered in AddWavToZipArchive using query clause=" + pQueryWhereClause);
                        return false;
                    }
                    queryDataReader.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("(error) Failed reading database with provided query:[{0}] in AddWavToZipArchive:{1}", query, e.Message));
                return false;
            }

            return pFileArchive.AddFileToArchive(pPathToSourceBinaryFile, "", true, false ,streamName);
        }
        /// <summary>
        /// Stores a file's bytes into one column of one row. It first insists that the clause
        /// matches exactly one row, then reads the whole file into memory, rejects an empty file,
        /// and runs an UPDATE with the bytes as a binary parameter. Each failure is logged and
        /// returned as false.
        /// </summary>
        private  bool AddBlobToMdb(OleDbConnection pMdbConnection, String pQueryWhereClause,String pTableName, string pColumnName, string pPathToSourceBinaryFile)
        {
            Logger.Log("[debug] Entering AddBlobToMdb in AccessDatabaseHelper.cs", true, false, false, true);

            if (String.IsNullOrEmpty(pQueryWhereClause)  | String.IsNullOrEmpty(pColumnName) | String.IsNullOrEmpty(pPathToSourceBinaryFile) | String.IsNullOrEmpty(pTableName))
            {
                Logger.Log("(error) empty string parameter passed to AddBlobToMdb on AccessDatabaseHelper.cs");
                return false;
            }
            if (!File.Exists(pPathToSourceBinaryFile))
            {
                Logger.Log("(error) path to binary file passed to AddBlobToMdb on AccessDatabaseHelper.cs is not valid:" + pPathToSourceBinaryFile);
                return false;
            }
            String query = "";
            int recCount;

            try
            {
                query = String.Format("SELECT COUNT(*) FROM {0} WHERE {1}", pTableName, pQueryWhereClause);

                using (OleDbCommand queryCountCommand = new OleDbCommand(query, pMdbConnection))
                using (OleDbDataReader queryCountReader = queryCountCommand.ExecuteReader())
                {
                    queryCountReader.Read();
                    recCount = queryCountReader.GetInt32(0);
                    queryCountReader.Close();
                }
            }
            catch(Exception e)
            {
                Logger.Log(string.Format("(error) Failed reading database with provided query:[{0}] in AddBlobToMdb:{1}", query, e.Message));
                return false;
            }

            // Exactly one match is required so the UPDATE below cannot write the same blob into
            // several rows or silently do nothing.
            if (recCount != 1)
            {
                Logger.Log(string.Format("(error) query passed into AddBlobToMdb [{0}] returned {1} rows.",pQueryWhereClause, recCount));
                return false;
            }

            FileStream fs = null;
            BinaryReader br = null;
            byte[] fileData;
            try
            {
                fs = new FileStream(pPathToSourceBinaryFile, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                // Reads the entire file in one call, using its length as the byte count.
                fileData = br.ReadBytes((int)fs.Length);
            }
            catch (Exception e )
            {
                Logger.Log(string.Format("(error) failed to load binary file data from file=[{0}] into byte array in AddBlobToMdb:{1}",
                    pPathToSourceBinaryFile,e.Message));
                return false;
            }
            finally
            {
                if(br!=null)
                    br.Dispose();
                if(fs!=null)
                    fs.Dispose();
            }

            if (fileData.Length == 0)
            {
                Logger.Log("(warning) loading binary file data fetched 0 bytes in AddBlobToMdb:" + pPathToSourceBinaryFile);
                return false;
            }

            try
            {
                // Table name, column name and clause are inserted as text; only the file bytes go
                // through a parameter.
                query = String.Format("UPDATE {0} SET {1}=@file WHERE {2}",
                    pTableName, pColumnName, pQueryWhereClause);

                using (OleDbCommand updateCommand = new OleDbCommand(query, pMdbConnection))
                {
                    updateCommand.Parameters.Add("@file", OleDbType.Binary).Value = fileData;
                    updateCommand.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("(error) updating MDB file in AddBlobToMdb. Query={0}, error={1}",
                    query, e.Message));
                return false;
            }

        }
        /// <summary>
        /// Chooses the storage mode: if an archive is supplied and the process command line
        /// contains "/storegreetingsinzip" in any letter case, the file goes into the zip.
        /// Otherwise it is written as a blob into the table. When the helper's own connection is
        /// not open, a temporary connection is opened from the saved connection string for this one
        /// call and disposed afterwards.
        /// </summary>
        public  bool PackBlobIntoMdb(string pQueryWhereClause, string pTableName, string pColumnName, string pPathToSourceBinaryFile,FileArchiveHelper pFileArchive)
        {
            Logger.Log("[debug] Entering PackBlobIntoMdb constructor in AccessDatabaseHelper.cs", true, false, false, true);
            if(_oConnection==null || _oConnection.State != ConnectionState.Open)
            {
                using (OleDbConnection newConnection = new OleDbConnection(_currentAccessConnectionString))
                {
                    try
                    {
                        newConnection.Open();
                        if (pFileArchive != null && ApplicationCommandLineFunctions.CommandLineArguments.ToLower().Contains("/storegreetingsinzip"))
                            return AddWavToZipArchive(newConnection, pQueryWhereClause, pTableName, pColumnName, pPathToSourceBinaryFile,pFileArchive);
                        return AddBlobToMdb(newConnection, pQueryWhereClause, pTableName, pColumnName, pPathToSourceBinaryFile);
                    }
                    catch (Exception e)
                    {
                        // Any exception from opening the temporary connection or from the chosen
                        // write path ends up here and is reported as false.
                        Logger.Log(string.Format("(error) creating temporary connection to local Access database file in PackBloblintoMdb. Error={0}, Connection string={1}",e.Message,_currentAccessConnectionString));
                        return false;
                    }
                }
            }
            else
            {
                if (pFileArchive != null && ApplicationCommandLineFunctions.CommandLineArguments.ToLower().Contains("/storegreetingsinzip"))
                    return AddWavToZipArchive(_oConnection, pQueryWhereClause, pTableName, pColumnName, pPathToSourceBinaryFile,pFileArchive);
                return AddBlobToMdb(_oConnection, pQueryWhereClause, pTableName, pColumnName, pPathToSourceBinaryFile);
            }
        }
        /// <summary>
        /// Writes one blob column from the reader's current row to a file, replacing any existing
        /// file. The caller must already have called Read so the reader sits on the wanted row;
        /// only HasRows is checked here. The target directory must exist.
        /// </summary>
        public bool UnPackBlobFromMdb(OleDbDataReader pOleDbReader, string pColumnName, string pPathToTargetBinaryFile)
        {
            Logger.Log("[debug] Entering UnPackBlobFromMdb constructor in AccessDatabaseHelper.cs", true, false, false, true);
            if(pOleDbReader==null || !pOleDbReader.HasRows)
            {
                Logger.Log("(error) OleDbDataReader referenced passed to UnPackBLOBFromMDB not open");
                return false;
            }
            if (String.IsNullOrEmpty(pColumnName) | String.IsNullOrEmpty(pPathToTargetBinaryFile))
            {
                Logger.Log("(error) empty string parameter passed to UnPackBLOBFromMDB on AccessDatabaseHelper.cs");
                return false;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pPathToTargetBinaryFile)))
            {
                Logger.Log("(error) Target binary file path passed in references a directory that does not exist in UnPackBLOBFromMDB:" + pPathToTargetBinaryFile);
                return false;
            }

            // The old file is removed first; if it cannot be deleted the method stops before
            // creating anything.
            if (File.Exists(pPathToTargetBinaryFile))
            {
                try
                {
                    File.Delete(pPathToTargetBinaryFile);
                }
                catch (Exception e)
                {
                    Logger.Log(string.Format("(error) unable to delete existing file in the target binary file location in UnpackBLOBFromMDB. File=[{0}], Error={1}",
                        pPathToTargetBinaryFile, e.Message));
                    return false;
                }
            }

            FileStream fs = null;
            BinaryWriter bw = null;

            // Buffer size and the chunk length passed to GetBytes must match, both 1000 here.
            byte[] mediaBytes = new byte[1000];
            long startIndex = 0;

            try
            {
                fs = new FileStream(pPathToTargetBinaryFile, FileMode.Create, FileAccess.Write);
                bw = new BinaryWriter(fs);

                int columnOrdinal = pOleDbReader.GetOrdinal(pColumnName);
                if (columnOrdinal < 0)
                {
                    Logger.Log("(error) column name not found in data reader passed to UnpackBLOBFromMDB:" + pColumnName);
                    return false;
                }
                // Reads the column in chunks from a running offset until GetBytes returns 0. A
                // 2500-byte blob is read as 1000, 1000 and 500 bytes, then a 0-byte read ends the
                // loop. An empty or NULL field ends on the first call or throws into the catch.
                while (true)
                {
                    long bytesRead = pOleDbReader.GetBytes(columnOrdinal, startIndex, mediaBytes, 0, 1000);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    bw.Write(mediaBytes, 0, (int)bytesRead);
                    startIndex += bytesRead;
                }
                bw.Flush();
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("(error) Could not fetch binary data from MDB file in UnPackBLOBFromMDB. Target file={0}, Error={1}",
                    pPathToTargetBinaryFile, e.Message));
                return false;
            }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (fs != null)
                    fs.Close();
            }
        }
        /// <summary>
        /// Disposing the connection also closes it, including a connection passed in from outside,
        /// so the caller must not keep using that connection after disposing the helper.
        /// </summary>
        public void Dispose()
        {
            if (_oConnection != null)
                _oConnection.Dispose();
        }
    }
}
