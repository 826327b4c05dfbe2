/*
 * Runs a filename search across every configured account, or one chosen account, and shows the
 * combined results in a list. The constructor builds the toolbar, inserts an owner-drawn text box
 * at its front and fills the account filter drop-down, which UpdateFilter rebuilds on every
 * opening. Starting a search subscribes to each matching CloudProviderSession, tracks it in
 * managers_in_progress and counts it in ops_in_progress. Each completion is marshalled to the UI
 * thread, where it removes the session, adds the results and re-enables the toolbar once the count
 * reaches zero. Cancel asks each tracked session to stop, while StopAllSearches only detaches the
 * handlers and saves the list settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Properties;
using CloudFileBrowser;
using Localization;

namespace AccountSearch
{
    internal class SearchForm : Form
    {
        /// <summary>
        /// Searches started by the current run whose completion has not yet been handled; the
        /// toolbar is re-enabled when this falls to zero or below.
        /// </summary>
        int ops_in_progress;

        /// <summary>
        /// Sessions with a search outstanding; every access in this class takes a lock on the list
        /// itself.
        /// </summary>
        List<CloudProviderSession> managers_in_progress;

        TextBox textBoxFilename;
        IContainer components;
        ResultListView listViewSearch1;
        ToolStrip toolStrip;
        ToolStripDropDownButton toolStripDropDownButtonSearch;
        ToolStripButton buttonSearch;
        ToolStripProgressBar toolStripProgressBarSearch;
        ToolStripButton toolStripButtonCancelSearch;

        public SearchForm() {
            managers_in_progress = new List<CloudProviderSession>();

            InitializeComponent();

            FormTools.SetStockFormTheme(toolStrip);

            toolStripDropDownButtonSearch.Image = FormTools.ResizeIconForToolbar("all16x16.png", 16, this, toolStripDropDownButtonSearch.Image);
            buttonSearch.Image = FormTools.ResizeIconForToolbar("lupa16x16.png", 16, this, buttonSearch.Image);
            toolStripButtonCancelSearch.Image = FormTools.ResizeIconForToolbar("cancel16x16.png", 16, this, toolStripButtonCancelSearch.Image);

            UpdateFilter();
                       
            toolStrip.BackColor = Color.Transparent;
            BackColor = Color.White;

            ApplyLocalization();

            // The filename box is created here and inserted at index 0 so it sits left of the
            // filter drop-down; textBoxFilename is only set after this point, so the KeyDown hook
            // must come after it.
            var tstb = new CloudClient.Platform.ToolStripTextBoxOwnerDraw();          
            tstb.BorderColor = Color.FromArgb(204, 232, 255); 
            toolStrip.Items.Insert(0, tstb);
            this.textBoxFilename = tstb.ToolStripTextBox;

            textBoxFilename.KeyDown += new KeyEventHandler(textBoxFilename_KeyDown);
        }

        public void ApplyLocalization() {
            buttonSearch.Text = LanguageManager.Instance().Translate("SEARCH");
            toolStripDropDownButtonSearch.Text = LanguageManager.Instance().Translate("ALL");
            toolStripButtonCancelSearch.Text = LanguageManager.Instance().Translate("CANCEL");

            listViewSearch1.LocalText();
        }
        
        /// <summary>
        /// Rebuilds the filter menu: first an "ALL" item with no Tag, then one item per account for
        /// which the factory returns a session, tagged with its Account. The null Tag of "ALL" is
        /// what makes a search cover every account.
        /// </summary>
        void UpdateFilter() {

            toolStripDropDownButtonSearch.DropDownItems.Clear();

            var tsi = new ToolStripMenuItem(LanguageManager.Instance().Translate("ALL"), Resources.Menu_Workspace);
            tsi.Click += new EventHandler(toolStripMenuItem_Click);
            toolStripDropDownButtonSearch.DropDownItems.Add(tsi);

            foreach (CloudClient.Model.Account a in ModelFacade.GetInstance().List) {
                CloudProviderSession m = CloudClient.Platform.CloudManagerFactory.GetInstance().GetManager(a.Provider, a.Name, a.DisplayName);
                if (m != null) {
                    tsi = new ToolStripMenuItem(a.DisplayName + " - " + a.Provider, m.Provider.Icon16x16);
                    tsi.Tag = a;
                    toolStripDropDownButtonSearch.DropDownItems.Add(tsi);
                    tsi.Click += new EventHandler(toolStripMenuItem_Click);
                }
            }
        }

        /// <summary>
        /// Copies the picked item's text, image and Tag onto the drop-down button;
        /// buttonSearch_Click reads the Tag (null means all accounts) and the Text to choose which
        /// accounts to search.
        /// </summary>
        void toolStripMenuItem_Click(object sender, EventArgs e) {
            ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
            toolStripDropDownButtonSearch.Text = tsi.Text;
            toolStripDropDownButtonSearch.Image = tsi.Image;
            toolStripDropDownButtonSearch.Tag = tsi.Tag;
        }

        void buttonSearch_Click(object sender, EventArgs e) {
            if (textBoxFilename.Text.Length == 0)
                return;

            listViewSearch1.Items.Clear();

            // The count of outstanding searches is reset for each run. If no account qualifies, it
            // stays at zero and the toolbar is re-enabled after the loop.
            ops_in_progress = 0;

            buttonSearch.Enabled = false;
            textBoxFilename.Enabled = false;
            toolStripDropDownButtonSearch.Enabled = false;
            toolStripProgressBarSearch.Visible = true;
            toolStripButtonCancelSearch.Visible = true;

            foreach (CloudClient.Model.Account a in ModelFacade.GetInstance().List) {
                CloudProviderSession m = CloudClient.Platform.CloudManagerFactory.GetInstance().GetManager(a.Provider, a.Name, a.DisplayName);

                if (m != null) {
                    // An account is searched when "ALL" is selected, or when the button text
                    // equals the same "DisplayName - Provider" label UpdateFilter built, e.g.
                    // "Work - Drive".
                    if (toolStripDropDownButtonSearch.Tag == null || toolStripDropDownButtonSearch.Text == a.DisplayName + " - " + a.Provider) {

                        lock (managers_in_progress) {
                            managers_in_progress.Add(m);                            
                        }
                        m.SearchCompleted += new SearchCompletedHandler(manager_SearchCompleted);
                        // The count is raised before SearchAsync starts, so a completion raised
                        // before SearchAsync returns cannot bring it to zero while later accounts
                        // are still being started.
                        Interlocked.Increment(ref ops_in_progress);
                        m.SearchAsync(textBoxFilename.Text);
                    }
                }
            }

            if (ops_in_progress <= 0) {
                toolStripButtonCancelSearch.Visible = false;
                buttonSearch.Enabled = true;
                textBoxFilename.Enabled = true;
                toolStripDropDownButtonSearch.Enabled = true;
                toolStripProgressBarSearch.Visible = false;
            }
        }

        /// <summary>
        /// May be raised off the UI thread; it re-enters itself through Invoke so the list, counter
        /// and controls are only touched on the UI thread. Exceptions are swallowed by the empty
        /// catch.
        /// </summary>
        void manager_SearchCompleted(CloudProviderSession manager, List<CloudClient.Model.ICloudItem> searchResults) {
            try {
                if (this.InvokeRequired) {
                    this.Invoke(new MethodInvoker(delegate() { manager_SearchCompleted(manager, searchResults); }));
                } else {
                    lock (managers_in_progress) {
                        managers_in_progress.Remove(manager);
                    }
                    // Unsubscribing with a new delegate instance works because delegates compare
                    // equal when target and method match.
                    manager.SearchCompleted -= new SearchCompletedHandler(manager_SearchCompleted);

                    Interlocked.Decrement(ref ops_in_progress);

                    listViewSearch1.Add(searchResults);

                    if (ops_in_progress <= 0) {

                        toolStripButtonCancelSearch.Visible = false;
                        // Restores the caption that the cancel click replaced with
                        // "CANCELLING...".
                        this.toolStripButtonCancelSearch.Text = LanguageManager.Instance().Translate("CANCEL");

                        buttonSearch.Enabled = true;
                        textBoxFilename.Enabled = true;
                        toolStripDropDownButtonSearch.Enabled = true;
                        toolStripProgressBarSearch.Visible = false;
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Enter runs the same path as the Search button; SuppressKeyPress keeps the key from
        /// reaching the text box.
        /// </summary>
        void textBoxFilename_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                buttonSearch_Click(sender, null);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        void toolStripDropDownButtonSearch_DropDownOpening(object sender, EventArgs e) {
            UpdateFilter();
        }

        /// <summary>
        /// Detaches the completion handler from every tracked session and forgets them, so later
        /// completions no longer touch the form; the searches themselves are not cancelled. The
        /// list's column settings are then saved under "SearchList".
        /// </summary>
        internal void StopAllSearches() {
            lock (managers_in_progress) {
                foreach (CloudProviderSession m in managers_in_progress)
                    m.SearchCompleted -= new SearchCompletedHandler(manager_SearchCompleted);

                managers_in_progress.Clear();
            }

            listViewSearch1.SaveSettings("SearchList");
        }

        void toolStripButtonCancelSearch_Click(object sender, EventArgs e) {
            toolStripButtonCancelSearch.Text = LanguageManager.Instance().Translate("CANCELLING") + "...";

            lock (managers_in_progress) {
                // Iterates over a copy because a completion raised synchronously on this thread
                // can re-enter the lock and remove the session while the loop runs.
                foreach (CloudProviderSession m in new List<CloudProviderSession>(managers_in_progress))
                    m.CancelSearch();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            components = new Container();
            toolStrip = new ToolStrip();
            toolStripDropDownButtonSearch = new ToolStripDropDownButton();
            buttonSearch = new ToolStripButton();
            toolStripProgressBarSearch = new ToolStripProgressBar();
            toolStripButtonCancelSearch = new ToolStripButton();
            listViewSearch1 = new ResultListView(components);
            toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new ToolStripItem[] { toolStripDropDownButtonSearch, buttonSearch, toolStripProgressBarSearch, toolStripButtonCancelSearch });
            toolStrip.Location = new Point(0, 0);
            toolStrip.Name = "toolStrip1";
            toolStrip.Padding = new Padding(10, 0, 1, 0);
            toolStrip.Size = new Size(840, 25);
            toolStrip.TabIndex = 0;
            toolStrip.Text = "toolStrip1";
            // 
            // toolStripDropDownButtonSearch
            // 
            toolStripDropDownButtonSearch.AutoToolTip = false;
            toolStripDropDownButtonSearch.Image = Resources.Menu_Workspace;
            toolStripDropDownButtonSearch.ImageTransparentColor = Color.Magenta;
            toolStripDropDownButtonSearch.Name = "toolStripDropDownButtonSearch";
            toolStripDropDownButtonSearch.Size = new Size(50, 22);
            toolStripDropDownButtonSearch.Text = "All";
            toolStripDropDownButtonSearch.DropDownOpening += new EventHandler(toolStripDropDownButtonSearch_DropDownOpening);
            // 
            // buttonSearch
            // 
            buttonSearch.Image = Resources.Menu_Search;
            buttonSearch.ImageTransparentColor = Color.Magenta;
            buttonSearch.Margin = new Padding(10, 1, 0, 2);
            buttonSearch.Name = "buttonSearch";
            buttonSearch.Size = new Size(62, 22);
            buttonSearch.Text = "Search";
            buttonSearch.Click += new EventHandler(buttonSearch_Click);
            // 
            // toolStripProgressBarSearch
            // 
            toolStripProgressBarSearch.Name = "toolStripProgressBar1";
            toolStripProgressBarSearch.Size = new Size(100, 22);
            toolStripProgressBarSearch.Style = ProgressBarStyle.Marquee;
            toolStripProgressBarSearch.Visible = false;
            // 
            // toolStripButtonCancelSearch
            // 
            toolStripButtonCancelSearch.Image = Resources.Menu_Cancel;
            toolStripButtonCancelSearch.ImageTransparentColor = Color.Magenta;
            toolStripButtonCancelSearch.Name = "toolStripButtonCancelSearch";
            toolStripButtonCancelSearch.Size = new Size(63, 22);
            toolStripButtonCancelSearch.Text = "Cancel";
            toolStripButtonCancelSearch.Visible = false;
            toolStripButtonCancelSearch.Click += new EventHandler(toolStripButtonCancelSearch_Click);
            // 
            // listViewSearch1
            // 
            listViewSearch1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listViewSearch1.BorderStyle = BorderStyle.None;
            listViewSearch1.FullRowSelect = true;
            listViewSearch1.HideSelection = false;
            listViewSearch1.Location = new Point(12, 28);
            listViewSearch1.Name = "listViewSearch1";
            listViewSearch1.ShowItemToolTips = true;
            listViewSearch1.Size = new Size(816, 435);
            listViewSearch1.TabIndex = 1;
            listViewSearch1.UseCompatibleStateImageBehavior = false;
            listViewSearch1.View = View.Details;
            // 
            // SearchForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(840, 464);
            this.Controls.Add(toolStrip);
            this.Controls.Add(listViewSearch1);
            FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormSearch";
            this.Text = "FormSearch";
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
