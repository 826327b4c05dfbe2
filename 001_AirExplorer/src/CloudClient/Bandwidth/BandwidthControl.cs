/*
 * Shows a weekly bandwidth schedule as two grids, download and upload, with one row per hour and
 * one column per day, built from the BandwidthTables passed to LoadTables. The grids are read-only
 * views: the Set, Clear and Copy buttons write into m_Tables directly, and FillTables then
 * rebuilds both grids from it, so the model holds the values and the grids only display them.
 * GetCurrentDownloadLimit and GetCurrentUploadLimit read the same model for the current local day
 * and hour. LoadTables must run before any button or limit call, because each of them dereferences
 * m_Tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace CloudClient.Bandwidth
{
	public class BandwidthControl : UserControl
	{
		public BandwidthControl()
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
			tabPageDownload.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("DOWNLOAD");
			tabPageUpload.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("UPLOAD");
			buttonClear.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("CLEARSELECTED");
            buttonSet.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("SETSELECTED");
            buttonCopy.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("COPYFROMUPLOAD");
		}
		public void LoadTables(BandwidthTables tables)
		{
			this.m_Tables = tables;
			this.FillTables();
		}
		private void FillTables()
		{
			this.PopulateTable(this.dataGridViewDownload, this.m_Tables.DownloadSpeeds);
			this.PopulateTable(this.dataGridViewUpload, this.m_Tables.UploadSpeeds);
		}

		/// <summary>
		/// Builds a new DataTable with an "Hour" column plus one column per Day, in the order of
		/// speeds.Day, and 24 rows. Cell (i, n) holds the n-th day's Hour[i].Value, so every Day
		/// needs at least 24 Hour entries.
		/// </summary>
		private void PopulateTable(DataGridView dataGridViewTable, Speeds speeds)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("Hour");
			foreach (Day day in speeds.Day)
			{
				dataTable.Columns.Add(day.GetDayName());
			}
			for (int i = 0; i < 24; i++)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow[0] = i.ToString();
				int num = 1;
				foreach (Day day2 in speeds.Day)
				{
					dataRow[num] = day2.Hour[i].Value;
					num++;
				}
				dataTable.Rows.Add(dataRow);
			}
			// Rebinding replaces the previous grid content and selection. All columns are made
			// read-only, so values change only through the buttons.
			dataGridViewTable.DataSource = dataTable;
			dataGridViewTable.Columns[0].Frozen = true;
			dataGridViewTable.Columns[0].ReadOnly = true;
			dataGridViewTable.Columns[0].DefaultCellStyle.BackColor = Color.Gray;
			dataGridViewTable.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			foreach (object obj in dataGridViewTable.Columns)
			{
				DataGridViewColumn dataGridViewColumn = (DataGridViewColumn)obj;
				dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
				dataGridViewColumn.ReadOnly = true;
				dataGridViewColumn.Width = alF6ec39kpKeUgN8jmW.IconProvider.MDe3pg8nBO(60, this);
			}
		}
		/// <summary>
		/// Writes value into the model for every selected cell on the visible tab. Column 0 is the
		/// hour label and is skipped. For a cell at row 9, column 3, dayIndex is 2, so
		/// Day[2].Hour[9] changes.
		/// </summary>
		private void ChangeSelectedCells(string value)
		{
			DataGridView dataGridView;
			Speeds speeds;
			if (this.tabControl1.SelectedTab == this.tabPageDownload)
			{
				dataGridView = this.dataGridViewDownload;
				speeds = this.m_Tables.DownloadSpeeds;
			}
			else
			{
				dataGridView = this.dataGridViewUpload;
				speeds = this.m_Tables.UploadSpeeds;
			}
			List<KeyValuePair<int, int>> changedCells = new List<KeyValuePair<int, int>>();
			foreach (DataGridViewCell cell in dataGridView.SelectedCells)
			{
				int hourIndex = cell.RowIndex;
				int dayIndex = cell.ColumnIndex - 1;
				if (dayIndex >= 0)
				{
					changedCells.Add(new KeyValuePair<int, int>(cell.RowIndex, cell.ColumnIndex));
					speeds.Day[dayIndex].Hour[hourIndex].Value = value;
				}
			}
			// FillTables rebinds both grids and loses the selection, so the recorded row and
			// column pairs are selected again afterwards.
			this.FillTables();
			dataGridView.ClearSelection();
			foreach (KeyValuePair<int, int> changedCell in changedCells)
			{
				dataGridView.Rows[changedCell.Key].Cells[changedCell.Value].Selected = true;
			}
		}
		private void buttonSet_Click(object sender, EventArgs e)
		{
			// The spinner's value is stored as text, for example 500 becomes "500", and
			// GetCurrentLimit later parses that text with int.Parse.
			this.ChangeSelectedCells(this.numericUpDownLimit.Value.ToString());
		}
		private void buttonClear_Click(object sender, EventArgs e)
		{
			// An empty string marks the cell as having no value, and GetCurrentLimit returns 0 for
			// it.
			this.ChangeSelectedCells("");
		}
		/// <summary>
		/// The copy button names the table that is not shown, because that table is the source
		/// buttonCopy_Click reads from.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.tabControl1.SelectedTab == this.tabPageDownload)
			{
				this.buttonCopy.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("COPYFROMUPLOAD");
				return;
			}
			this.buttonCopy.Text = Localization2.StringResources.LiEXe6iR4J().YJ4XRC3Ygn("COPYFROMDOWNLOAD");
		}

		/// <summary>
		/// speeds is the source and speeds2 the target: on the download tab, upload values go into
		/// download, and on the other tab the reverse. Targets are indexed by parsing Day.Name and
		/// Hour.Name as integers, so day "1" with hour "13" writes speeds2.Day[1].Hour[13], and
		/// non-numeric names make int.Parse throw.
		/// </summary>
		private void buttonCopy_Click(object sender, EventArgs e)
		{
			Speeds speeds;
			Speeds speeds2;
			if (this.tabControl1.SelectedTab == this.tabPageDownload)
			{
				speeds = this.m_Tables.UploadSpeeds;
				speeds2 = this.m_Tables.DownloadSpeeds;
			}
			else
			{
				speeds2 = this.m_Tables.UploadSpeeds;
				speeds = this.m_Tables.DownloadSpeeds;
			}
			foreach (Day day in speeds.Day)
			{
				foreach (Hour hour in day.Hour)
				{
					speeds2.Day[int.Parse(day.Name)].Hour[int.Parse(hour.Name)].Value = hour.Value;
				}
			}
			this.FillTables();
		}
		public int GetCurrentDownloadLimit()
		{
			return this.GetCurrentLimit(false);
		}
		public int GetCurrentUploadLimit()
		{
			return this.GetCurrentLimit(true);
		}
		/// <summary>
		/// Indexes Day by DayOfWeek, where Sunday is 0 and Saturday is 6, and Hour by the local
		/// hour from 0 to 23. On a Tuesday at 14:30 it reads Day[2].Hour[14]. A null or empty value
		/// yields 0, and any other text must parse as an integer.
		/// </summary>
		private int GetCurrentLimit(bool isUpload)
		{
			int dayOfWeek = (int)DateTime.Now.DayOfWeek;
			int hour = DateTime.Now.Hour;
			Speeds speeds;
			if (!isUpload)
			{
				speeds = this.m_Tables.DownloadSpeeds;
			}
			else
			{
				speeds = this.m_Tables.UploadSpeeds;
			}
			string value = speeds.Day[dayOfWeek].Hour[hour].Value;
			if (string.IsNullOrEmpty(value))
			{
				return 0;
			}
			return int.Parse(value);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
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
            ((ISupportInitialize)this.dataGridViewDownload).BeginInit();
            ((ISupportInitialize)this.numericUpDownLimit).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPageDownload.SuspendLayout();
			this.tabPageUpload.SuspendLayout();
            ((ISupportInitialize)this.dataGridViewUpload).BeginInit();
            base.SuspendLayout();
			this.dataGridViewDownload.AllowUserToAddRows = false;
			this.dataGridViewDownload.AllowUserToDeleteRows = false;
			this.dataGridViewDownload.AllowUserToResizeColumns = false;
			this.dataGridViewDownload.AllowUserToResizeRows = false;
			this.dataGridViewDownload.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top);
			this.dataGridViewDownload.BackgroundColor = Color.White;
			this.dataGridViewDownload.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewDownload.Location = new Point(8, 7);
			this.dataGridViewDownload.Margin = new Padding(4);
			this.dataGridViewDownload.Name = "dataGridViewDownload";
			this.dataGridViewDownload.RowHeadersVisible = false;
			this.dataGridViewDownload.Size = new Size(767, 420);
			this.dataGridViewDownload.TabIndex = 0;
			this.numericUpDownLimit.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
			this.numericUpDownLimit.Location = new Point(807, 31);
			this.numericUpDownLimit.Margin = new Padding(4);
			this.numericUpDownLimit.Maximum = new decimal(new int[]
			{
				276447232,
				23283,
				0,
				0
			});
			this.numericUpDownLimit.Minimum = new decimal(new int[]
			{
				1,
				0,
				0,
				0
			});
            this.numericUpDownLimit.Name = "numericUpDownLimit";
            this.numericUpDownLimit.Size = new Size(75, 20);
            this.numericUpDownLimit.TabIndex = 1;
			this.numericUpDownLimit.Value = new decimal(new int[]
			{
				500,
				0,
				0,
				0
			});
            this.buttonSet.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            this.buttonSet.Location = new Point(807, 63);
            this.buttonSet.Margin = new Padding(4);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new Size(124, 28);
            this.buttonSet.TabIndex = 2;
            this.buttonSet.Text = "Set Selected";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += this.buttonSet_Click;
            this.buttonClear.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            this.buttonClear.Location = new Point(807, 98);
            this.buttonClear.Margin = new Padding(4);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new Size(124, 28);
            this.buttonClear.TabIndex = 3;
            this.buttonClear.Text = "Clear Selected";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += this.buttonClear_Click;
            this.tabControl1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top);
            this.tabControl1.Controls.Add(this.tabPageDownload);
            this.tabControl1.Controls.Add(this.tabPageUpload);
            this.tabControl1.Location = new Point(5, 4);
            this.tabControl1.Margin = new Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(793, 464);
            this.tabControl1.TabIndex = 4;
            this.tabControl1.SelectedIndexChanged += this.tabControl1_SelectedIndexChanged;
            this.tabPageDownload.Controls.Add(this.dataGridViewDownload);
            this.tabPageDownload.Location = new Point(4, 22);
            this.tabPageDownload.Margin = new Padding(4);
            this.tabPageDownload.Name = "tabPageDownload";
            this.tabPageDownload.Padding = new Padding(4);
            this.tabPageDownload.Size = new Size(785, 438);
            this.tabPageDownload.TabIndex = 0;
            this.tabPageDownload.Text = "Download";
            this.tabPageDownload.UseVisualStyleBackColor = true;
            this.tabPageUpload.Controls.Add(this.dataGridViewUpload);
            this.tabPageUpload.Location = new Point(4, 22);
            this.tabPageUpload.Margin = new Padding(4);
            this.tabPageUpload.Name = "tabPageUpload";
            this.tabPageUpload.Padding = new Padding(4);
            this.tabPageUpload.Size = new Size(785, 438);
            this.tabPageUpload.TabIndex = 1;
            this.tabPageUpload.Text = "Upload";
            this.tabPageUpload.UseVisualStyleBackColor = true;
            this.dataGridViewUpload.AllowUserToAddRows = false;
            this.dataGridViewUpload.AllowUserToDeleteRows = false;
            this.dataGridViewUpload.AllowUserToResizeColumns = false;
            this.dataGridViewUpload.AllowUserToResizeRows = false;
            this.dataGridViewUpload.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top);
            this.dataGridViewUpload.BackgroundColor = Color.White;
            this.dataGridViewUpload.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewUpload.Location = new Point(8, 7);
            this.dataGridViewUpload.Margin = new Padding(4);
            this.dataGridViewUpload.Name = "dataGridViewUpload";
            this.dataGridViewUpload.RowHeadersVisible = false;
            this.dataGridViewUpload.Size = new Size(767, 420);
            this.dataGridViewUpload.TabIndex = 1;
            this.buttonCopy.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            this.buttonCopy.Location = new Point(807, 134);
            this.buttonCopy.Margin = new Padding(4);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new Size(124, 44);
            this.buttonCopy.TabIndex = 5;
            this.buttonCopy.Text = "Copy from Upload";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += this.buttonCopy_Click;
            this.labelKBs.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
            this.labelKBs.AutoSize = true;
            this.labelKBs.Location = new Point(889, 33);
            this.labelKBs.Margin = new Padding(4, 0, 4, 0);
            this.labelKBs.Name = "labelKBs";
            this.labelKBs.Size = new Size(31, 13);
            this.labelKBs.TabIndex = 6;
            this.labelKBs.Text = "KB/s";
            this.labelKBs.TextAlign = ContentAlignment.MiddleLeft;
            base.AutoScaleMode = AutoScaleMode.Inherit;
            base.Controls.Add(this.labelKBs);
            base.Controls.Add(this.buttonCopy);
            base.Controls.Add(this.tabControl1);
            base.Controls.Add(this.buttonClear);
            base.Controls.Add(this.buttonSet);
            base.Controls.Add(this.numericUpDownLimit);
            base.Margin = new Padding(4);
            base.Name = "BandwidthControl";
            base.Size = new Size(951, 471);
            ((ISupportInitialize)this.dataGridViewDownload).EndInit();
            ((ISupportInitialize)this.numericUpDownLimit).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageDownload.ResumeLayout(false);
            this.tabPageUpload.ResumeLayout(false);
            ((ISupportInitialize)this.dataGridViewUpload).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
		}
		private BandwidthTables m_Tables;
		private IContainer components;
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
	}
}
