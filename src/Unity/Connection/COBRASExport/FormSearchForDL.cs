using System;
using System.Data;
using System.Windows.Forms;
using Calranex.Utility;

namespace Calranex.Unity.Connection.COBRASExport
{
    /// <summary>
    /// Searches the server's public distribution lists by display name and returns the one picked.  The
    /// shared Default instance keeps its result after ShowDialog returns, for the caller to read.
    /// </summary>
    public class FormSearchForDL : Form
    {
        internal TextBox textSearch;
        internal Button buttonSearch;
        internal ListBox listResults;
        internal Button buttonOk;
        internal Button buttonCancel;

        private static FormSearchForDL _defaultInstance;

        public static FormSearchForDL Default => _defaultInstance ?? (_defaultInstance = new FormSearchForDL());

        public bool CancelHit { get; private set; } = true;
        public string DistributionListObjectId { get; private set; } = "";
        public string DistributionListDisplayName { get; private set; } = "";

        public FormSearchForDL()
        {
            InitializeComponent();
        }

        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            DataTable table;
            DbFetchResult result = GlobalItems.CurrentConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT DisplayName, ObjectID FROM vw_DistributionList WHERE fn_tolower(DisplayName) LIKE ? ORDER BY DisplayName",
                out table, false, "%" + textSearch.Text.Trim().ToLower() + "%");
            if (!result.Successful)
            {
                Logger.Log("(error) searching distribution lists in FormSearchForDL:" + result, true, true, false, false, true);
                return;
            }
            listResults.DataSource = table;
            listResults.DisplayMember = "DisplayName";
            listResults.ValueMember = "ObjectID";
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            if (listResults.SelectedItem == null)
            {
                MessageBox.Show("Select a distribution list first");
                return;
            }
            DistributionListObjectId = listResults.SelectedValue.ToString();
            DistributionListDisplayName = listResults.Text;
            CancelHit = false;
            DialogResult = DialogResult.OK;
        }

        private void FormSearchForDL_Shown(object sender, EventArgs e)
        {
            CancelHit = true;
            textSearch.Focus();
        }

        private void InitializeComponent()
        {
            textSearch = new TextBox { Left = 12, Top = 12, Width = 250 };
            buttonSearch = new Button { Left = 270, Top = 10, Width = 80, Text = "&Search" };
            buttonSearch.Click += ButtonSearch_Click;
            listResults = new ListBox { Left = 12, Top = 42, Width = 338, Height = 200 };
            listResults.DoubleClick += ButtonOk_Click;
            buttonOk = new Button { Left = 190, Top = 250, Width = 75, Text = "&OK" };
            buttonOk.Click += ButtonOk_Click;
            buttonCancel = new Button { Left = 275, Top = 250, Width = 75, Text = "&Cancel", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { textSearch, buttonSearch, listResults, buttonOk, buttonCancel });
            AcceptButton = buttonSearch;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(362, 285);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormSearchForDL";
            Text = "Search for public distribution list";
            StartPosition = FormStartPosition.CenterParent;
            Shown += FormSearchForDL_Shown;
        }
    }
}
