/*
 * Lets an administrator gather mailbox users into a grid and hands back the checked ones in
 * UserList. Each Add press either runs one SQL query against the server's subscriber views and
 * binds the result to the grid, or parses a CSV file and looks up each line's user by alias or
 * extension, adding the matches. Which of these runs depends on the selection-type combo. Both
 * paths share _dataTableCSV as the grid's data source, and AddUserToGrid uses _objectIdList so
 * that no object id is added twice. On load, users passed into the constructor are looked up again
 * and shown. On OK, rows whose selected cell is true become new ConnectionUser objects.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Modal dialog. When it closes with DialogResult.OK, UserList holds one ConnectionUser for
    /// each checked grid row. When it closes with Cancel, UserList is left as it was.
    /// </summary>
    public class FormSelectUsers : Form
    {
        //UserControl overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            // The controls are released by base.Dispose. components is disposed first, and only
            // when it exists and the call comes from Dispose rather than from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Bound to _dataTableCSV. Its column 0 is the boolean selected column, which the click
        /// handlers toggle and ButtonOk_Click reads.
        /// </summary>
        private DataGridView dataGridViewUsers;
        internal ComboBox comboObjectList;
        internal Label lblUsersInGrid;
        internal Label labelExtRangeTo;
        internal TextBox textExtHigh;
        internal TextBox textExtLow;
        internal CheckBox checkSelectAll;
        /// <summary>
        /// Hidden box that holds the object id of the distribution list picked through
        /// buttonSelect_Click. The distribution list query filters on this value, not on the
        /// display name shown in textGeneric.
        /// </summary>
        internal TextBox textObjectID;
        internal Button buttonSelect;
        /// <summary>
        /// Shared input box. Depending on the selection type, it shows the picked list's display
        /// name, the chosen CSV path, or the text to search for in display names.
        /// UpdateInputOptions makes it editable only for the display-name search.
        /// </summary>
        internal TextBox textGeneric;
        internal Button buttonAddUsersToGrid;
        /// <summary>
        /// The lower-cased text of this combo picks the branch in buttonAddUsersToGrid_Click,
        /// buttonSelect_Click and UpdateInputOptions. Each item's text must therefore match those
        /// case labels apart from letter case.
        /// </summary>
        internal ComboBox comboSubscriberSelectionType;
        private Button ButtonOk;
        private Button ButtonCancel;
        private OpenFileDialog OpenFileDialog1;

        //the list of possible user objects outputted by this form
        public List<ConnectionUser> UserList = new List<ConnectionUser>();

        //table used to store the users that are currently loaded
        //we use a datatable instead of a list because populating 
        //the gridview is a lot simpler
        private readonly List<string> _objectIdList = new List<string>();
        /// <summary>
        /// Rows the grid shows. Each query in buttonAddUsersToGrid_Click replaces this table
        /// through an out parameter. The CSV path and the load path clear it and add rows one at a
        /// time instead. _objectIdList holds the ids added through AddUserToGrid only, so ids from
        /// query results are not tracked.
        /// </summary>
        private DataTable _dataTableCSV = new DataTable();

        /// <summary>
        /// A null or empty list leaves UserList as the fresh empty list. A non-empty list is kept
        /// by reference, so on OK it is the caller's own list object that gets cleared and
        /// refilled.
        /// </summary>
        public FormSelectUsers(string pFormTitle, List<ConnectionUser> pUserList = null)
        {
            InitializeComponent();
            Text = pFormTitle;

            if (pUserList != null)
            {
                if (pUserList.Count > 0)
                {
                    UserList = pUserList;
                }
            }
        }

        /// <summary>
        /// Rebuilds UserList from scratch out of the grid rows that are currently checked. Rows
        /// that are hidden by sorting still count, because every row in the grid is visited.
        /// </summary>
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            //user has selected the final list of users to pass out of this form.
            //copy the list from the grid to the go point

            UserList.Clear();

            foreach (DataGridViewRow row in dataGridViewUsers.Rows)
            {
                // Value.Equals(true) is false both for false and for an unset DBNull cell. Rows
                // that were never clicked and never covered by select-all are therefore left out.
                if (row.Cells["selected"].Value.Equals(true))
                {
                    // Each cell is read by column name, so every table bound to the grid must
                    // carry these columns. DTMFAccessID becomes PrimaryExtension and
                    // CallHandlerObjectId becomes PrimaryCallHandlerObjectId.
                    ConnectionUser newUser = new ConnectionUser
                    {
                        Alias = row.Cells["Alias"].Value.ToString(),
                        FirstName = row.Cells["FirstName"].Value.ToString(),
                        LastName = row.Cells["LastName"].Value.ToString(),
                        DisplayName = row.Cells["DisplayName"].Value.ToString(),
                        PrimaryExtension = row.Cells["DTMFAccessID"].Value.ToString(),
                        ObjectId = row.Cells["ObjectId"].Value.ToString(),
                        PrimaryCallHandlerObjectId = row.Cells["CallHandlerObjectId"].Value.ToString(),
                        LocationObjectId = row.Cells["LocationObjectId"].Value.ToString()
                    };

                    UserList.Add(newUser);
                }
            }
            // Setting DialogResult before Close is what lets the caller see OK rather than the
            // Cancel value.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Builds one query for the chosen selection type, runs it, and replaces the grid contents
        /// with the result. The CSV case instead calls AddUsersFromCSV and returns, so those users
        /// arrive through the per-user lookup path. When validation fails, a message is shown and
        /// the method returns before the grid is touched.
        /// </summary>
        private void buttonAddUsersToGrid_Click(object sender, EventArgs e)
        {
            var sqlCommand = "";

            //build the query based on the users selected options
            sqlCommand = "";
            // The match ignores case, so "Users in this CSV file" reaches the "users in this csv
            // file" label.
            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "all local users":
                // Limited to the connected server's primary location, so users homed on other
                // locations are not returned.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID, DisplayName," +
                                "ObjectID, CallHandlerObjectId, LocationObjectID FROM vw_subscriber WHERE " +
                            "LocationObjectID='" + GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId + "'";
                break;
                case "all global users":
                // The global view supplies no call handler id. An empty column named
                // CallHandlerObjectId is selected so that UpdateGridDisplay and ButtonOk_Click
                // find the same column names as with the other queries.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID, DisplayName,ObjectID, " +
                             "LocationObjectID, '' as CallHandlerObjectId FROM vw_globaluser " +
                             "WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0";
                break;
                case "users in this class of service":
                // Filters on the id of the item chosen in comboObjectList, which
                // UpdateInputOptions filled from vw_COS for this selection type.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, " +
                             "CallHandlerObjectId, LocationObjectID from vw_Subscriber WHERE CosObjectId='" +
                             ConnectionOdbcDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList) + "'";
                break;
                case "users in this public distribution list":
                // textObjectID is filled only by buttonSelect_Click after a list is picked. It is
                // emptied whenever the selection type changes, so a list must be picked again
                // after switching away.
                if (textObjectID.Text.Length == 0)
                {
                    MessageBox.Show("You must first select a public distribution list");
                    return;
                }
                else
                {
                    // Users are found through the list's member rows. Single quotes in the id are
                    // doubled so the SQL string literal stays intact.
                    sqlCommand = "SELECT vw_subscriber.Alias, vw_subscriber.FirstName, vw_subscriber.LastName, " +
                                 "vw_subscriber.DTMFAccessID, vw_subscriber.DisplayName, vw_subscriber.ObjectID, " +
                                 "vw_subscriber.LocationObjectID, vw_subscriber.CallHandlerObjectId " +
                                 "FROM vw_subscriber INNER JOIN vw_distributionlistmember ON " +
                                 "vw_distributionlistmember.memberuserobjectid=vw_subscriber.objectid " +
                                 "WHERE DistributionListobjectId='" + textObjectID.Text.Replace("'", "''") + "'";
                }
                break;
                case "users in this extension range":
                // Both bounds are required. Each empty box gets its own message and the method
                // returns.
                if (textExtLow.Text.Length == 0)
                {
                    MessageBox.Show("You must enter a number for the low extension value");
                    return;
                }
                else if (textExtHigh.Text.Length == 0)
                {
                    MessageBox.Show("You must enter a number for the high extension value");
                    return;
                }
                else
                {
                    // Parsing as ulong rejects negatives, decimals, letters and values past the
                    // ulong range. For example, low 1000 and high 1999 pass and are placed into
                    // the query unquoted.
                    ulong lowExtValue, highExtValue;
                    if (!ulong.TryParse(textExtLow.Text, out lowExtValue))
                    {
                        MessageBox.Show("Only numbers are allowed for the low extension range value");
                        return;
                    }
                    else if (!ulong.TryParse(textExtHigh.Text, out highExtValue))
                    {
                        MessageBox.Show("Only numbers are allowed for the high extension range value");
                        return;
                    }
                    else if (lowExtValue > highExtValue || lowExtValue < 0 || highExtValue < 0)
                    {
                        MessageBox.Show("The low extension value must be lower than the high extension value");
                        return;
                    }
                    else
                    {
                        // The extension text is cast to decimal on the server, so the comparison
                        // is numeric. "0150" compares as 150, and "999" falls below 1000 instead
                        // of sorting above it as text would. Only non-template users with a
                        // partition, at the primary location, are included.
                        sqlCommand = "SELECT Alias, FirstName, LastName, DisplayName, ObjectID, " +
                                     "DTMFAccessID, CallHandlerObjectId, LocationObjectID FROM vw_subscriber " +
                                     "WHERE PartitionObjectID IS NOT NULL AND IsTemplate = 0 AND DTMFAccessID::decimal" +
                                     " BETWEEN " + lowExtValue + " AND " + highExtValue +
                                     " AND LocationObjectID='" + GlobalItems.CurrentConnectionServer.PrimaryLocationObjectId + "'";
                    }
                }
                break;
                case "users in this csv file":
                // The path must be non-empty and must name an existing file before parsing starts.
                if (textGeneric.Text.Length == 0)
                {
                    MessageBox.Show("You must first select a CSV file to import from");
                    return;
                }
                else if (!System.IO.File.Exists(textGeneric.Text))
                {
                    MessageBox.Show("You must first select a valid CSV file to import from");
                    return;
                }
                else
                {
                    // AddUsersFromCSV fills and binds the grid itself, so this branch returns
                    // without reaching the query code below.
                    AddUsersFromCSV(textGeneric.Text);
                    return;
                }
                case "users associated with this phone system":
                // Filters on the phone system chosen in comboObjectList, which UpdateInputOptions
                // filled from vw_MediaSwitch.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, " +
                             "CallHandlerObjectId, LocationObjectID from vw_Subscriber WHERE MediaSwitchObjectId='" +
                             ConnectionOdbcDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList) + "'";
                break;
                case "users with this string in their display name":
                // The search text is trimmed, lower-cased, quote-doubled and wrapped in % signs,
                // so it matches anywhere in the lower-cased display name. For example, "smi"
                // matches "John Smith". An empty box gives LIKE '%%', which matches every
                // non-template user with a partition.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName,  ObjectID, " +
                             "CallHandlerObjectId, LocationObjectID from vw_subscriber WHERE PartitionObjectID IS NOT NULL " +
                             "AND IsTemplate= 0 AND fn_tolower(DisplayName) LIKE '%" + textGeneric.Text.Trim().ToLower().Replace("'", "''") + "%'";
                break;
                case "users associated with this search partition":
                // Filters on the partition chosen in comboObjectList, which UpdateInputOptions
                // filled from vw_Partition.
                sqlCommand = "SELECT Alias, FirstName, LastName, DTMFAccessID,DisplayName, ObjectID, CallHandlerObjectId, " +
                             "LocationObjectID from vw_subscriber WHERE PartitionObjectId='" +
                             ConnectionOdbcDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboObjectList) + "'";
                break;
                default:
                // Any text not matched above leaves sqlCommand empty. The check that follows then
                // stops the method.
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("(error) invalid selection passed to buttonAddUsersToGrid:" +
                                        comboSubscriberSelectionType.Text, true, true, false, false, true, false, false);
                break;
            }

            // Only the default branch arrives here with an empty command, because every other
            // branch either set one or returned.
            if (sqlCommand.Length == 0)
            {
                //we must have hit the default case above, don't do anything because we dont know what to do
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return;
            }

            // The Add button stays disabled while the blocking fetch runs. Every exit below
            // re-enables it and restores the cursor.
            Cursor = Cursors.WaitCursor;
            buttonAddUsersToGrid.Enabled = false;

            // The grid is unbound before the fetch replaces _dataTableCSV. Unchecking select-all
            // raises CheckedChanged only if it was checked. Either way, the new rows start
            // unselected.
            dataGridViewUsers.DataSource = null;
            checkSelectAll.Checked = false;

            //clear the dataset used to load the CSV data
            DbFetchResult result =
                GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(sqlCommand,
                    out _dataTableCSV, false);

            // On failure the old table may already be gone. The grid stays unbound and empty, and
            // the error goes to the log.
            if (!result.Successful)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("(error) fetching users in ButtonAddUsersToGrid_Click:" + sqlCommand + "\nError=" + result.ErrorDetails, true, true, false, false, false, false, false);
                Cursor = Cursors.Default;
                buttonAddUsersToGrid.Enabled = true;
                return;
            }
            //add the selected button to the dataset
            var selectedColumn = new DataColumn {DataType = typeof (bool), ColumnName = "selected"};
            // Query results have no selection column, so a bool column is added and moved to
            // ordinal 0. dataGridViewUsers_CellClick toggles only column index 0, so this position
            // matters. The new cells start as DBNull, which ButtonOk_Click treats as not selected.
            _dataTableCSV.Columns.Add(selectedColumn);
            selectedColumn.SetOrdinal(0);

            try
            {
                // A binding failure is logged and not rethrown. The row count and column setup
                // below still run against whatever the grid then holds.
                dataGridViewUsers.DataSource = _dataTableCSV;
            }
            catch (Exception ex)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("(error) binding dataset to gridSubscribers in buttonAddUsersToGrid on Page2_SelectUsers:" + ex.Message, true, true, false, false, true, false, false);
            }
            // Shows the number of rows now bound. For example, a query returning 42 users gives
            // "Users in grid: 42".
            lblUsersInGrid.Text = "Users in grid: " + dataGridViewUsers.Rows.Count;

            // Must follow binding, because binding regenerates the grid columns and their
            // headings.
            UpdateGridDisplay();
            Cursor = Cursors.Default;
            buttonAddUsersToGrid.Enabled = true;
        }



        /// <summary>
        /// Relabels the columns and hides the three id columns by name after each rebind. It
        /// assumes the bound table contains all of these names.
        /// </summary>
        private void UpdateGridDisplay()
        {
            // Mono finds grid columns by name with case, and the server returns column names in lower case, so the
            // columns take the spelling used below.
            foreach (DataGridViewColumn column in dataGridViewUsers.Columns)
            {
                column.Name = new[] { "FirstName", "LastName", "DisplayName", "DTMFAccessID", "objectid", "CallHandlerObjectid", "locationobjectid", "Alias" }
                    .FirstOrDefault(name => name.Equals(column.Name, StringComparison.OrdinalIgnoreCase)) ?? column.Name;
            }
            dataGridViewUsers.Columns["selected"].HeaderText = " ";
            dataGridViewUsers.Columns["FirstName"].HeaderText = "First Name";
            dataGridViewUsers.Columns["LastName"].HeaderText = "Last Name";
            dataGridViewUsers.Columns["DisplayName"].HeaderText = "Display Name";
            dataGridViewUsers.Columns["DTMFAccessID"].HeaderText = "Extension";
            dataGridViewUsers.Columns["objectid"].Visible = false;
            dataGridViewUsers.Columns["CallHandlerObjectid"].Visible = false;
            dataGridViewUsers.Columns["locationobjectid"].Visible = false;

            // The layout work below runs only when more than one row is loaded. With one row or
            // none, the select-all box is hidden.
            if (dataGridViewUsers.Rows.Count > 1)
            {
                dataGridViewUsers.Columns["selected"].Frozen = true;

                //lock the size of the column headers
                dataGridViewUsers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dataGridViewUsers.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridViewUsers.Font,
                    FontStyle.Bold);
                // Rows are shown in alias order, whatever order the query or the CSV produced.
                dataGridViewUsers.Sort(dataGridViewUsers.Columns["Alias"], ListSortDirection.Ascending);

                //move the checkbox to the column labeled alias
                checkSelectAll.Top = dataGridViewUsers.Top + 5;
                checkSelectAll.Left = dataGridViewUsers.Left + 5;
                checkSelectAll.Visible = true;
                checkSelectAll.BringToFront();

                // Adds up the widths of the visible columns to find leftover space. For example, a
                // grid 779 wide whose visible columns sum to 600 leaves 179, so the last visible
                // column grows by 179 and fills the grid. When the columns are already wider than
                // the grid, nothing changes.
                var totalGridWidth = 0;
                DataGridViewColumn lastVisibleColumn = null;

                foreach (DataGridViewColumn col in dataGridViewUsers.Columns)
                {
                    if (col.Visible)
                    {
                        totalGridWidth = totalGridWidth + col.Width;
                        lastVisibleColumn = col;
                    }
                }
                var spareWidth = dataGridViewUsers.Width - totalGridWidth;
                if (spareWidth > 0)
                {
                    var newWidth = lastVisibleColumn.Width + spareWidth;
                    // Auto-sizing is turned off for that column first. Under the grid's AllCells
                    // mode, its width would otherwise be recalculated from its contents.
                    lastVisibleColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    lastVisibleColumn.Width = newWidth;
                }
            }
            else
            {
                checkSelectAll.Visible = false; // don't show the select all button when no users exist
            }
        }

        /// <summary>
        /// Reads a comma-delimited file whose first line names an ALIAS and/or EXTENSION column. It
        /// looks up the user for each later line and adds the matches to a freshly cleared grid
        /// table. Lines that fail are written to a PARSING_FAILURES CSV log in the input file's
        /// folder, together with a reason.
        /// </summary>
        private void AddUsersFromCSV(string pCsvPath)
        {
            //each row in the csv file gets parsed here.  
            //each row must have atleast an alias or an extension in the proper column index
            //identified by the header row
            //any other columns are ignored

            if (!System.IO.File.Exists(pCsvPath))
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("(error) CSV File not found in AddUSersFromCSV on Page2_SelectUsers:" + pCsvPath, true, true, false, false, true, false, false);
                return;
            }
            TextFieldParser fileReader;

            try
            {
                // Only ArgumentNullException is caught here. Other errors from opening the file
                // are left to the caller.
                fileReader = new TextFieldParser(pCsvPath);
            }
            catch (ArgumentNullException ex)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("(error) reading CSV file in AddUsersFromCSV on Page2_SelectUsers:" + ex.Message, true, true, false, false, true, false, false);
                return;
            }
            try
            {
                fileReader.TextFieldType = FieldType.Delimited;
                fileReader.SetDelimiters(",");
                // Quoted fields may contain commas; for example "Smith, John" stays one field.
                fileReader.HasFieldsEnclosedInQuotes = true;

                // A file with no lines at all is rejected before the grid is touched.
                if (fileReader.EndOfData)
                {
                    Logger.Log("Invalid CSV file format - check the help file for CSV file format details", true, true, false, false, true, false, false);
                    return;
                }
                // The table is cleared and _objectIdList is reset, so the users from this file
                // replace the results of any earlier Add instead of being merged with them.
                dataGridViewUsers.DataSource = null;
                checkSelectAll.Visible = false;
                

                InitalizeCSVDataTable();
                _objectIdList.Clear();
                int maxColIndex;
                long aliasIndex = -1;
                long extensionIndex = -1;

                // The first line is always taken as the header row and never looked up as a user.
                var currentRow = fileReader.ReadFields();
                if (currentRow == null)
                {
                    Logger.Log("Invalid CSV format.  Empty row returned fetching first line.  Check the help file for details", true, true, false, false, true, false, false);
                    return;
                }

                //find the alias and extension index by reading the header row
                for (var i = 0; i <= currentRow.Length - 1; i++)
                {
                    // Header names are matched without regard to case, and the later column wins
                    // when a name repeats. For example, the header "Name,Alias,Extension" gives
                    // aliasIndex 1 and extensionIndex 2.
                    if (currentRow[i].Equals("ALIAS", StringComparison.OrdinalIgnoreCase))
                    {
                        aliasIndex = i;
                    }
                    else if (currentRow[i].Equals("EXTENSION", StringComparison.OrdinalIgnoreCase))
                    {
                        extensionIndex = i;
                    }
                }
                // At least one of the two columns must be present. Otherwise the method returns
                // and nothing is added.
                if (aliasIndex < 0 && extensionIndex < 0)
                {
                    Logger.Log("Invalid CSV format.  No ALIAS or EXTENSION column found in the first row of the selected CSV file.  Check the help file for details", true, true, false, false, true, false, false);
                    return;
                }

                // Every data line must have at least as many fields as the header. With a 3-field
                // header maxColIndex is 2, so a 2-field line (last index 1) is logged as "Invalid
                // column count".
                maxColIndex = currentRow.Length - 1;
                //fetch the column from each line in the file.
                var failureLog = new LoggingEx(System.IO.Directory.GetParent(pCsvPath).ToString());
                try
                {
                    // The failure log's header row is written before any line is read, so the log
                    // file always exists during parsing.
                    failureLog.StartLogging("PARSING_FAILURES", GlobalItems.CurrentConnectionServer.DatabaseServerName, "CSV", true, null);
                    failureLog.LogAsCsv(new[] { "ALIAS, EXTENSION, ERROR_REASON" });

                    int badRowCount = 0;
                    int goodRowCount = 0;
                    while (!fileReader.EndOfData)
                    {
                        try
                        {
                            // ReadFields throws MalformedLineException for a line it cannot split.
                            // The catch below handles it, and the loop continues.
                            currentRow = fileReader.ReadFields();

                            if (currentRow == null)
                            {
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                                Logger.Log("(error) null row returned from file reader in AddUsersFromCSV on Pag2_SelectUsers", true, true, false, false, false, false, false);
                                continue;
                            }
                            if (currentRow.Length - 1 < maxColIndex)
                            {
                                //not enough columns found
                                badRowCount = badRowCount + 1;
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                                failureLog.LogAsCsv(currentRow, "Invalid column count");
                                continue;
                            }

                            string alias = "";
                            string extension = "";
                            // A missing column leaves its value empty, and the lookup then works
                            // from the other value alone.
                            if (aliasIndex > -1) alias = currentRow[(int)aliasIndex];

                            if (extensionIndex > -1) extension = currentRow[(int)extensionIndex];

                            int matchCount;
                            // The match count separates the two failure reasons: 0 is logged as
                            // "no match", and any other count as "more than one match". A user who
                            // is already in the grid still counts as a good row, because
                            // AddUserToGrid skips duplicates silently.
                            if (AddSubscriberByAliasOrExtension(alias, extension, out matchCount))
                            {
                                goodRowCount = goodRowCount + 1;
                            }
                            else
                            {
                                badRowCount = badRowCount + 1;

                                if (matchCount == 0)
                                {
                                    failureLog.LogAsCsv(currentRow, "No match found for user by alias or extension");
                                }
                                else
                                {
                                    failureLog.LogAsCsv(currentRow, "More than one match found for user by alias or extension");
                                }
                                continue;
                            }
                        }
                        catch (MalformedLineException)
                        {
                            badRowCount = badRowCount + 1;
                            failureLog.LogAsCsv(new[] { fileReader.ErrorLine }, "Invalid line format");
                            continue;
                        }
                    }
                    // Logging is stopped before the file is deleted, so that the delete below does
                    // not find the file still open.
                    failureLog.StopLogging();

                    // When no line failed, the log holds only its header row and is removed. A
                    // failed delete is logged as a warning, not thrown.
                    if (badRowCount == 0)
                    {
                        //we don't want to create a file with nothing in it, delete it if we dont need it
                        try
                        {
                            System.IO.File.Delete(failureLog.CurrentLogFileName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("(warning) failed to delete CSVParsing error log file:" + failureLog.CurrentLogFileName + ", " + ex.Message, true, true, false, false, false, false, false);
                        }
                    }
                    // The grid is bound only after every line is processed. Checking select-all
                    // here marks all the loaded rows as selected.
                    RefreshSubscriberGridData();
                    // The summary reports the good count. When any line failed, it also reports
                    // the bad count and the path of the failure log.
                    if (badRowCount == 0)
                    {
                        try
                        {
                            System.IO.File.Delete(failureLog.CurrentLogFileName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("(warning) error deleting current log file name in AddUsersFromCSV:" + ex.Message, true, true, false, false, false, false, false);
                        }

                        Logger.Log("CSV parse complete. " + goodRowCount + " good rows found with matching subscribers.", true, true, false, false, true, false, false);
                    }
                    else
                    {
                        Logger.Log("CSV parse complete. " + goodRowCount + " good rows found with matching" +
                                                " subscribers and " + badRowCount + " rows that were malformed or did not correspond to any subscribers in the" +
                                                " database.  You can review the failure output log file here:" + failureLog.CurrentLogFileName, true, true, false, false, true, false, false);
                    }
                    return;
                }
                finally
                {
                    // Runs on every exit from the inner block, including the early return after
                    // the summary.
                    if (failureLog != null) failureLog.Dispose();
                }
            }
            finally
            {
                // Runs on every return from the outer block, including the early ones for an empty
                // file or a header without the needed columns.
                if (fileReader != null) fileReader.Dispose();
            }
        }

        /// <summary>
        /// Rebinds _dataTableCSV and updates the count label, and marks every row as selected: through
        /// SetCheckBoxForAllUsers directly when select-all is already checked, else through the
        /// CheckedChanged that checking it raises.
        /// </summary>
        public void RefreshSubscriberGridData()
        {
            dataGridViewUsers.DataSource = _dataTableCSV;
            UpdateGridDisplay();
            if (dataGridViewUsers.Rows.Count > 0)
            {
                //show the number loaded or show '0'
                lblUsersInGrid.Text = "Users in grid: " + dataGridViewUsers.Rows.Count.ToString().Trim();
                if (checkSelectAll.Checked)
                {
                    SetCheckBoxForAllUsers(true);
                }
                checkSelectAll.Checked = true;
            }
            else
            {
                lblUsersInGrid.Text = "Users in grid: 0";
            }
        }

        /// <summary>
        /// Clear removes the rows but keeps the columns, and the schema is added only once. After a
        /// query has replaced the table, the table already has a selected column, so the query's
        /// columns stay. Later CSV or load rows are then written into those columns by name.
        /// </summary>
        private void InitalizeCSVDataTable()
        {
            _dataTableCSV.Clear();
            //only need to setup the schema once
            if (_dataTableCSV.Columns.Contains("selected"))
            {
                return;
            }
            // Makes string comparisons inside the table, such as sorting and filtering, ignore
            // case.
            _dataTableCSV.CaseSensitive = false;
            // Added first so that selected is column 0, which dataGridViewUsers_CellClick depends
            // on.
            _dataTableCSV.Columns.Add("selected", typeof(bool), " ");
            _dataTableCSV.Columns.Add("alias", typeof(string));
            _dataTableCSV.Columns.Add("dtmfaccessid", typeof(string));
            _dataTableCSV.Columns.Add("firstname", typeof(string));
            _dataTableCSV.Columns.Add("lastname", typeof(string));
            _dataTableCSV.Columns.Add("displayname", typeof(string));
            _dataTableCSV.Columns.Add("objectid", typeof(string));
            _dataTableCSV.Columns.Add("CallHandlerobjectid", typeof(string));
            _dataTableCSV.Columns.Add("locationobjectid", typeof(string));
        }

        /// <summary>
        /// Finds the user in two steps. FindUserByAliasOrExtension turns the alias or extension
        /// into a single object id, and a second query by that id reads the fields for the grid
        /// row. Returns true when the row was added or an identical id was already present. Returns
        /// false, with the match count filled in, when no single user is found.
        /// </summary>
        private bool AddSubscriberByAliasOrExtension(string pAlias, string pExtension, out int pMatchCount)
        {
            pMatchCount = 0;
            // Both values empty: nothing is searched and the match count stays 0, so the CSV
            // caller logs "no match".
            if (String.IsNullOrEmpty(pAlias) && String.IsNullOrEmpty(pExtension))
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                Logger.Log("Empty alias and extension passed into AddSubscriberbyAliasOrExtension on Page2_SelectUsers", true, true, false, false, false, false, false);
                return false;
            }

            Logger.Log("[debug] Searching for user by alias=" + pAlias + ", or extension=" + pExtension, true, true, false, true, false, false, false);

            // An extension that fails IsValidExtension is blanked before the search, so the lookup
            // goes on by alias alone.
            if (!ConnectionOdbcDatabaseFunctions.IsValidExtension(pExtension, 3, true, false))
            {
                pExtension = "";
                Logger.Log("    Invalid extension format", true, true, false, false, false, false, false);
            }

            string tGlobalObjectId = null;
            string tSearchFailureReason = null;

            // On failure, pMatchCount tells the caller whether there was no match or more than
            // one, and the reason is logged.
            if (!GlobalItems.CurrentConnectionServer.DatabaseFunctions.FindUserByAliasOrExtension(pAlias, pExtension, true, ref pMatchCount, ref tGlobalObjectId, ref tSearchFailureReason))
            {
                Logger.Log("    " + tSearchFailureReason, true, true, false, false, false, false, false);
                return false;
            }

            // Fetches the full row for the single object id found, with the same columns used by
            // the grid and by ButtonOk_Click.
            string query = "SELECT Alias, FirstName, LastName, DisplayName, DTMFAccessID, ObjectID, CallHandlerObjectId,"
                           + " LocationObjectId FROM vw_Subscriber WHERE Objectid='" + tGlobalObjectId + "'";

            System.Data.Odbc.OdbcDataReader tOdbcDataReader;

            DbFetchResult result = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataReader(query, out tOdbcDataReader, false);

            if (!result.Successful)
            {
                Logger.Log("(error) Error querying database for user based on ObjectID returned from search in AddSubscriberByAliasOrExtension on FormSelectUsers.cs:"
                                        + tGlobalObjectId + "\nError=" + result.ErrorDetails, true, true, false, false, true, false, false);
                // The reader is closed on every exit path from here down.
                if (tOdbcDataReader != null) tOdbcDataReader.Close();
                return false;
            }


            // Only the first row is used. An object id names one user, so one row is expected.
            if (tOdbcDataReader.HasRows)
            {
                tOdbcDataReader.Read();
                AddUserToGrid(tOdbcDataReader["Alias"].ToString(), tOdbcDataReader["DTMFAccessID"].ToString(), tOdbcDataReader["FirstName"].ToString(),
                              tOdbcDataReader["LastName"].ToString(), tOdbcDataReader["DisplayName"].ToString(), tOdbcDataReader["ObjectID"].ToString(),
                              tOdbcDataReader["LocationObjectID"].ToString(), tOdbcDataReader["CallHandlerObjectId"].ToString());
            }
            else
            {
                Logger.Log("(error) Unable to find user based on ObjectID returned from search in AddSubscriberByAliasOrExtension on FormSelectUsers.cs:"
                                        + tGlobalObjectId, true, true, false, false, true, false, false);
                tOdbcDataReader.Close();
                return false;
            }
            // Success is reported even when AddUserToGrid skipped the user as a duplicate.
            tOdbcDataReader.Close();
            return true;
        }

        /// <summary>
        /// _objectIdList keeps a user from appearing twice, for example when one line's alias and
        /// another line's extension resolve to the same id. The id is recorded before the row is
        /// created, so an id whose row failed to add still blocks later attempts.
        /// </summary>
        private void AddUserToGrid(string pAlias, string pExtension, string pFirstName, string pLastName, string pDisplayName, string pObjectId, string pLocationObjectId, string pCallHandlerObjectId)
        {
            if (_objectIdList.Contains(pObjectId))
            {
                //dont add it again
                return;
            }

            _objectIdList.Add(pObjectId);
            try
            {
                // Rows.Add() appends an empty row, and its fields are set after it is already in
                // the table. The selected cell is left unset, so the row stays unselected until
                // select-all or a click changes it.
                DataRow drow = _dataTableCSV.Rows.Add();
                drow["alias"] = pAlias;
                drow["dtmfaccessid"] = pExtension;
                drow["firstname"] = pFirstName;
                drow["lastname"] = pLastName;
                drow["displayname"] = pDisplayName;
                drow["objectid"] = pObjectId;
                drow["locationobjectid"] = pLocationObjectId;
                drow["callhandlerobjectid"] = pCallHandlerObjectId;
            }
            catch (Exception ex)
            {
                Logger.Log("(error) adding user to grid, Alias=" + pAlias + ", Display Name=" + pDisplayName + ", OBjectID=" + pObjectId + "\r\nerror=" + ex.Message, true, true, false, false, true, false, false);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// ReloadData resets the table and the combo before any preloaded users are rebuilt.
        /// </summary>
        private void FormSelectUsers_Load(object sender, EventArgs e)
        {
            ReloadData();

            // Each user passed in is looked up again by alias or extension. The grid therefore
            // shows the server's current data, and users who no longer resolve are left out, with
            // only a log entry. RefreshSubscriberGridData then selects all rows that were found.
            if (UserList.Count > 0)
            {
                dataGridViewUsers.DataSource = null;
                checkSelectAll.Visible = false;

                InitalizeCSVDataTable();
                _objectIdList.Clear();

                foreach (var user in UserList)
                {
                    int tMatchCount;
                    AddSubscriberByAliasOrExtension(user.Alias, user.PrimaryExtension, out tMatchCount);
                }
                RefreshSubscriberGridData();
            }
        }

        /// <summary>
        /// Empties the table, resets the count and unchecks select-all. It then replaces the
        /// combo's items, so these eight options are the ones offered.
        /// </summary>
        private void ReloadData()
        {
            InitalizeCSVDataTable();
            lblUsersInGrid.Text = "Users in grid: 0";

            checkSelectAll.Checked = false;
            comboSubscriberSelectionType.Items.Clear();
            comboSubscriberSelectionType.Items.Add("All local users");
            comboSubscriberSelectionType.Items.Add("Users in this class of service");
            comboSubscriberSelectionType.Items.Add("Users in this extension range");
            comboSubscriberSelectionType.Items.Add("Users in this CSV file");
            comboSubscriberSelectionType.Items.Add("Users associated with this phone system");
            comboSubscriberSelectionType.Items.Add("Users with this string in their display name");
            comboSubscriberSelectionType.Items.Add("Users in this public distribution list");
            comboSubscriberSelectionType.Items.Add("Users associated with this search partition");
            // Selecting index 0 raises SelectedIndexChanged. UpdateInputOptions then runs for "All
            // local users" and hides every extra input.
            comboSubscriberSelectionType.SelectedIndex = 0;
            buttonAddUsersToGrid.Visible = true;
            comboSubscriberSelectionType.Visible = true;
        }

        /// <summary>
        /// Only the distribution list and CSV selection types show this button (see
        /// UpdateInputOptions), so other types fall to the default branch.
        /// </summary>
        private void buttonSelect_Click(object sender, EventArgs e)
        {

            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "users in this public distribution list":
                {
                    // FormSearchForDL.Default is a single shared instance. Its CancelHit flag and
                    // selected list fields are read after ShowDialog returns, and they are copied
                    // only when the search was not cancelled.
                    FormSearchForDL.Default.ShowDialog();
                    if (!FormSearchForDL.Default.CancelHit)
                    {
                        textObjectID.Text = FormSearchForDL.Default.DistributionListObjectId;
                        textGeneric.Text = FormSearchForDL.Default.DistributionListDisplayName;
                    }
                    break;
                }
                case "users in this csv file":
                {
                    // The chosen path goes into textGeneric. buttonAddUsersToGrid_Click checks
                    // that the file exists before parsing it.
                    OpenFileDialog1.ShowDialog();
                    if (OpenFileDialog1.FileName.Length > 0)
                    {
                        textGeneric.Text = OpenFileDialog1.FileName;
                    }
                    break;
                }
                default:
                {
                    //throw an error, should never be here, if no button opion is avaliable for this index
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    break;
                }
            }
        }

        private void comboSubscriberSelectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateInputOptions();
        }

        /// <summary>
        /// Clears both text boxes and hides every input, then shows only the inputs the current
        /// type needs. A picked list id or file path is therefore lost whenever the type changes.
        /// </summary>
        private void UpdateInputOptions()
        {
            textObjectID.Text = "";
            textGeneric.Text = "";

            comboObjectList.Visible = false;

            textGeneric.ReadOnly = true;
            textExtHigh.Visible = false;
            textExtLow.Visible = false;
            labelExtRangeTo.Visible = false;
            textGeneric.Visible = false;
            buttonSelect.Visible = false;

            switch (comboSubscriberSelectionType.Text.ToLower())
            {
                case "users in this class of service":
                    comboObjectList.Visible = true;
                    // comboObjectList is refilled from the matching view on each change, showing
                    // DisplayName or Name and keeping ObjectID, which the queries read back
                    // through GetIdFromCurrentComboBoxItem.
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_COS", "DisplayName", "ObjectID", true, "", "");
                    break;
                case "users in this public distribution list":
                    textGeneric.Visible = true;
                    buttonSelect.Visible = true;
                    break;
                case "users in this extension range":
                    textExtHigh.Visible = true;
                    textExtLow.Visible = true;
                    labelExtRangeTo.Visible = true;
                    break;
                case "users in this csv file":
                    textGeneric.Visible = true;
                    buttonSelect.Visible = true;
                    break;
                case "users associated with this phone system":
                    comboObjectList.Visible = true;
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_MediaSwitch", "DisplayName", "ObjectID", false, "", "");
                    break;
                case "users with this string in their display name":
                    textGeneric.Visible = true;
                    // Only the display-name search lets the user type into textGeneric. For lists
                    // and CSV files, it is filled by buttonSelect_Click.
                    textGeneric.ReadOnly = false;
                    textGeneric.Enabled = true;
                    break;
                case "users associated with this search partition":
                    comboObjectList.Visible = true;
                    GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillComboBoxWithObjects(comboObjectList, "vw_Partition", "Name", "ObjectID", true, "", "");
                    break;
                // These types need no input, so every control stays hidden.
                case "all local users":
                    break;
                case "all global users":
                    break;
                default:
                    //this is a big problem - we should never hit this
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    break;
            }
        }

        /// <summary>
        /// A single click on a cell in column 0 toggles that row. An unset DBNull cell counts as
        /// not selected and becomes true. Header clicks (row -1) are ignored. The grid is
        /// read-only, so the value changes only through code.
        /// </summary>
        private void dataGridViewUsers_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                if (dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value.Equals(true))
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = false;
                }
                else
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = true;
                }
            }
        }

        /// <summary>
        /// A double click anywhere in a data row toggles the row's selected value, using the same
        /// DBNull-as-false rule as dataGridViewUsers_CellClick.
        /// </summary>
        private void dataGridViewUsers_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e != null && e.RowIndex >= 0)
            {
                if (dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value.Equals(true))
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = false;
                }
                else
                {
                    dataGridViewUsers.Rows[e.RowIndex].Cells["selected"].Value = true;
                }
            }
        }

        private void checkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            SetCheckBoxForAllUsers(checkSelectAll.Checked);
        }

        /// <summary>
        /// Writes the value to every table row while the grid is unbound, then rebinds.
        /// UpdateGridDisplay runs again because rebinding regenerates the columns and their
        /// headings.
        /// </summary>
        public void SetCheckBoxForAllUsers(bool pCheck)
        {
            Cursor = Cursors.WaitCursor;
            dataGridViewUsers.DataSource = null;
            foreach (DataRow row in _dataTableCSV.Rows)
            {
                row["selected"] = pCheck;
            }
            dataGridViewUsers.DataSource = _dataTableCSV;
            UpdateGridDisplay();
            Cursor = Cursors.Default;
        }


        /// <summary>
        /// Builds the controls and wires their events. The grid is read-only with programmatic edit
        /// mode, so row selection changes only through the click handlers and
        /// SetCheckBoxForAllUsers. ReloadData replaces the item list set here for
        /// comboSubscriberSelectionType when the form loads.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelectUsers));
            this.dataGridViewUsers = new System.Windows.Forms.DataGridView();
            this.comboObjectList = new System.Windows.Forms.ComboBox();
            this.lblUsersInGrid = new System.Windows.Forms.Label();
            this.labelExtRangeTo = new System.Windows.Forms.Label();
            this.textExtHigh = new System.Windows.Forms.TextBox();
            this.textExtLow = new System.Windows.Forms.TextBox();
            this.checkSelectAll = new System.Windows.Forms.CheckBox();
            this.textObjectID = new System.Windows.Forms.TextBox();
            this.buttonSelect = new System.Windows.Forms.Button();
            this.textGeneric = new System.Windows.Forms.TextBox();
            this.buttonAddUsersToGrid = new System.Windows.Forms.Button();
            this.comboSubscriberSelectionType = new System.Windows.Forms.ComboBox();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUsers)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewUsers
            // 
            this.dataGridViewUsers.AllowUserToAddRows = false;
            this.dataGridViewUsers.AllowUserToDeleteRows = false;
            this.dataGridViewUsers.AllowUserToResizeColumns = false;
            this.dataGridViewUsers.AllowUserToResizeRows = false;
            this.dataGridViewUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewUsers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridViewUsers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewUsers.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridViewUsers.Location = new System.Drawing.Point(12, 52);
            this.dataGridViewUsers.MultiSelect = false;
            this.dataGridViewUsers.Name = "dataGridViewUsers";
            this.dataGridViewUsers.ReadOnly = true;
            this.dataGridViewUsers.RowHeadersVisible = false;
            this.dataGridViewUsers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewUsers.ShowEditingIcon = false;
            this.dataGridViewUsers.Size = new System.Drawing.Size(779, 224);
            this.dataGridViewUsers.TabIndex = 59;
            this.dataGridViewUsers.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewUsers_CellClick);
            this.dataGridViewUsers.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewUsers_CellDoubleClick);
            // 
            // comboObjectList
            // 
            this.comboObjectList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboObjectList.FormattingEnabled = true;
            this.comboObjectList.Items.AddRange(new object[] {
            "All global users",
            "All local users",
            "Users associated with this phone system",
            "Users associated with this search partition",
            "Users in this class of service",
            "Users in this CSV file",
            "Users in this extension range",
            "Users in this public distribution list",
            "Users with this string in their display name"});
            this.comboObjectList.Location = new System.Drawing.Point(236, 19);
            this.comboObjectList.Name = "comboObjectList";
            this.comboObjectList.Size = new System.Drawing.Size(259, 21);
            this.comboObjectList.Sorted = true;
            this.comboObjectList.TabIndex = 58;
            // 
            // lblUsersInGrid
            // 
            this.lblUsersInGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblUsersInGrid.AutoSize = true;
            this.lblUsersInGrid.Location = new System.Drawing.Point(12, 279);
            this.lblUsersInGrid.Name = "lblUsersInGrid";
            this.lblUsersInGrid.Size = new System.Drawing.Size(77, 13);
            this.lblUsersInGrid.TabIndex = 57;
            this.lblUsersInGrid.Text = "Users in grid: 0";
            // 
            // labelExtRangeTo
            // 
            this.labelExtRangeTo.AutoSize = true;
            this.labelExtRangeTo.Location = new System.Drawing.Point(363, 16);
            this.labelExtRangeTo.Name = "labelExtRangeTo";
            this.labelExtRangeTo.Size = new System.Drawing.Size(16, 13);
            this.labelExtRangeTo.TabIndex = 56;
            this.labelExtRangeTo.Text = "to";
            this.labelExtRangeTo.Visible = false;
            // 
            // textExtHigh
            // 
            this.textExtHigh.Location = new System.Drawing.Point(385, 20);
            this.textExtHigh.MaxLength = 20;
            this.textExtHigh.Name = "textExtHigh";
            this.textExtHigh.Size = new System.Drawing.Size(129, 20);
            this.textExtHigh.TabIndex = 55;
            this.textExtHigh.Visible = false;
            // 
            // textExtLow
            // 
            this.textExtLow.Location = new System.Drawing.Point(236, 20);
            this.textExtLow.MaxLength = 20;
            this.textExtLow.Name = "textExtLow";
            this.textExtLow.Size = new System.Drawing.Size(121, 20);
            this.textExtLow.TabIndex = 54;
            this.textExtLow.Visible = false;
            // 
            // checkSelectAll
            // 
            this.checkSelectAll.AutoSize = true;
            this.checkSelectAll.Location = new System.Drawing.Point(236, 20);
            this.checkSelectAll.Name = "checkSelectAll";
            this.checkSelectAll.Size = new System.Drawing.Size(15, 14);
            this.checkSelectAll.TabIndex = 53;
            this.checkSelectAll.UseVisualStyleBackColor = true;
            this.checkSelectAll.Visible = false;
            this.checkSelectAll.CheckedChanged += new System.EventHandler(this.checkSelectAll_CheckedChanged);
            // 
            // textObjectID
            // 
            this.textObjectID.Location = new System.Drawing.Point(129, 20);
            this.textObjectID.Name = "textObjectID";
            this.textObjectID.Size = new System.Drawing.Size(101, 20);
            this.textObjectID.TabIndex = 52;
            this.textObjectID.Visible = false;
            // 
            // buttonSelect
            // 
            this.buttonSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelect.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.binoculars_32;
            this.buttonSelect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSelect.Location = new System.Drawing.Point(584, 10);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new System.Drawing.Size(101, 36);
            this.buttonSelect.TabIndex = 51;
            this.buttonSelect.Text = "&Select      ";
            this.buttonSelect.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
            // 
            // textGeneric
            // 
            this.textGeneric.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textGeneric.Location = new System.Drawing.Point(236, 21);
            this.textGeneric.MaxLength = 120;
            this.textGeneric.Name = "textGeneric";
            this.textGeneric.Size = new System.Drawing.Size(225, 20);
            this.textGeneric.TabIndex = 50;
            // 
            // buttonAddUsersToGrid
            // 
            this.buttonAddUsersToGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddUsersToGrid.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.more_24;
            this.buttonAddUsersToGrid.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddUsersToGrid.Location = new System.Drawing.Point(691, 10);
            this.buttonAddUsersToGrid.Name = "buttonAddUsersToGrid";
            this.buttonAddUsersToGrid.Size = new System.Drawing.Size(101, 36);
            this.buttonAddUsersToGrid.TabIndex = 49;
            this.buttonAddUsersToGrid.Text = "&Add         ";
            this.buttonAddUsersToGrid.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonAddUsersToGrid.UseVisualStyleBackColor = true;
            this.buttonAddUsersToGrid.Click += new System.EventHandler(this.buttonAddUsersToGrid_Click);
            // 
            // comboSubscriberSelectionType
            // 
            this.comboSubscriberSelectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboSubscriberSelectionType.FormattingEnabled = true;
            this.comboSubscriberSelectionType.Items.AddRange(new object[] {
            "All local users",
            "All global users",
            "Users in this class of service",
            "Users in this extension range",
            "Users in this CSV file",
            "Users associated with this phone system",
            "Users with this string in their display name",
            "Users in this public distribution list",
            "Users associated with this search partition"});
            this.comboSubscriberSelectionType.Location = new System.Drawing.Point(9, 20);
            this.comboSubscriberSelectionType.Name = "comboSubscriberSelectionType";
            this.comboSubscriberSelectionType.Size = new System.Drawing.Size(221, 21);
            this.comboSubscriberSelectionType.TabIndex = 48;
            this.comboSubscriberSelectionType.SelectedIndexChanged += new System.EventHandler(this.comboSubscriberSelectionType_SelectedIndexChanged);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOk.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.ok_24;
            this.ButtonOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ButtonOk.Location = new System.Drawing.Point(691, 282);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new System.Drawing.Size(101, 36);
            this.ButtonOk.TabIndex = 72;
            this.ButtonOk.Text = "&OK         ";
            this.ButtonOk.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Image = global::Calranex.Unity.Connection.COBRASExport.Properties.Resources.x_24;
            this.ButtonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ButtonCancel.Location = new System.Drawing.Point(584, 282);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(101, 36);
            this.ButtonCancel.TabIndex = 71;
            this.ButtonCancel.Text = "&Cancel      ";
            this.ButtonCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // OpenFileDialog1
            // 
            this.OpenFileDialog1.FileName = "openFileDialog1";
            // 
            // FormSelectUsers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(803, 330);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.dataGridViewUsers);
            this.Controls.Add(this.comboObjectList);
            this.Controls.Add(this.lblUsersInGrid);
            this.Controls.Add(this.labelExtRangeTo);
            this.Controls.Add(this.textExtHigh);
            this.Controls.Add(this.textExtLow);
            this.Controls.Add(this.checkSelectAll);
            this.Controls.Add(this.textObjectID);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.textGeneric);
            this.Controls.Add(this.buttonAddUsersToGrid);
            this.Controls.Add(this.comboSubscriberSelectionType);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(764, 313);
            this.Name = "FormSelectUsers";
            this.Text = "FormSelectUsers";
            this.Load += new System.EventHandler(this.FormSelectUsers_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUsers)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
