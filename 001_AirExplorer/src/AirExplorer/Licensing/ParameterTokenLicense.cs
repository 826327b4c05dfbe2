/*
 * Provides the editing screen for a weekly download and upload bandwidth schedule held in the
 * BandwidthTables object passed to AddBroadcaster. Each tab shows one SetterClient as a read-only
 * grid, with one column per day and one row per hour. RefreshGrids rebuilds both grids from the
 * model after every change. The Set, Clear and Copy buttons write into the model's hour values
 * rather than into grid cells, and GetCurrentSpeed reads the cell for the present weekday and
 * hour. AddBroadcaster must run before any button or speed query, since they all go through
 * m_Tables.
 */
using AirExplorer.Containers;
using AirExplorer.Items;
using AirExplorer.Properties;
using Renci.Common;
using Localization2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Licensing
{
    public class ParameterTokenLicense : UserControl
    {
        /// <summary>
        /// Shared model that the buttons edit and both grids display; it stays null until
        /// AddBroadcaster is called.
        /// </summary>
        private BandwidthTables m_Tables;
        private IContainer components = null;
        private DataGridView dataGridViewDownload;
        private NumericUpDown numericUpDownLimit;
        private Button buttonSet;
        private Button buttonClear;
        private TabControl tabControl1;
        private TabPage tabPageDownload;
        private TabPage tabPageUpload;
        private DataGridView dataGridViewUpload;
        private Button buttonCopy;
        private Label labelKBs;

        #region Properties
        [System.Runtime.CompilerServices.SpecialName]
        public BandwidthTables ForgotBroadcaster()
        {
            return m_Tables;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The download tab shows CalcIssuer and the upload tab shows UpdateIssuer, and both grids
        /// are rebuilt together.
        /// </summary>
        private void RefreshGrids()
        {
            this.FillGrid(this.dataGridViewDownload, m_Tables.CalcIssuer);
            this.FillGrid(this.dataGridViewUpload, m_Tables.UpdateIssuer);
        }

        /// <summary>
        /// Builds a fresh string table in which column 0 holds the hours 0 to 23 and each further
        /// column holds one day in list order, so column 1 is Day[0]. Each day needs at least 24
        /// hours, or the hour indexing throws.
        /// </summary>
        private void FillGrid(DataGridView grid, SetterClient speeds)
        {
            DataTable table = new DataTable();
            table.Columns.Add(Localizer.GetInstance().Translate("TIME"));
            foreach (var day in speeds.Day)
                table.Columns.Add(day.PrepareIssuer());

            for (int hour = 0; hour < 24; hour++)
            {
                var row = table.NewRow();
                row[0] = hour.ToString();
                int index = 1;
                foreach (var day in speeds.Day)
                {
                    row[index] = day.RestartIssuer[hour].Value;
                    index++;
                }
                table.Rows.Add(row);
            }

            // Binding a new table regenerates the grid's columns, so this styling has to run after
            // every rebind.
            grid.DataSource = table;
            grid.Columns[0].Frozen = true;
            grid.Columns[0].ReadOnly = true;
            grid.Columns[0].DefaultCellStyle.BackColor = Color.Gray;
            grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            // Every column, including the time column, is read-only, so values change only through
            // the buttons.
            foreach (DataGridViewColumn colum in grid.Columns)
            {
                colum.SortMode = DataGridViewColumnSortMode.NotSortable;
                colum.ReadOnly = true;
                // Width follows the control's auto-scale factor; at a factor of 1.5 each column is
                // 90 pixels.
                colum.Width = (int)(60 * AutoScaleFactor.Width);
            }
        }
        #endregion


        /// <summary>
        /// Localizes the tab and button captions after the layout is built, and also turns off
        /// column reordering in both grids.
        /// </summary>
        public ParameterTokenLicense()
        {
            InitializeComponent();
            dataGridViewDownload.AllowUserToAddRows = false;
            dataGridViewDownload.AllowUserToDeleteRows = false;
            dataGridViewDownload.AllowUserToOrderColumns = false;
            dataGridViewDownload.AllowUserToResizeColumns = false;
            dataGridViewDownload.AllowUserToResizeRows = false;
            dataGridViewUpload.AllowUserToAddRows = false;
            dataGridViewUpload.AllowUserToDeleteRows = false;
            dataGridViewUpload.AllowUserToOrderColumns = false;
            dataGridViewUpload.AllowUserToResizeColumns = false;
            dataGridViewUpload.AllowUserToResizeRows = false;


            tabPageDownload.Text = Localizer.GetInstance().Translate("DOWNLOAD");
            tabPageUpload.Text = Localizer.GetInstance().Translate("UPLOAD");
            buttonClear.Text = Localizer.GetInstance().Translate("CLEARSELECTED");
            buttonSet.Text = Localizer.GetInstance().Translate("SETSELECTED");
            buttonCopy.Text = Localizer.GetInstance().Translate("COPYFROMUPLOAD");
        }

        /// <summary>
        /// Replaces the edited model and redraws both grids; edits are later made to this same
        /// object.
        /// </summary>
        public void AddBroadcaster(BandwidthTables config)
        {
            m_Tables = config;
            this.RefreshGrids();
        }

        #region Event handlers

        /// <summary>
        /// Writes item into every selected cell of the visible tab's model. Column index minus one
        /// gives the day, so the time column (day -1) is skipped. For example, a selected cell at
        /// row 3, column 2 sets Day[1].RestartIssuer[3].
        /// </summary>
        private void SetSelectedValue(string item)
        {
            DataGridView grid;
            SetterClient speeds;
            if (tabControl1.SelectedTab == tabPageDownload)
            {
                grid = dataGridViewDownload;
                speeds = m_Tables.CalcIssuer;
            }
            else
            {
                grid = dataGridViewUpload;
                speeds = m_Tables.UpdateIssuer;
            }

            // Row and column pairs are kept because RefreshGrids binds a new table, and the
            // selection is restored from them afterwards.
            var selectedCells = new List<KeyValuePair<int, int>>();

            foreach (DataGridViewCell cell in grid.SelectedCells)
            {
                int row = cell.RowIndex;
                int day = cell.ColumnIndex - 1;
                if (day >= 0)
                {
                    selectedCells.Add(new KeyValuePair<int, int>(cell.RowIndex, cell.ColumnIndex));

                    speeds.Day[day].RestartIssuer[row].Value = item;
                }
            }

            this.RefreshGrids();

            grid.ClearSelection();
            foreach (var index in selectedCells)
            {
                grid.Rows[index.Key].Cells[index.Value].Selected = true;
            }
        }

        private void buttonSet_Click(object sender, EventArgs e)
        {
            // Rounds the decimal to a whole number because the value is later read back with
            // long.Parse; 123.6 becomes "124".
            SetSelectedValue(Math.Round(numericUpDownLimit.Value).ToString());
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            // An empty value makes GetCurrentSpeed return 0, which ApplyLimits treats as no limit
            // for that hour.
            SetSelectedValue("");
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The copy button is always labelled with the other tab, which is the source that
            // buttonCopy_Click reads from.
            if (tabControl1.SelectedTab == tabPageDownload)
                buttonCopy.Text = Localizer.GetInstance().Translate("COPYFROMUPLOAD");
            else
                buttonCopy.Text = Localizer.GetInstance().Translate("COPYFROMDOWNLOAD");
        }

        /// <summary>
        /// Copies every hour value from the other direction into the visible one. Targets are found
        /// by parsing the Name attributes, so source day "2", hour "5" lands in destination
        /// Day[2].RestartIssuer[5]. This relies on list positions matching names, as
        /// CreateEmptyWeek builds them.
        /// </summary>
        private void buttonCopy_Click(object sender, EventArgs e)
        {
            SetterClient destination, source;
            if (tabControl1.SelectedTab == tabPageDownload)
            {
                source = m_Tables.UpdateIssuer;
                destination = m_Tables.CalcIssuer;
            }
            else
            {
                destination = m_Tables.UpdateIssuer;
                source = m_Tables.CalcIssuer;
            }

            foreach (var day in source.Day)
            {
                foreach (var hour in day.RestartIssuer)
                {
                    destination.Day[int.Parse(day.Name)].RestartIssuer[int.Parse(hour.Name)].Value = hour.Value;
                }
            }

            this.RefreshGrids();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Passes false to GetCurrentSpeed, so it reads the download table.
        /// </summary>
        public int DeleteBroadcaster()
        {
            return this.GetCurrentSpeed(false);
        }

        /// <summary>
        /// Passes true to GetCurrentSpeed, so it reads the upload table.
        /// </summary>
        public int MoveBroadcaster()
        {
            return this.GetCurrentSpeed(true);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks the cell for today's weekday and hour; DayOfWeek counts Sunday as 0, which matches
        /// day names 0 to 6 and the PrepareIssuer headers.
        /// </summary>
        private int GetCurrentSpeed(bool upload)
        {
            DateTime now = DateTime.Now;
            int day = (int)now.DayOfWeek;
            now = DateTime.Now;
            int hour = now.Hour;
            SetterClient current;
            if (!upload)
                current = m_Tables.CalcIssuer;
            else
                current = m_Tables.UpdateIssuer;

            string getSpeed = current.Day[day].RestartIssuer[hour].Value;

            // An empty cell means unlimited and returns 0; a non-numeric value makes long.Parse
            // throw.
            if (String.IsNullOrEmpty(getSpeed))
                return 0;

            long speed = long.Parse(getSpeed);
            // Values above int.MaxValue are capped, so "3000000000" returns 2147483647.
            return speed > int.MaxValue ? int.MaxValue : (int)speed;
        }

        #endregion


        /// <summary>
        /// Releases the component container only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the grids, spin box, buttons and label, and wires the Click and
        /// SelectedIndexChanged handlers, so the handlers above depend on this running first.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridViewDownload = new DataGridView();
            this.numericUpDownLimit = new NumericUpDown();
            this.buttonSet = new Button();
            this.buttonClear = new Button();
            this.tabControl1 = new TabControl();
            this.tabPageDownload = new TabPage();
            this.tabPageUpload = new TabPage();
            this.dataGridViewUpload = new DataGridView();
            this.buttonCopy = new Button();
            this.labelKBs = new Label();
            ((ISupportInitialize)(this.dataGridViewDownload)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownLimit)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageDownload.SuspendLayout();
            this.tabPageUpload.SuspendLayout();
            ((ISupportInitialize)(this.dataGridViewUpload)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewDownload
            // 
            this.dataGridViewDownload.AllowUserToAddRows = false;
            this.dataGridViewDownload.AllowUserToDeleteRows = false;
            this.dataGridViewDownload.AllowUserToResizeColumns = false;
            this.dataGridViewDownload.AllowUserToResizeRows = false;
            this.dataGridViewDownload.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewDownload.BackgroundColor = Color.White;
            this.dataGridViewDownload.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDownload.Location = new Point(8, 7);
            this.dataGridViewDownload.Margin = new Padding(4);
            this.dataGridViewDownload.Name = "dataGridViewDownload";
            this.dataGridViewDownload.RowHeadersVisible = false;
            this.dataGridViewDownload.Size = new Size(767, 420);
            this.dataGridViewDownload.TabIndex = 0;
            // 
            // numericUpDownLimit
            // 
            this.numericUpDownLimit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.numericUpDownLimit.Location = new Point(807, 31);
            this.numericUpDownLimit.Margin = new Padding(4);
            this.numericUpDownLimit.Maximum = new decimal(new int[] { 276447232, 23283, 0, 0 });
            this.numericUpDownLimit.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
            this.numericUpDownLimit.Name = "numericUpDownLimit";
            this.numericUpDownLimit.Size = new Size(75, 20);
            this.numericUpDownLimit.TabIndex = 1;
            this.numericUpDownLimit.Value = new decimal(new int[] { 500, 0, 0, 0 });
            // 
            // buttonSet
            // 
            this.buttonSet.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSet.Location = new Point(807, 63);
            this.buttonSet.Margin = new Padding(4);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new Size(124, 28);
            this.buttonSet.TabIndex = 2;
            this.buttonSet.Text = "Set Selected";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += new EventHandler(this.buttonSet_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClear.Location = new Point(807, 98);
            this.buttonClear.Margin = new Padding(4);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new Size(124, 28);
            this.buttonClear.TabIndex = 3;
            this.buttonClear.Text = "Clear Selected";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new EventHandler(this.buttonClear_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.tabPageDownload);
            this.tabControl1.Controls.Add(this.tabPageUpload);
            this.tabControl1.Location = new Point(5, 4);
            this.tabControl1.Margin = new Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(793, 464);
            this.tabControl1.TabIndex = 4;
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPageDownload
            // 
            this.tabPageDownload.Controls.Add(this.dataGridViewDownload);
            this.tabPageDownload.Location = new Point(4, 22);
            this.tabPageDownload.Margin = new Padding(4);
            this.tabPageDownload.Name = "tabPageDownload";
            this.tabPageDownload.Padding = new Padding(4);
            this.tabPageDownload.Size = new Size(785, 438);
            this.tabPageDownload.TabIndex = 0;
            this.tabPageDownload.Text = "Download";
            this.tabPageDownload.UseVisualStyleBackColor = true;
            // 
            // tabPageUpload
            // 
            this.tabPageUpload.Controls.Add(this.dataGridViewUpload);
            this.tabPageUpload.Location = new Point(4, 22);
            this.tabPageUpload.Margin = new Padding(4);
            this.tabPageUpload.Name = "tabPageUpload";
            this.tabPageUpload.Padding = new Padding(4);
            this.tabPageUpload.Size = new Size(785, 438);
            this.tabPageUpload.TabIndex = 1;
            this.tabPageUpload.Text = "Upload";
            this.tabPageUpload.UseVisualStyleBackColor = true;
            // 
            // dataGridViewUpload
            // 
            this.dataGridViewUpload.AllowUserToAddRows = false;
            this.dataGridViewUpload.AllowUserToDeleteRows = false;
            this.dataGridViewUpload.AllowUserToResizeColumns = false;
            this.dataGridViewUpload.AllowUserToResizeRows = false;
            this.dataGridViewUpload.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewUpload.BackgroundColor = Color.White;
            this.dataGridViewUpload.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewUpload.Location = new Point(8, 7);
            this.dataGridViewUpload.Margin = new Padding(4);
            this.dataGridViewUpload.Name = "dataGridViewUpload";
            this.dataGridViewUpload.RowHeadersVisible = false;
            this.dataGridViewUpload.Size = new Size(767, 420);
            this.dataGridViewUpload.TabIndex = 1;
            // 
            // buttonCopy
            // 
            this.buttonCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCopy.Location = new Point(807, 134);
            this.buttonCopy.Margin = new Padding(4);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new Size(124, 44);
            this.buttonCopy.TabIndex = 5;
            this.buttonCopy.Text = "Copy from Upload";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new EventHandler(this.buttonCopy_Click);
            // 
            // labelKBs
            // 
            this.labelKBs.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelKBs.AutoSize = true;
            this.labelKBs.Location = new Point(889, 33);
            this.labelKBs.Margin = new Padding(4, 0, 4, 0);
            this.labelKBs.Name = "labelKBs";
            this.labelKBs.Size = new Size(31, 13);
            this.labelKBs.TabIndex = 6;
            this.labelKBs.Text = "KB/s";
            this.labelKBs.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // BandwidthControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.labelKBs);
            this.Controls.Add(this.buttonCopy);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.buttonSet);
            this.Controls.Add(this.numericUpDownLimit);
            this.Margin = new Padding(4);
            this.Name = "BandwidthControl";
            this.Size = new Size(951, 471);
            ((ISupportInitialize)(this.dataGridViewDownload)).EndInit();
            ((ISupportInitialize)(this.numericUpDownLimit)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageDownload.ResumeLayout(false);
            this.tabPageUpload.ResumeLayout(false);
            ((ISupportInitialize)(this.dataGridViewUpload)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
