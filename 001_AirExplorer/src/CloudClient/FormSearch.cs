/*
 * Runs a text search across cloud accounts and lists the results. The account drop-down is rebuilt
 * from the account list each time it opens, and a picked entry's text, image and Tag are copied
 * onto the drop-down, where ButtonSearch_Click reads them as a filter. Each chosen manager is
 * recorded in activeManagers, subscribed to SearchCompleted and counted in pendingSearches before
 * its search starts. Each completion returns to the form's thread, unsubscribes, appends results
 * and re-enables the controls once the count reaches zero. StopSearch detaches all remaining
 * handlers, so results arriving afterwards are not handled here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClient.Properties;
namespace CloudClient {
	internal class FormSearch : Form {
		/// <summary>
		/// Searches started but not yet completed; the search controls stay disabled while this is
		/// above zero.
		/// </summary>
		private int pendingSearches;
		/// <summary>
		/// Managers that still have Manager_SearchCompleted attached; every access locks the list
		/// because completions may arrive on other threads.
		/// </summary>
		private System.Collections.Generic.List<CloudManager> activeManagers;
		private System.ComponentModel.IContainer components;
		private ListViewSearch listViewSearch;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripTextBox textBoxSearch;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonSearch;
		private System.Windows.Forms.ToolStripButton buttonSearch;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
		public FormSearch() {
			this.activeManagers = new System.Collections.Generic.List<CloudManager>();
			InitializeComponent();
			FillAccountMenu();
			UpdateLanguage();
		}
		public void UpdateLanguage() {
			this.buttonSearch.Text = LanguageManager.GetInstance().GetString("SEARCH");
			this.toolStripDropDownButtonSearch.Text = LanguageManager.GetInstance().GetString("ALL");
			this.listViewSearch.UpdateLanguage();
		}
		private void FillAccountMenu() {
			this.toolStripDropDownButtonSearch.DropDownItems.Clear();
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem(LanguageManager.GetInstance().GetString("ALL"), CloudClient.Properties.Resources.GetAllImage());
			toolStripMenuItem.Click += new System.EventHandler(this.AccountMenuItem_Click);
			this.toolStripDropDownButtonSearch.DropDownItems.Add(toolStripMenuItem);
			// Only accounts with a manager get an item; the "All" item added above has a null Tag,
			// which ButtonSearch_Click treats as no filter.
			foreach (CloudClient.Model.Account current in AccountList.GetInstance().List) {
				CloudManager manager = ProviderManager.GetInstance().GetManager(current.Provider, current.Name);
				if (manager != null) {
					System.Windows.Forms.ToolStripItem toolStripItem = new System.Windows.Forms.ToolStripMenuItem(current.DisplayName + " - " + current.Provider, manager.Provider.Icon16x16);
					toolStripItem.Tag = current;
					this.toolStripDropDownButtonSearch.DropDownItems.Add(toolStripItem);
					toolStripItem.Click += new System.EventHandler(this.AccountMenuItem_Click);
				}
			}
		}
		/// <summary>
		/// The copied Tag is the clicked item's Account, or null for "All".
		/// </summary>
		private void AccountMenuItem_Click(object sender, System.EventArgs e) {
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = (System.Windows.Forms.ToolStripMenuItem)sender;
			this.toolStripDropDownButtonSearch.Text = toolStripMenuItem.Text;
			this.toolStripDropDownButtonSearch.Image = toolStripMenuItem.Image;
			this.toolStripDropDownButtonSearch.Tag = toolStripMenuItem.Tag;
		}
		private void ButtonSearch_Click(object sender, System.EventArgs e) {
			if (this.textBoxSearch.Text.Length == 0) {
				return;
			}
			this.listViewSearch.Items.Clear();
			this.pendingSearches = 0;
			this.buttonSearch.Enabled = false;
			this.textBoxSearch.Enabled = false;
			this.toolStripDropDownButtonSearch.Enabled = false;
			this.toolStripProgressBar.Visible = true;
			foreach (CloudClient.Model.Account current in AccountList.GetInstance().List) {
				CloudManager manager = ProviderManager.GetInstance().GetManager(current.Provider, current.Name);
				// With a null Tag, every account with a manager is searched; otherwise the
				// drop-down text must equal the same "DisplayName - Provider" string built in
				// FillAccountMenu, so accounts sharing both values all match.
				if (manager != null && (this.toolStripDropDownButtonSearch.Tag == null || this.toolStripDropDownButtonSearch.Text == current.DisplayName + " - " + current.Provider)) {
					lock (this.activeManagers) {
						this.activeManagers.Add(manager);
					}
					// Subscribing and counting before Search starts means a completion raised
					// during the call finds the handler attached and a count that already includes
					// it.
					manager.SearchCompleted += new SearchCompletedHandler(this.Manager_SearchCompleted);
					Interlocked.Increment(ref this.pendingSearches);
					manager.Search(this.textBoxSearch.Text);
				}
			}
			// If no account matched, no completion will ever arrive, so the controls are restored
			// here.
			if (this.pendingSearches <= 0) {
				this.buttonSearch.Enabled = true;
				this.textBoxSearch.Enabled = true;
				this.toolStripDropDownButtonSearch.Enabled = true;
				this.toolStripProgressBar.Visible = false;
			}
		}
		private void Manager_SearchCompleted(CloudManager manager, System.Collections.Generic.List<ICloudItem> searchResults) {
			try {
				// Invoke re-enters this method on the form's thread, so the else branch touches
				// the list and controls only from that thread.
				if (base.InvokeRequired) {
					base.Invoke(new MethodInvoker(delegate {
						this.Manager_SearchCompleted(manager, searchResults);
					}));
				} else {
					lock (this.activeManagers) {
						this.activeManagers.Remove(manager);
					}
					// Removal works with a new delegate instance because delegates compare equal
					// by target and method.
					manager.SearchCompleted -= new SearchCompletedHandler(this.Manager_SearchCompleted);
					Interlocked.Decrement(ref this.pendingSearches);
					this.listViewSearch.AddItems(searchResults);
					if (this.pendingSearches <= 0) {
						this.buttonSearch.Enabled = true;
						this.textBoxSearch.Enabled = true;
						this.toolStripDropDownButtonSearch.Enabled = true;
						this.toolStripProgressBar.Visible = false;
					}
				}
			} catch {
			}
		}
		private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				// Null event arguments are passed; ButtonSearch_Click does not read them.
				this.ButtonSearch_Click(sender, null);
				e.Handled = true;
			}
		}
		private void DropDownButtonSearch_DropDownOpening(object sender, System.EventArgs e) {
			this.FillAccountMenu();
		}
		/// <summary>
		/// Leaves pendingSearches and the disabled controls as they are; it only detaches handlers
		/// and saves the column layout under "SearchList".
		/// </summary>
		internal void StopSearch() {
			lock (this.activeManagers) {
				foreach (CloudManager current in this.activeManagers) {
					current.SearchCompleted -= new SearchCompletedHandler(this.Manager_SearchCompleted);
				}
				this.activeManagers.Clear();
			}
			this.listViewSearch.SaveColumns("SearchList");
		}
		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Lays out the tool strip with the text box, account drop-down, search button and a hidden
		/// marquee progress bar, above an anchored detail-view result list.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.textBoxSearch = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripDropDownButtonSearch = new System.Windows.Forms.ToolStripDropDownButton();
			this.buttonSearch = new System.Windows.Forms.ToolStripButton();
			this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.listViewSearch = new ListViewSearch(this.components);
			this.toolStrip.SuspendLayout();
			base.SuspendLayout();
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				this.textBoxSearch,
				this.toolStripDropDownButtonSearch,
				this.buttonSearch,
				this.toolStripProgressBar
			});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip1";
			this.toolStrip.Size = new System.Drawing.Size(840, 25);
			this.toolStrip.TabIndex = 4;
			this.toolStrip.Text = "toolStrip1";
			this.textBoxSearch.Margin = new System.Windows.Forms.Padding(10, 0, 1, 0);
			this.textBoxSearch.Name = "textBoxSearch";
			this.textBoxSearch.Size = new System.Drawing.Size(200, 25);
			this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxSearch_KeyDown);
			this.toolStripDropDownButtonSearch.AutoToolTip = false;
			this.toolStripDropDownButtonSearch.Image = CloudClient.Properties.Resources.GetAllImage();
			this.toolStripDropDownButtonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButtonSearch.Name = "toolStripDropDownButtonSearch";
			this.toolStripDropDownButtonSearch.Size = new System.Drawing.Size(50, 22);
			this.toolStripDropDownButtonSearch.Text = "All";
			this.toolStripDropDownButtonSearch.DropDownOpening += new System.EventHandler(this.DropDownButtonSearch_DropDownOpening);
			this.buttonSearch.Image = CloudClient.Properties.Resources.GetSearchImage();
			this.buttonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonSearch.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.Size = new System.Drawing.Size(62, 22);
			this.buttonSearch.Text = "Search";
			this.buttonSearch.Click += new System.EventHandler(this.ButtonSearch_Click);
			this.toolStripProgressBar.Name = "toolStripProgressBar1";
			this.toolStripProgressBar.Size = new System.Drawing.Size(100, 22);
			this.toolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.toolStripProgressBar.Visible = false;
			this.listViewSearch.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.listViewSearch.FullRowSelect = true;
			this.listViewSearch.HideSelection = false;
			this.listViewSearch.Location = new System.Drawing.Point(12, 28);
			this.listViewSearch.Name = "listViewSearch1";
			this.listViewSearch.ShowItemToolTips = true;
			this.listViewSearch.Size = new System.Drawing.Size(816, 424);
			this.listViewSearch.TabIndex = 2;
			this.listViewSearch.UseCompatibleStateImageBehavior = false;
			this.listViewSearch.View = System.Windows.Forms.View.Details;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(840, 464);
			base.Controls.Add(this.toolStrip);
			base.Controls.Add(this.listViewSearch);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			base.Name = "FormSearch";
			this.Text = "FormSearch";
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
