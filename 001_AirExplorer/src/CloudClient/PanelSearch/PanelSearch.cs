/*
 * Searches cloud accounts for text and lists the hits in a SearchListView on a borderless form.
 * The constructor fills the account drop-down, gets the search text box from SchemaAnnotationClass
 * and inserts it first in the toolbar. SetSearchRoot limits the search to one folder and locks the
 * drop-down. search_Click creates a SearchHandler and starts one search per chosen account, or one
 * folder search on the thread pool, counting them in _activeSearches. ResultsFound events are
 * marshalled to the UI thread; each one flagged SearchEnded lowers the count, and at zero
 * EndSearch restores the toolbar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Model;

namespace CloudClient.PanelSearch
{
    public partial class SearchPanel : Form
    {
        /// <summary>
        /// Raised only after at least one search has started, with the query text and the provider
        /// name; it is not raised when no account matched.
        /// </summary>
        public event EventHandler<SearchStartedEventArgs> OnSearchStarted;

        /// <summary>
        /// Immutable payload: the searched text, and either "ALL" or the provider of the selected
        /// account or folder.
        /// </summary>
        public class SearchStartedEventArgs : EventArgs
        {
            private readonly string _text;
            private readonly string _providerName;

            public string Text => _text;
            public string ProviderName => _providerName;

            public SearchStartedEventArgs(string text, string providerName)
            {
                _text = text;
                _providerName = providerName;
            }
        }

        /// <summary>
        /// Number of searches started by the current search_Click that have not yet reported
        /// SearchEnded; EndSearch runs when it drops to zero or below.
        /// </summary>
        int _activeSearches;
        TextBox _textBox;
        /// <summary>
        /// Handler of the running search, or null when none runs; the same instance is passed to
        /// every started search.
        /// </summary>
        SearchHandler _searchHandler;
        /// <summary>
        /// When set, searches cover only this folder and the account drop-down stays disabled after
        /// each search.
        /// </summary>
        Model.ICloudFolder _cloudFolder;

        public SearchPanel(ICloudFolder cloudFolder = null)
        {
            InitializeComponent();

            IconProvider.ToolStripRender(toolStrip1);

            toolStripDropDownButtonSearch.Image = IconProvider.GetIconFromName("all16x16.png", 16, this, toolStripDropDownButtonSearch.Image);
            buttonSearch.Image = IconProvider.GetIconFromName("lupa16x16.png", 16, this, buttonSearch.Image);
            toolStripButtonCancelSearch.Image = IconProvider.GetIconFromName("cancel16x16.png", 16, this, toolStripButtonCancelSearch.Image);
            
            LoadAccounts();
            AddFilters();

            toolStrip1.BackColor = Color.Transparent;
            this.BackColor = Color.White;

            Globalize();

            // The search text box comes from SchemaAnnotationClass and is inserted at index 0,
            // ahead of the folder label. RestartAdapter returns the TextBox whose text and Enter
            // key drive search_Click.
            var textBox = new AirExplorer.Classes.SchemaAnnotationClass();
            textBox.CallAdapter(Color.FromArgb(204, 232, 255));
            toolStrip1.Items.Insert(0, textBox);
            _textBox = textBox.RestartAdapter();
            _textBox.KeyDown += new KeyEventHandler(_textBox_KeyDown); 

            if (cloudFolder != null)
            {
                SetSearchRoot(cloudFolder);
            }
        }

        public void SetSearchRoot(ICloudFolder cloudFolder)
        {
            {
                _cloudFolder = cloudFolder;

                toolStripLabelFolder.Text = _cloudFolder.Name;
                toolStripLabelFolder.ToolTipText = _cloudFolder.FullPath;
                toolStripLabelFolder.Visible = true;

                // Selects the drop-down item whose Tag is the same object as the folder's logged
                // account; the comparison is by reference, since Tag is typed object. If no item
                // matches, the selection and the drop-down stay as they were.
                foreach (ToolStripItem item in toolStripDropDownButtonSearch.DropDownItems)
                {
                    if (item is ToolStripMenuItem && (item as ToolStripMenuItem).Tag == _cloudFolder.CloudProvider.LoggedAccount)
                    {
                        // Reuses the click handler with the item as sender, so text, image and Tag
                        // are copied exactly as on a user click.
                        toolStripMenuItemButton_Click(item, null);
                        toolStripDropDownButtonSearch.Enabled = false;
                        break;
                    }
                }
            }
        }

        public void Globalize()
        {
            buttonSearch.Text = Localization2.Localizer.GetInstance().Translate("SEARCH");
            toolStripDropDownButtonSearch.Text = Localization2.Localizer.GetInstance().Translate("ALL");
            toolStripButtonCancelSearch.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");

            listViewSearch1.UpdateLanguage();
        }

        private void LoadAccounts()
        {
            // Rebuilt each time the drop-down opens, so newly added accounts appear. The first
            // item, "ALL", has no Tag, and a null Tag on the button means every account is
            // searched.
            toolStripDropDownButtonSearch.DropDownItems.Clear();

            ToolStripMenuItem item = new ToolStripMenuItem(Localization2.Localizer.GetInstance().Translate("ALL"), Properties.Resources.all16);
            item.Click += new EventHandler(toolStripMenuItemButton_Click);
            toolStripDropDownButtonSearch.DropDownItems.Add(item);

            var accountList = ZALRIZO.AccountManager.GetInstance();
            foreach (Account account in accountList.List)
            {
                // Accounts for which the kernel returns no manager are left out of the list.
                var provider = AirExplorer.Core.Kernel.Instance.GetManager(account.Provider, account.Name);
                if (provider != null)
                {
                    // The item text "DisplayName - Provider" is the same string search_Click
                    // compares to find the selected account.
                    item = new ToolStripMenuItem(account.DisplayName + " - " + account.Provider, provider.Provider.Icon16x16);
                    item.Tag = account;
                    toolStripDropDownButtonSearch.DropDownItems.Add(item);
                    item.Click += new EventHandler(toolStripMenuItemButton_Click);
                }
            }
        }

        void toolStripMenuItemButton_Click(object sender, EventArgs e)
        {
            var clicked = (ToolStripMenuItem)sender;
            // The button's Tag holds the chosen Account, or null for "ALL", and search_Click reads
            // it.
            toolStripDropDownButtonSearch.Text = clicked.Text;
            toolStripDropDownButtonSearch.Image = clicked.Image;
            toolStripDropDownButtonSearch.Tag = clicked.Tag;
        }

        void search_Click(object sender, EventArgs e)
        {
            // Empty text does nothing; whitespace is not trimmed, so a single space still starts a
            // search.
            if (_textBox.Text.Length == 0)
            {
                return;
            }

            // Clears old results and the counter, then disables the inputs so no second search can
            // start while this one runs.
            listViewSearch1.Items.Clear();
            _activeSearches = 0;

            buttonSearch.Enabled = false;
            _textBox.Enabled = false;
            toolStripDropDownButtonSearch.Enabled = false;
            toolStripProgressBar1.Visible = true;
            toolStripButtonCancelSearch.Visible = true;

            // The handler carries the text plus the Tags of the date, type and size drop-downs.
            _searchHandler = new SearchHandler(_textBox.Text, toolStripDropDownButtonDate.Tag, toolStripDropDownButtonType.Tag, toolStripDropDownButtonSize.Tag);

            _searchHandler.ResultsFound += new EventHandler<SearchHandler.ItemsListEventArgs>(searchHandler_ResultsFound);

            string providerName = "ALL";
            bool started = false;

            if (_cloudFolder == null)
            {
                var accountList = ZALRIZO.AccountManager.GetInstance();
                foreach (Account account in accountList.List)
                {
                    var provider = AirExplorer.Core.Kernel.Instance.GetManager(account.Provider, account.Name);
                    if (provider != null)
                    {
                        // With a null Tag every account with a manager is searched. Otherwise only
                        // accounts whose "DisplayName - Provider" text equals the button text are
                        // searched.
                        if (toolStripDropDownButtonSearch.Tag == null || toolStripDropDownButtonSearch.Text == account.DisplayName + " - " + account.Provider)
                        {
                            // The counter rises before the search starts, so every SearchEnded
                            // decrement has a matching increment.
                            Interlocked.Increment(ref _activeSearches);
                            started = true;
                            provider.Search(_searchHandler);

                            if (toolStripDropDownButtonSearch.Tag != null)
                            {
                                providerName = account.Provider;
                            }
                        }
                    }
                }
            }
            else
            {
                // Folder mode: a single search runs on a thread pool thread, and the provider name
                // comes from the folder's logged account.
                providerName = _cloudFolder.CloudProvider.LoggedAccount.Provider;
                Interlocked.Increment(ref _activeSearches);
                ThreadPool.QueueUserWorkItem(new WaitCallback
                (
                    delegate
                    {
                        _cloudFolder.Search(_searchHandler);
                    }
                ));
                started = true;

            }
            // When nothing started, the toolbar is restored at once and OnSearchStarted is not
            // raised.
            if (!started)
            {
                EndSearch();
                return;
            }
            OnSearchStarted?.Invoke(this, new SearchStartedEventArgs(_searchHandler.Text, providerName));
        }

        /// <summary>The toolbar is usable again and the handler is released.</summary>
        private void EndSearch()
        {
            toolStripButtonCancelSearch.Visible = false;
            // The label is reset because toolStripButtonCancelSearch_Click changes it to
            // "CANCELLING...".
            toolStripButtonCancelSearch.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            buttonSearch.Enabled = true;
            _textBox.Enabled = true;
            toolStripDropDownButtonSearch.Enabled = _cloudFolder == null;
            toolStripProgressBar1.Visible = false;
            // A newly built delegate removes the subscription because delegate equality compares
            // target and method.
            _searchHandler.ResultsFound -= new EventHandler<SearchHandler.ItemsListEventArgs>(searchHandler_ResultsFound);
            _searchHandler = null;
        }

        void searchHandler_ResultsFound(object sender, SearchHandler.ItemsListEventArgs e)
        {
            // Any exception, including one from Invoke while the form is closing, is swallowed, so
            // that batch of results is dropped.
            try
            {
                // Results arrive on provider or pool threads; Invoke reruns this method on the UI
                // thread and blocks the caller until the items are added.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate { searchHandler_ResultsFound(sender, e); }));
                    return;
                }
                else
                {
                    listViewSearch1.AddItems(e.CloudItems);

                    // Only events flagged SearchEnded count down. With two accounts searched,
                    // EndSearch runs after the second such event.
                    if (e.SearchEnded)
                    {
                        Interlocked.Decrement(ref _activeSearches);
                        if (_activeSearches <= 0)
                        {
                            EndSearch();
                        }
                    }
                }
            }
            catch
            {
                //eats cross calling thread with blocking forms
            }
        }

        void _textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts the search; Handled and SuppressKeyPress keep the key from being
            // processed further by the text box.
            if (e.KeyCode == Keys.Return)
            {
                search_Click(sender, null);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
       
        void dropDownBtn_DropDownOpening(object sender, EventArgs e)
        {
            LoadAccounts();
        }

        /// <summary>
        /// Flags the handler as cancelled and detaches it, so late results no longer reach this
        /// form, but does not restore the toolbar. The list's column layout is saved under
        /// "SearchList".
        /// </summary>
        internal void StopSearch()
        {
            if (_searchHandler != null)
            {
                _searchHandler.Cancelled = true;
                _searchHandler.ResultsFound -= new EventHandler<SearchHandler.ItemsListEventArgs>(searchHandler_ResultsFound);
                _searchHandler = null;
            }
            listViewSearch1.SaveColumnLayout("SearchList");
        }

        private void toolStripButtonCancelSearch_Click(object sender, EventArgs e)
        {
            // Only sets the flag and shows "CANCELLING..."; EndSearch restores the toolbar once
            // the searches report SearchEnded.
            toolStripButtonCancelSearch.Text = Localization2.Localizer.GetInstance().Translate("CANCELLING") + "...";
            _searchHandler.Cancelled = true;
        }

    }
}
