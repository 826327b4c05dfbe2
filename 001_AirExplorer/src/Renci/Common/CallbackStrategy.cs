/*
 * Provides a search panel as a Windows Forms UserControl: a top toolbar with the search box, a
 * scope drop-down, Search and Cancel buttons and a progress bar; a second toolbar with date, type
 * and size filter drop-downs; and a result list filling the rest. The constructor builds the
 * controls in CheckAdapter, fills the scope and filter menus, then wires the search box to the
 * SearchHistory singleton. A search starts from the Search button or the Enter key in
 * InterruptAdapter. It builds a TagObserverSchema from the box text and the three filter buttons'
 * Tags, registers ComputeAdapter as its callback, starts one task per matching client, and counts
 * them in m_TaskStrategy. ComputeAdapter runs on the UI thread, passes each result to the list,
 * and restores the toolbar once the count reaches zero; RunAdapter and the Cancel button end a
 * search early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Renci.Common;
using CloudClient.Properties;
using System.Threading;
using Renci.Schemes;
using Renci.Instances;
using Renci.Consumers;
using AirExplorer.Properties;
using AirExplorer.Lists;
using System.Drawing;
using Renci.Writers;
using AirExplorer.Protocols;
using AirExplorer.Filter;
using AirExplorer.Roles;
using AirExplorer.Items;
using AirExplorer.Structs;
using AirExplorer.Listeners;

namespace Renci.Common
{
    class CallbackStrategy : UserControl
    {
        /// <summary>
        /// Number of search tasks still outstanding for the current search; InterruptAdapter resets
        /// it to 0 and increments it with Interlocked per task started, and ComputeAdapter
        /// decrements it per completion.
        /// </summary>
        int m_TaskStrategy;

        /// <summary>
        /// Search input; it is not created in CheckAdapter but taken from the ObserverBaseRole item
        /// in the constructor, so it is null until then.
        /// </summary>
        ListenerStrategy textBoxSearch;

        /// <summary>
        /// The search in progress; non-null from InterruptAdapter until the last task completes in
        /// ComputeAdapter or RunAdapter cancels it, and read by WriteAdapter and CollectAdapter in
        /// between.
        /// </summary>
        TagObserverSchema stateStrategy;
        /// <summary>
        /// Set only when the constructor receives a non-null key; its presence switches the panel
        /// into folder view, where searches go through this object instead of the configured
        /// clients and the scope button stays disabled.
        /// </summary>
        AccountTokenList specificationStrategy;

        /// <summary>
        /// Event data for ChangeWorker: Text is the search text and RegisterPolicy() returns the
        /// category string chosen in InterruptAdapter ("ALL", a provider name, "CATEGORY" or the
        /// folder's provider).
        /// </summary>
        public class ClassMapper : EventArgs
        {
            private readonly string valueMapper;

            public string Text
            {
                get { return valueMapper; }
            }
            private readonly string _WrapperMapper;

            public string RegisterPolicy()
            {
                return _WrapperMapper;
            }

            public ClassMapper(string config, string selection)
            {
                valueMapper = config;
                _WrapperMapper = selection;
            }
        }

        /// <summary>
        /// Backing delegate for ChangeWorker; InterruptAdapter copies it to a local before
        /// invoking, so a handler removed concurrently cannot leave it null between the check and
        /// the call.
        /// </summary>
        event EventHandler<ClassMapper> _ItemStrategy;

        /// <summary>
        /// Custom accessors combine and remove handlers under a lock on this instance, so adds and
        /// removes from different threads do not lose each other's updates.
        /// </summary>
        public event EventHandler<ClassMapper> ChangeWorker
        {
            add
            {
                lock (this)
                {
                    _ItemStrategy = (EventHandler<ClassMapper>)Delegate.Combine(_ItemStrategy, value);
                }
            }
            remove
            {
                lock (this)
                {
                    _ItemStrategy = (EventHandler<ClassMapper>)Delegate.Remove(_ItemStrategy, value);
                }
            }
        }

        IContainer _BroadcasterStrategy;
        ToolStrip issuerStrategy;
        ToolStripDropDownButton reponseStrategy;
        ToolStripButton repositoryStrategy;
        ToolStripProgressBar connectionStrategy;
        ToolStripButton m_PoolStrategy;

        /// <summary>
        /// Result list docked in the bottom row of the layout; cleared at the start of each search
        /// and filled through LoginStruct in ComputeAdapter.
        /// </summary>
        ConfigurationTokenizer _AccountStrategy;

        ToolStripLabel _PublisherStrategy;
        ToolStrip m_InfoStrategy;
        ToolStripDropDownButton m_ProxyStrategy;
        ToolStripDropDownButton _PolicyStrategy;
        ToolStripDropDownButton m_WorkerStrategy;
        TableLayoutPanel facadeStrategy;


        /// <summary>
        /// CheckAdapter must run first because it creates every control this constructor touches;
        /// GetAdapter must run before the folder-view loop below, which searches the scope menu it
        /// fills.
        /// </summary>
        public CallbackStrategy(AccountTokenList key = null)
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            CheckAdapter();
            issuerStrategy.Tag = AttrInstance.ToolbarAttributes.Noborder;
            FacadeIdentifier.PopStub(issuerStrategy, 32);

            FacadeIdentifier.PopStub(m_InfoStrategy, 32);

            RuleStrategy.IncludeStatus(issuerStrategy);
            RuleStrategy.IncludeStatus(m_InfoStrategy);

            // Each button image goes through RuleStrategy.InsertStatus, passing the designer image
            // for the first three buttons and null for the three filter buttons.
            reponseStrategy.Image = RuleStrategy.InsertStatus("all16x16.png", 16, this, reponseStrategy.Image);
            repositoryStrategy.Image = RuleStrategy.InsertStatus("lupa16x16.png", 16, this, repositoryStrategy.Image);
            m_PoolStrategy.Image = RuleStrategy.InsertStatus("cancel16x16.png", 16, this, m_PoolStrategy.Image);
            m_ProxyStrategy.Image = RuleStrategy.InsertStatus("searchdate16x16.png", 16, this, null);
            m_WorkerStrategy.Image = RuleStrategy.InsertStatus("searchsize16x16.png", 16, this, null);
            _PolicyStrategy.Image = RuleStrategy.InsertStatus("searchtype16x16.png", 16, this, null);

            GetAdapter();
            ViewAdapter();

            // With AutoSize off the progress bar keeps the 100x22 size set in CheckAdapter.
            connectionStrategy.AutoSize = false;

            // Clears the dark background given to the top toolbar in CheckAdapter; TestAdapter
            // later overrides the panel's own BackColor again.
            issuerStrategy.BackColor = Color.Transparent;
            BackColor = Color.White;

            FillAdapter();

            // The search box lives in this toolbar item, inserted at index 0 so it comes before
            // the folder label and the scope button.
            ObserverBaseRole observerRole = new ObserverBaseRole();
            issuerStrategy.Items.Insert(0, observerRole);

            textBoxSearch = observerRole.ViewProducer();
            textBoxSearch.DropDown += ExcludeAdapter;
            textBoxSearch.TextChanged += PublishAdapter;
            // The drop-down list is refreshed from history on every DropDown by ExcludeAdapter,
            // but the autocomplete collection below is a one-time snapshot of the history taken
            // here.
            textBoxSearch.Items.AddRange(SearchHistory.GetInstance().Items.ToArray());
            textBoxSearch.AutoCompleteMode = AutoCompleteMode.Suggest;
            textBoxSearch.AutoCompleteSource = AutoCompleteSource.CustomSource;
            AutoCompleteStringCollection coll = new AutoCompleteStringCollection();
            coll.AddRange(SearchHistory.GetInstance().Items.ToArray());
            textBoxSearch.AutoCompleteCustomSource = coll;
            // Registers ListAdapter as a callback that receives an int, which ListAdapter uses as
            // an index into the search history.
            textBoxSearch.LoginStatus(ListAdapter);
            textBoxSearch.KeyDown += ReadAdapter;

            // View folder
            if (key != null)
            {
                specificationStrategy = key;

                _PublisherStrategy.Text = specificationStrategy.Name;
                _PublisherStrategy.ToolTipText = specificationStrategy.OrderBatchCreator();
                _PublisherStrategy.Visible = true;

                foreach (ToolStripItem entry in reponseStrategy.DropDownItems)
                {
                    ToolStripMenuItem item = entry as ToolStripMenuItem;
                    // The comparison is by reference: only the scope menu item whose Tag is the
                    // very object returned by SetupMap().RevertMap() matches, and selecting it
                    // then locks the scope button.
                    if (item != null && item.Tag == (object)specificationStrategy.SetupMap().RevertMap())
                    {
                        ForgotAdapter(item, null);
                        reponseStrategy.Enabled = false;
                        break;
                    }

                }
            }

            // Runs last so its colours replace the white background and designer colours set
            // above.
            TestAdapter();
        }

        private void ListAdapter(int min_param)
        {
            // Removes the history entry at the given position; the text box's own Items list is
            // only rebuilt when its drop-down next opens.
            SearchHistory.GetInstance().RemoveAt(min_param);
        }

        /// <summary>
        /// Re-evaluates the Search button: empty text always disables it, while non-empty text
        /// enables it only when the box is enabled, which it is not during a running search, so the
        /// button stays disabled then.
        /// </summary>
        private void PublishAdapter(object instance, EventArgs map)
        {
            if (String.IsNullOrEmpty(textBoxSearch.Text))
            {
                repositoryStrategy.Enabled = false;
            }
            else if (textBoxSearch.Enabled)
            {
                repositoryStrategy.Enabled = true;
            }
        }

        private void TestAdapter()
        {
            // The panel and search box colours all come from the same
            // DicUtilsInstance.SearchIndexer().CalcIndexer() object, whose PublishException is
            // then applied to the child controls.
            BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            textBoxSearch.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            textBoxSearch.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            DicUtilsInstance.SearchIndexer().CalcIndexer().PublishException(Controls);
        }

        /// <summary>
        /// Public so the button captions can be refreshed after construction; each caption is the
        /// string returned by InterruptTest for its key, replacing the designer's "Search", "All"
        /// and "Cancel".
        /// </summary>
        public void FillAdapter()
        {
            repositoryStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("SEARCH");
            reponseStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("ALL");
            m_PoolStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");

            _AccountStrategy.WriteInvocation();
        }

        /// <summary>
        /// Fills the three filter menus with one item per enum value, each Tag holding that value;
        /// each button's own Tag starts at All, which is what InterruptAdapter passes on if the
        /// user never picks a filter.
        /// </summary>
        private void ViewAdapter()
        {
            m_ProxyStrategy.Tag = TagObserverSchema.DateRanges.All;
            m_ProxyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");

            foreach (TagObserverSchema.DateRanges range in Enum.GetValues(typeof(TagObserverSchema.DateRanges)))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(range.ToString());
                item.Tag = range;
                item.Text = TagObserverSchema.InvokeCallback(range);
                item.Click += SortAdapter;

                m_ProxyStrategy.DropDownItems.Add(item);
            }

            m_WorkerStrategy.Tag = TagObserverSchema.SizeRanges.All;
            m_WorkerStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");

            foreach (TagObserverSchema.SizeRanges range in Enum.GetValues(typeof(TagObserverSchema.SizeRanges)))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(range.ToString());
                item.Tag = range;
                item.Text = TagObserverSchema.MapCallback(range);
                item.Click += MoveAdapter;

                m_WorkerStrategy.DropDownItems.Add(item);
            }

            _PolicyStrategy.Tag = TagObserverSchema.TypeRanges.All;
            _PolicyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");

            foreach (TagObserverSchema.TypeRanges range in Enum.GetValues(typeof(TagObserverSchema.TypeRanges)))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(range.ToString());
                item.Tag = range;
                item.Text = TagObserverSchema.ChangeCallback(range);
                item.Click += DeleteAdapter;

                _PolicyStrategy.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Handles a type filter pick; afterwards _PolicyStrategy.Tag holds either an enum value
        /// or, for a custom choice, a string of extensions.
        /// </summary>
        private void DeleteAdapter(object spec, EventArgs cust)
        {
            var type = (TagObserverSchema.TypeRanges)(spec as ToolStripMenuItem).Tag;

            if ((TagObserverSchema.TypeRanges)(spec as ToolStripMenuItem).Tag == TagObserverSchema.TypeRanges.All)
            {
                _PolicyStrategy.Tag = (spec as ToolStripMenuItem).Tag;
                _PolicyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");

            }
            else if (type == TagObserverSchema.TypeRanges.Custom)
            {
                // Seeds the dialog with the previous custom extension string, if the Tag holds
                // one.
                string tag = null;
                if (_PolicyStrategy.Tag is string)
                {
                    tag = _PolicyStrategy.Tag as string;
                }

                using (FormExtensionsRangeSelect typeDialog = new FormExtensionsRangeSelect(tag))
                {

                    // On Cancel nothing is assigned, so both Tag and Text keep their previous
                    // values.
                    if (typeDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (!String.IsNullOrEmpty(typeDialog.GetExtensions()))
                        {

                            // Commas and spaces become dots and a dot is prefixed; for example
                            // "jpg, png" becomes "jpg. png", then "jpg..png", then ".jpg..png".
                            _PolicyStrategy.Tag = "." + typeDialog.GetExtensions().Replace(",", ".").Replace(" ", ".");
                            _PolicyStrategy.Text = (spec as ToolStripMenuItem).Text;
                        }
                        else
                        {

                            _PolicyStrategy.Tag = TagObserverSchema.SizeRanges.All;
                            _PolicyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");
                        }
                    }
                }
            }
            else
            {
                _PolicyStrategy.Tag = (spec as ToolStripMenuItem).Tag;
                _PolicyStrategy.Text = (spec as ToolStripMenuItem).Text;
            }

            // Called only so the Search button state is re-evaluated after the filter change.
            PublishAdapter(spec, cust);
        }

        /// <summary>
        /// Handles a size filter pick; the button Tag ends as a SizeRanges value or a two-element
        /// long?[] of minimum and maximum.
        /// </summary>
        private void MoveAdapter(object i, EventArgs ord)
        {
            var size = (TagObserverSchema.SizeRanges)(i as ToolStripMenuItem).Tag;

            // The Tag is assigned before the branches, so for Custom it already holds
            // SizeRanges.Custom if the dialog is cancelled, while Text keeps its previous value.
            m_WorkerStrategy.Tag = (i as ToolStripMenuItem).Tag;
            if ((TagObserverSchema.SizeRanges)(i as ToolStripMenuItem).Tag == TagObserverSchema.SizeRanges.All)
            {
                m_WorkerStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            }
            else if (size == TagObserverSchema.SizeRanges.Custom)
            {
                using (FormSizeRangeSelect connectionTokenList = new FormSizeRangeSelect())
                {

                    if (connectionTokenList.ShowDialog() == DialogResult.OK)
                    {
                        
                        long? min = connectionTokenList.GetMinimumSize();
                        long? max = connectionTokenList.GetMaximumSize();
                        // Leaving both bounds empty is treated as no size filter at all.
                        if (min == null && max == null)
                        {
                            m_WorkerStrategy.Tag = TagObserverSchema.SizeRanges.All;
                            m_WorkerStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
                        }
                        else
                        {
                            min = connectionTokenList.GetMinimumSize();
                            max = connectionTokenList.GetMaximumSize();
                            // One bound gives a "larger than" or "smaller than" caption via
                            // DeleteTest; two bounds give "min - max", each formatted by
                            // FacadeIdentifier.FillIndexer, e.g. min 1024 with no max uses the
                            // LARGERTHAN key with FillIndexer(1024).
                            string text =
                                max == null
                                    ? RuleListenerFilter.MoveTest().DeleteTest("LARGERTHAN", FacadeIdentifier.FillIndexer(connectionTokenList.GetMinimumSize().Value))
                                    : min == null ? RuleListenerFilter.MoveTest().DeleteTest("SMALLERTHAN", FacadeIdentifier.FillIndexer(connectionTokenList.GetMaximumSize().Value))
                                    : FacadeIdentifier.FillIndexer(connectionTokenList.GetMinimumSize().Value) + " - " + FacadeIdentifier.FillIndexer(connectionTokenList.GetMaximumSize().Value);
                            // Null entries are kept in the array, so index 0 is always the minimum
                            // and index 1 the maximum.
                            m_WorkerStrategy.Tag = new long?[] { connectionTokenList.GetMinimumSize(), connectionTokenList.GetMaximumSize() };
                            m_WorkerStrategy.Text = text;
                        }
                    }
                }
            }
            else
            {
                m_WorkerStrategy.Text = (i as ToolStripMenuItem).Text;
            }
            PublishAdapter(i, ord);
        }

        /// <summary>
        /// Handles a date filter pick; the Tag ends as a DateRanges value or a two-element
        /// DateTime?[] of start and end.
        /// </summary>
        private void SortAdapter(object value, EventArgs reg)
        {
            var range = (TagObserverSchema.DateRanges)(value as ToolStripMenuItem).Tag;
            if (range == TagObserverSchema.DateRanges.All)
            {
                m_ProxyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
                m_ProxyStrategy.Tag = (value as ToolStripMenuItem).Tag;
            }
            else if (range == TagObserverSchema.DateRanges.Custom)
            {
                DateTime? min = null;
                DateTime? max = null;
                // Seeds the dialog with the previous custom range, if one was chosen before; index
                // 0 is the start and index 1 the end.
                if (m_ProxyStrategy.Tag is DateTime?[])
                {
                    min = (m_ProxyStrategy.Tag as DateTime?[])[0];
                    max = (m_ProxyStrategy.Tag as DateTime?[])[1];
                }

                using (FormDateRangeSelect timeProperty = new FormDateRangeSelect(min, max))
                {
                    // On Cancel neither Tag nor Text changes, so an earlier custom range stays in
                    // effect.
                    if (timeProperty.ShowDialog() == DialogResult.OK)
                    {

                        min = timeProperty.SearchAdapter();
                        max = timeProperty.PopAdapter();
                        if (min == null && max == null)
                        {
                            m_ProxyStrategy.Tag = TagObserverSchema.DateRanges.All;
                            m_ProxyStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
                        }
                        else
                        {
                            min = timeProperty.SearchAdapter();
                            max = timeProperty.PopAdapter();
                            // Only a start gives an "after" caption and only an end a "before"
                            // caption; both give "start - end" using ToShortDateString, so the
                            // caption follows the current culture's date format.
                            string text =
                                max == null
                                    ? RuleListenerFilter.MoveTest().DeleteTest("AFTER", timeProperty.SearchAdapter().Value.ToShortDateString())
                                    : min == null ? RuleListenerFilter.MoveTest().DeleteTest("BEFORE", timeProperty.PopAdapter().Value.ToShortDateString())
                                    : timeProperty.SearchAdapter().Value.ToShortDateString() + " - " + timeProperty.PopAdapter().Value.ToShortDateString();
                            m_ProxyStrategy.Tag = new DateTime?[] { timeProperty.SearchAdapter(), timeProperty.PopAdapter() };
                            m_ProxyStrategy.Text = text;
                        }
                    }
                }
            }
            else
            {
                m_ProxyStrategy.Text = (value as ToolStripMenuItem).Text;
                m_ProxyStrategy.Tag = (value as ToolStripMenuItem).Tag;
            }
            PublishAdapter(value, reg);
        }

        /// <summary>
        /// Rebuilds the scope menu from scratch: an "all" item with a null Tag, one item per
        /// category with the category string as Tag, and one item per configured
        /// SerializerPredicate whose ConnectConfig result is non-null, with the config itself as
        /// Tag.
        /// </summary>
        private void GetAdapter()
        {
            // Clearing first matters because CancelAdapter calls this method each time the
            // drop-down opens, so repeated openings do not duplicate items.
            reponseStrategy.DropDownItems.Clear();

            ToolStripMenuItem item = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("ALL"), CloudClient.Properties.Resources.all16x16);
            item.Click += ForgotAdapter;
            reponseStrategy.DropDownItems.Add(item);

            List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

            foreach (string category in SchemaCandidateProperty.InitParser().Categories)
            {
                ToolStripMenuItem categoryItem = new ToolStripMenuItem(category, CloudClient.Properties.Resources.tag16x16);
                categoryItem.Tag = category;
                items.Add(categoryItem);
                categoryItem.Click += ForgotAdapter;
            }

            foreach (SerializerPredicate config in SchemaCandidateProperty.InitParser().List)
            {
                DefinitionTokenizer clientDescription = PredicateCandidateProperty.PublishConfig().ConnectConfig(config.Provider, config.Name, config.DisplayName);
                if (clientDescription != null)
                {
                    ToolStripMenuItem item2 = new ToolStripMenuItem(config.DisplayName + " - " + config.Provider, clientDescription.Provider.PublishMap());
                    item2.Tag = config;
                    items.Add(item2);
                    item2.Click += ForgotAdapter;
                }
            }

            if (items.Count > 0)
                reponseStrategy.DropDownItems.AddRange(items.ToArray());

        }

        /// <summary>
        /// Copies the chosen item's text, image and Tag onto the scope button; the Tag is what
        /// InterruptAdapter later uses to choose which clients to search.
        /// </summary>
        private void ForgotAdapter(object info, EventArgs col)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)info;
            reponseStrategy.Text = item.Text;
            reponseStrategy.Image = item.Image;
            reponseStrategy.Tag = item.Tag;
        }

        /// <summary>
        /// Starts a search; an empty box is a no-op, and otherwise the controls are locked and the
        /// progress bar and Cancel button shown until ComputeAdapter or RunAdapter restores them.
        /// </summary>
        private void InterruptAdapter(object ident, EventArgs ivk)
        {
            if (textBoxSearch.Text.Length == 0)
            {
                return;
            }
            _AccountStrategy.Items.Clear();

            m_TaskStrategy = 0;

            repositoryStrategy.Enabled = false;

            textBoxSearch.Enabled = false;
            reponseStrategy.Enabled = false;
            connectionStrategy.Visible = true;
            m_PoolStrategy.Visible = true;


            // The three filter Tags are passed as they stand, so the schema receives either enum
            // values or the custom string and array shapes built by the click handlers.
            stateStrategy = new TagObserverSchema(textBoxSearch.Text, m_ProxyStrategy.Tag, _PolicyStrategy.Tag, m_WorkerStrategy.Tag);
            // Registers ComputeAdapter for results and completions; it is unregistered with
            // QueryMap when the search finishes or is cancelled.
            stateStrategy.LoginMap(ComputeAdapter);

            String category = "ALL";
            SearchHistory.GetInstance().Add(stateStrategy.Text);
            Boolean repositoryText = false;
            if (this.specificationStrategy != null)
            {
                category = specificationStrategy.SetupMap().RevertMap().Provider;
                // Folder view runs exactly one task, queued to the thread pool so CollectAdapter's
                // Search call does not block the UI thread.
                Interlocked.Increment(ref m_TaskStrategy);
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.CollectAdapter));
            }
            else
            {

                foreach (SerializerPredicate config in SchemaCandidateProperty.InitParser().List)
                {
                    string categoryTag = reponseStrategy.Tag as string;
                    // A null scope Tag matches every config, a SerializerPredicate Tag matches
                    // only that same instance, and a string Tag matches configs whose "Category"
                    // value from FillServer equals it.
                    if (reponseStrategy.Tag == null || reponseStrategy.Tag as SerializerPredicate == config || (categoryTag != null && categoryTag == config.FillServer("Category", "")))
                    {
                        DefinitionTokenizer client = PredicateCandidateProperty.PublishConfig().EnableConfig(config);
                        if (client != null)
                        {
                            repositoryText = true;
                            // Each client that starts increments the counter before WriteGetter
                            // runs, so the count covers every task that can report completion.
                            Interlocked.Increment(ref m_TaskStrategy);
                            client.WriteGetter(stateStrategy);

                            // With a single-config scope the category becomes that config's
                            // provider; with a category scope it becomes "CATEGORY"; with no scope
                            // Tag it stays "ALL".
                            if (reponseStrategy.Tag != null)
                            {
                                if (!(reponseStrategy.Tag is string))
                                {
                                    category = config.Provider;
                                }
                                else
                                {
                                    category = "CATEGORY";
                                }
                            }
                        }
                    }
                }
                // When no client was started no completion will ever arrive, so the controls are
                // unlocked here instead of in ComputeAdapter.
                if (!repositoryText)
                {
                    repositoryStrategy.Enabled = true;

                    textBoxSearch.Enabled = true;
                    reponseStrategy.Enabled = true;
                    connectionStrategy.Visible = false;
                    m_PoolStrategy.Visible = false;
                }
            }
            // ChangeWorker is raised after every started search, including one where no client
            // matched.
            ClassMapper listArgs = new ClassMapper(stateStrategy.Text, category);
            EventHandler<ClassMapper> tmp = _ItemStrategy;
            if (tmp != null)
                tmp(this, listArgs);

        }

        /// <summary>The search toolbar is usable again.</summary>
        private void RestoreToolbar()
        {
            // Restores the caption that WriteAdapter replaced with the "cancelling" text.
            m_PoolStrategy.Visible = false;
            m_PoolStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");

            repositoryStrategy.Enabled = true;

            textBoxSearch.Enabled = true;
            // in folder view the scope button is never enabled
            reponseStrategy.Enabled = (specificationStrategy == null) ? true : false;
            connectionStrategy.Visible = false;
        }

        /// <summary>
        /// Callback from the running search, possibly on a worker thread; it re-enters itself
        /// through Invoke so the list and toolbar are only touched on the UI thread.
        /// </summary>
        private void ComputeAdapter(object first, TagObserverSchema.FactoryErrorResolver ivk)
        {
            try
            {

                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate { this.ComputeAdapter(first, ivk); });
                    return;
                }

                // Every callback, finished or not, passes ivk.EnablePolicy() to the result list.
                _AccountStrategy.LoginStruct(ivk.EnablePolicy());

                // A true ConnectPolicy() marks one task finished; with two clients the counter
                // goes 2, then 1 with no change, then 0, which restores the toolbar and ends the
                // search.
                if (ivk.ConnectPolicy())
                {

                    Interlocked.Decrement(ref m_TaskStrategy);
                    if (m_TaskStrategy <= 0)
                    {
                        RestoreToolbar();


                        // Unregistering before nulling the field means later callbacks from this
                        // schema no longer reach the panel.
                        stateStrategy.QueryMap(ComputeAdapter);
                        stateStrategy = null;
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enter in the search box starts a search exactly like the Search button, even while the
        /// button itself is disabled.
        /// </summary>
        private void ReadAdapter(object v, KeyEventArgs map)
        {
            if (map.KeyCode == Keys.Return)
            {
                InterruptAdapter(v, null);
                // Marking the key handled and suppressing it keeps the Enter press from being
                // processed further by the search box.
                map.Handled = true;
                map.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The container created in CheckAdapter is disposed only on an explicit Dispose, not from
        /// a finalizer.
        /// </summary>
        protected override void Dispose(Boolean inforeguired)
        {
            if (inforeguired && (_BroadcasterStrategy != null))
            {
                _BroadcasterStrategy.Dispose();
            }
            base.Dispose(inforeguired);
        }

        /// <summary>
        /// Runs on the scope button's DropDownOpening, so the menu reflects the current categories
        /// and configs each time it is opened.
        /// </summary>
        private void CancelAdapter(object setup, EventArgs pol)
        {
            GetAdapter();
        }

        /// <summary>
        /// Ends a running search at once: it flags the schema as cancelled, unregisters the
        /// callback so late results are ignored and restores the toolbar; m_TaskStrategy is left as
        /// is because the next InterruptAdapter resets it.
        /// </summary>
        internal void RunAdapter()
        {
            if (stateStrategy != null)
            {
                stateStrategy.Cancelled = true;
                stateStrategy.QueryMap(ComputeAdapter);
                stateStrategy = null;

                RestoreToolbar();
            }

            // These two list calls run whether or not a search was running.
            _AccountStrategy.ViewParser("SearchList");
            _AccountStrategy.CompareStruct();

        }

        /// <summary>
        /// Cancel only sets the flag and changes the caption; the controls stay locked until the
        /// tasks report completion through ComputeAdapter. The button is visible only while
        /// stateStrategy is set.
        /// </summary>
        private void WriteAdapter(object param, EventArgs cfg)
        {
            m_PoolStrategy.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCELLING") + "...";
            stateStrategy.Cancelled = true;
        }

        /// <summary>
        /// Builds and lays out all controls; the panel is a one-column table with the main toolbar
        /// in row 0, the filter toolbar in row 1 and the result list in row 2 taking the remaining
        /// height.
        /// </summary>
        void CheckAdapter()
        {
            this._BroadcasterStrategy = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CallbackStrategy));
            this.issuerStrategy = new System.Windows.Forms.ToolStrip();
            this._PublisherStrategy = new System.Windows.Forms.ToolStripLabel();
            this.reponseStrategy = new System.Windows.Forms.ToolStripDropDownButton();
            this.repositoryStrategy = new System.Windows.Forms.ToolStripButton();
            this.connectionStrategy = new System.Windows.Forms.ToolStripProgressBar();
            this.m_PoolStrategy = new System.Windows.Forms.ToolStripButton();
            this.m_InfoStrategy = new System.Windows.Forms.ToolStrip();
            this.m_ProxyStrategy = new System.Windows.Forms.ToolStripDropDownButton();
            this._PolicyStrategy = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_WorkerStrategy = new System.Windows.Forms.ToolStripDropDownButton();
            this.facadeStrategy = new System.Windows.Forms.TableLayoutPanel();
            // The result list is constructed with the component container that Dispose releases.
            this._AccountStrategy = new AirExplorer.Structs.ConfigurationTokenizer(this._BroadcasterStrategy);
            this.issuerStrategy.SuspendLayout();
            this.m_InfoStrategy.SuspendLayout();
            this.facadeStrategy.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.issuerStrategy.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
            this.issuerStrategy.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.issuerStrategy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._PublisherStrategy,
            this.reponseStrategy,
            this.repositoryStrategy,
            this.connectionStrategy,
            this.m_PoolStrategy});
            this.issuerStrategy.Location = new System.Drawing.Point(0, 0);
            this.issuerStrategy.Margin = new System.Windows.Forms.Padding(0);
            this.issuerStrategy.Name = "toolStrip1";
            this.issuerStrategy.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
            this.issuerStrategy.Size = new System.Drawing.Size(860, 25);
            this.issuerStrategy.TabIndex = 2;
            this.issuerStrategy.Text = "toolStrip1";
            // 
            // toolStripLabelFolder
            // 
            this._PublisherStrategy.Image = global::CloudClient.Properties.Resources.folder_yellow;
            this._PublisherStrategy.Name = "toolStripLabelFolder";
            this._PublisherStrategy.Size = new System.Drawing.Size(56, 22);
            this._PublisherStrategy.Text = "Folder";
            this._PublisherStrategy.Visible = false;
            // 
            // toolStripDropDownButtonSearch
            // 
            this.reponseStrategy.AutoToolTip = false;
            this.reponseStrategy.Image = global::CloudClient.Properties.Resources.all16x16;
            this.reponseStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.reponseStrategy.Name = "toolStripDropDownButtonSearch";
            this.reponseStrategy.Size = new System.Drawing.Size(50, 22);
            this.reponseStrategy.Text = "All";
            this.reponseStrategy.DropDownOpening += new System.EventHandler(this.CancelAdapter);
            // 
            // buttonSearch
            // 
            this.repositoryStrategy.Enabled = false;
            this.repositoryStrategy.Image = global::CloudClient.Properties.Resources.lupa16x16;
            this.repositoryStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.repositoryStrategy.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.repositoryStrategy.Name = "buttonSearch";
            this.repositoryStrategy.Size = new System.Drawing.Size(62, 22);
            this.repositoryStrategy.Text = "Search";
            this.repositoryStrategy.Click += new System.EventHandler(this.InterruptAdapter);
            // 
            // toolStripProgressBar1
            // 
            this.connectionStrategy.Name = "toolStripProgressBar1";
            this.connectionStrategy.Size = new System.Drawing.Size(100, 22);
            this.connectionStrategy.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // The progress bar and Cancel button stay hidden until InterruptAdapter shows them for
            // a running search.
            this.connectionStrategy.Visible = false;
            // 
            // toolStripButtonCancelSearch
            // 
            this.m_PoolStrategy.Image = global::CloudClient.Properties.Resources.cancel16x16;
            this.m_PoolStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_PoolStrategy.Name = "toolStripButtonCancelSearch";
            this.m_PoolStrategy.Size = new System.Drawing.Size(63, 22);
            this.m_PoolStrategy.Text = "Cancel";
            this.m_PoolStrategy.Visible = false;
            this.m_PoolStrategy.Click += new System.EventHandler(this.WriteAdapter);
            // 
            // toolStrip2
            // 
            this.m_InfoStrategy.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
            this.m_InfoStrategy.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_InfoStrategy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ProxyStrategy,
            this._PolicyStrategy,
            this.m_WorkerStrategy});
            this.m_InfoStrategy.Location = new System.Drawing.Point(0, 27);
            this.m_InfoStrategy.Name = "toolStrip2";
            this.m_InfoStrategy.Padding = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.m_InfoStrategy.Size = new System.Drawing.Size(860, 25);
            this.m_InfoStrategy.TabIndex = 4;
            this.m_InfoStrategy.Text = "toolStrip2";
            // 
            // toolStripDropDownButtonDate
            // 
            this.m_ProxyStrategy.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonDate.Image")));
            this.m_ProxyStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ProxyStrategy.Name = "toolStripDropDownButtonDate";
            this.m_ProxyStrategy.Size = new System.Drawing.Size(60, 22);
            this.m_ProxyStrategy.Text = "Date";
            // 
            // toolStripDropDownButtonType
            // 
            this._PolicyStrategy.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonType.Image")));
            this._PolicyStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._PolicyStrategy.Name = "toolStripDropDownButtonType";
            this._PolicyStrategy.Size = new System.Drawing.Size(60, 22);
            this._PolicyStrategy.Text = "Type";
            // 
            // toolStripDropDownButtonSize
            // 
            this.m_WorkerStrategy.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonSize.Image")));
            this.m_WorkerStrategy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_WorkerStrategy.Name = "toolStripDropDownButtonSize";
            this.m_WorkerStrategy.Size = new System.Drawing.Size(56, 22);
            this.m_WorkerStrategy.Text = "Size";
            // 
            // tableLayoutPanel1
            // 
            this.facadeStrategy.ColumnCount = 1;
            this.facadeStrategy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.facadeStrategy.Controls.Add(this._AccountStrategy, 0, 2);
            this.facadeStrategy.Controls.Add(this.issuerStrategy, 0, 0);
            this.facadeStrategy.Controls.Add(this.m_InfoStrategy, 0, 1);
            this.facadeStrategy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.facadeStrategy.Location = new System.Drawing.Point(0, 0);
            this.facadeStrategy.Name = "tableLayoutPanel1";
            this.facadeStrategy.RowCount = 3;
            this.facadeStrategy.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.facadeStrategy.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.facadeStrategy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.facadeStrategy.Size = new System.Drawing.Size(860, 464);
            this.facadeStrategy.TabIndex = 5;
            // 
            // listViewSearch1
            // 
            this._AccountStrategy.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._AccountStrategy.Dock = System.Windows.Forms.DockStyle.Fill;
            this._AccountStrategy.FullRowSelect = true;
            this._AccountStrategy.HideSelection = false;
            this._AccountStrategy.Location = new System.Drawing.Point(3, 55);
            this._AccountStrategy.Name = "listViewSearch1";
            this._AccountStrategy.ShowItemToolTips = true;
            this._AccountStrategy.Size = new System.Drawing.Size(854, 406);
            this._AccountStrategy.TabIndex = 3;
            this._AccountStrategy.UseCompatibleStateImageBehavior = false;
            this._AccountStrategy.View = System.Windows.Forms.View.Details;
            // 
            // PanelSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.facadeStrategy);
            this.Name = "PanelSearch";
            this.Size = new System.Drawing.Size(860, 464);
            this.issuerStrategy.ResumeLayout(false);
            this.issuerStrategy.PerformLayout();
            this.m_InfoStrategy.ResumeLayout(false);
            this.m_InfoStrategy.PerformLayout();
            this.facadeStrategy.ResumeLayout(false);
            this.facadeStrategy.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Rebuilds the drop-down entries from history on each opening so searches added since
        /// construction appear.
        /// </summary>
        private void ExcludeAdapter(object param, EventArgs map)
        {
            textBoxSearch.Items.Clear();
            textBoxSearch.Items.AddRange(SearchHistory.GetInstance().Items.ToArray());
        }

        /// <summary>
        /// Thread-pool callback for folder view; the state argument is unused and the schema is
        /// read from stateStrategy when the task runs.
        /// </summary>
        private void CollectAdapter(object i)
        {
            specificationStrategy.Search(stateStrategy);
        }
    }
}
