/*
 * Fills a combo box with tenant aliases from vw_tenant when the dialog is built. On OK it queries
 * vw_tenant again for the alias shown in the box, copies that tenant's alias, SMTP domain and
 * object id into one TenantDetail, and stores it in the public TenantList before closing with OK.
 * The caller shows the dialog, checks for DialogResult.OK and then reads TenantList. Both queries
 * go through GlobalItems.CurrentConnectionServer, so a connected server must be set before the
 * form is created.
 */
using Calranex.Unity.Connection.COBRASExport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Linq;
using System.Windows.Forms;

namespace Calranex.Unity.Connection.COBRASExport
{
    public partial class FormSelectTenant : Form
    {
        /// <summary>
        /// Holds the result for the caller. It is cleared on every OK click and gains at most one
        /// entry, which is added only when OK closes the dialog.
        /// </summary>
        public List<Calranex.Utility.TenantDetail> TenantList = new List<Calranex.Utility.TenantDetail>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FormSelectTenant"/> class.
        /// </summary>
        public FormSelectTenant()
        {
            // InitializeComponent must run first so that comboBoxtenant exists before
            // PopulateTenants binds data to it.
            InitializeComponent();

            //populate Tenants in combo box
            PopulateTenants();
        }

        /// <summary>
        /// Handles the Click event of the ButtonOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            //clear exisitng list of Tenantalias
            TenantList.Clear();
            Calranex.Utility.TenantDetail tempTenantDetail = null;
            DataTable dataTableTenantREADALL;
            int attributeTypeParsed;
            var query = string.Empty;
            // The query uses the combo box Text rather than the selected item, so a typed alias
            // works too. Single quotes are doubled, so O'Neil becomes O''Neil inside the SQL
            // literal. This default query keeps only rows whose attributetype is 0.
            query = string.Format("SELECT * FROM vw_tenant WHERE alias='{0}' and attributetype ='0'", comboBoxtenant.Text.Trim().Replace("'", "''"));

            // On servers at or above this version the attributetype filter is dropped and rows
            // match on alias alone.
            if (GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 5, 2, 0, 0))
            {
                query = string.Format("SELECT * FROM vw_tenant WHERE alias='{0}'", comboBoxtenant.Text.Trim().Replace("'", "''"));
            }
            //fetch Tenant information that are marked as 0 i.e. Tenant
            var Result = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(query, out dataTableTenantREADALL, false, comboBoxtenant.Text.Trim());
            // On a failed query the error is only logged, and the dialog stays open with
            // TenantList empty.
            if (!Result.Successful)
            {
                Calranex.Utility.Logger.Log(string.Format("(error) fetching  information in Tenant query on FormSelectTennat.cs. Tennatname={0}, Error={1}",comboBoxtenant.Text.Trim(), Result.ToString()), true, true, false, false, false, false, false);
                return;
            }
            // When no row matches the alias, the dialog stays open so the user can pick again.
            if (dataTableTenantREADALL.Rows.Count == 0)
            {
                Calranex.Utility.Logger.Log("(error) Selected tenant does not exist on calranex unity connection", true, true, false, false, false, false, false);
                MessageBox.Show("Please select valid tenant alias for backup !!!", "Invalid Tenant", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A single detail object is reused across all rows, so if several rows match, the last
            // row's values win.
            tempTenantDetail = new Calranex.Utility.TenantDetail();
            foreach (DataRow row in dataTableTenantREADALL.Rows)
            {
                Calranex.Utility.Logger.Log("Fetching information for Tenant Alais - " + comboBoxtenant.Text.Trim(), true, true, false, false, false, false, false);
                //checking API version for Tenant/Location marked as 0 for a normal Tenant

                if (!GlobalItems.CurrentConnectionServer.IsConnectionVersionAtLeast(10, 5, 2, 0, 0))
                {
                    // Only on older versions, each row's attributetype must parse as an integer;
                    // if it does not, the value is logged and the loop ends.
                    if (!int.TryParse(row["attributetype"].ToString(), out attributeTypeParsed))
                    {
                        Calranex.Utility.Logger.Log("(error) invalid attribute type encountered in  on FormSelecttennat.cs:" + row["attributetype"].ToString(), true, true, false, false, false, false, false);
                        break;
                    }
                }

                tempTenantDetail.TenantAlias = row["Alias"].ToString();
                tempTenantDetail.TenantSmtpDomain = row["smtpdomain"].ToString();
                tempTenantDetail.ObjectId = row["objectid"].ToString();

            }
            TenantList.Add(tempTenantDetail);

            // Setting DialogResult before Close makes ShowDialog return OK to the caller.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Closes with Cancel without touching TenantList, so the caller should read the list
            // only after an OK result.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Populate Tenants in combo box
        /// </summary>
        private void PopulateTenants()
        {
            //take a query from connection database to populate Tenants
            OdbcDataReader tenantReader = null;
            // Each alias returned by this query becomes one item in the combo box.
            var result = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataReader("select unique Alias from vw_tenant ", out tenantReader, true);
            if (!result.Successful)
            {
                Calranex.Utility.Logger.Log("(error) fetching data in ExportTenant on connectionDataBackupFunctions.cs:\n" + result.ToString(), true, true, false, false, false, false, false);
            }
            else
            {
                //read row from the table and populate them in combobox tenant
                int intIndex = 1;
                // Suggest-append autocompletion over the list items lets the user type part of an
                // alias and have it completed.
                comboBoxtenant.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                comboBoxtenant.AutoCompleteSource = AutoCompleteSource.ListItems;
                // The table has two columns: ID is a 1-based running index and Display is the
                // alias. For example, aliases A and B give rows (1, A) and (2, B).
                DataTable myDataTable = new DataTable();
                myDataTable.Columns.Add("ID", typeof(int));
                myDataTable.Columns.Add("Display", typeof(string));
                while (tenantReader.Read())
                {
                    myDataTable.Rows.Add(intIndex, tenantReader["Alias"]);
                    intIndex++;

                }
                comboBoxtenant.DataSource = myDataTable;
                comboBoxtenant.ValueMember = "ID";
                comboBoxtenant.DisplayMember = "Display";
                // Preselects the first alias so that OK works without an explicit choice; an empty
                // list leaves the text blank.
                if (comboBoxtenant.Items.Count > 0)
                {
                    comboBoxtenant.Text = comboBoxtenant.GetItemText(comboBoxtenant.Items[0]);
                }
            }
            //attempt to close data reader
            try
            {
                // The reader is closed on both branches, and any exception thrown while closing is
                // only logged as a warning.
                tenantReader.Close();
            }
            catch (Exception ex)
            {
                Calranex.Utility.Logger.Log("(warning) failed to close/dispose of data reader in ExportLocations:" + ex.Message, true, true, false, false, false, false, false);
            }
        }

        private void comboBoxtenant_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press closes the drop-down, so typing works with the autocomplete
            // suggestions instead of the open list.
            comboBoxtenant.DroppedDown = false;
        }
    }
}
