/*
 * A list control in virtual mode that shows the child folders and files of one current folder and
 * carries the file actions for them. ReadPage sets that folder; InsertPage copies its folder and
 * file lists under lock into _FilterParams, sorts them with _CreatorParams and sets the row count,
 * and OnRetrieveVirtualItem builds each row through ResetPage the first time it is shown and
 * caches it. The context menu, keyboard shortcuts and drag and drop all resolve the selection
 * through VisitPage and pass it to the tokenizer from DeletePage, the shared clipboard or a
 * dialog. MovePage and ForgotPage must be called before the handlers run, because most of them
 * dereference those values directly. Column widths and order are saved and restored under the
 * "FilesList" key.
 */
using System;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CloudClient;
using CloudClient.Model;
using AirExplorer.Classes;
using AirExplorer.Resolver;
using AirExplorer.Dictionaries;
using AirExplorer.Roles;
using AirExplorer.Properties;
using AirExplorer.Filter;
using System.Xml.XPath;
using System.Linq;
using AirExplorer.Items;
using System.Threading;
using AirExplorer.Annotations;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Writers;
using Renci.Schemes;
using AirExplorer.Listeners;
using AirExplorer.Expressions;
using AirExplorer.Lists;

namespace AirExplorer.Roles
{
    partial class ReaderParams : ExceptionInterpreterListener
    {
        //FILES LIST
        ColumnHeader m_ConfigParams;
        ColumnHeader m_RegParams;
        ColumnHeader _ComparatorParams;
        ColumnHeader indexerParams;
        /// <summary>
        /// Folder whose children are listed; set only by ReadPage. Null means an empty list, and
        /// ManagePage needs it non-null.
        /// </summary>
        AccountTokenList m_StubParams;
        /// <summary>
        /// One entry per row, in display order. The ListViewItem half stays null until
        /// OnRetrieveVirtualItem first asks for that row, then holds the built row; InsertPage
        /// clears and refills the whole list.
        /// </summary>
        List<KeyValuePair<PrototypeCode, ListViewItem>> _FilterParams;
        /// <summary>
        /// Row currently painted as the drop target, so EnablePage can restore its colour when the
        /// highlight moves or ends.
        /// </summary>
        ListViewItem exporterParams;
        /// <summary>
        /// Index of the sort column, 0 at start. Passed to the comparer and to the header arrow
        /// call.
        /// </summary>
        int _ValParams;
        /// <summary>
        /// Sort direction: true is ascending. OnColumnClick flips it when the same column is
        /// clicked again.
        /// </summary>
        bool pageParams;
        /// <summary>
        /// Comparer used by InsertPage to sort _FilterParams; OnColumnClick copies the column and
        /// direction into it.
        /// </summary>
        WorkerParams _CreatorParams;
        /// <summary>
        /// Icon cache for the current view mode. Rebuilt by ReadPage on a folder change and by
        /// WritePage on a mode change, and asked by ResetPage for image indices.
        /// </summary>
        MockIdentifier _CustomerParams;
        ListViewMode _DecoratorParams;
        /// <summary>
        /// Tokenizer set by MovePage and returned by DeletePage. Supplies the account password, the
        /// provider feature checks and the delete, rename and folder operations.
        /// </summary>
        DefinitionTokenizer managerParams;
        /// <summary>
        /// True when the last DragOver had bit 2 of KeyState set, which WinForms uses for the right
        /// mouse button; OnDragDrop then offers a copy/move menu.
        /// </summary>
        bool messageParams;

        UtilsBaseRole m_WriterParams;
        /// <summary>
        /// Multicast callback raised by ClonePage with the new row count. Changed only through
        /// ResolvePage and CountPage.
        /// </summary>
        TestInterpreterListener m_ProcessParams;
        /// <summary>
        /// Multicast callback raised by InvokePage when a folder is opened. Changed only through
        /// RateCreator and ConcatCreator.
        /// </summary>
        WrapperTokenizer _TestsParams;

        /// <summary>
        /// When true, names ending in ".cloudencoded2" or ".cl2" are decoded with the account
        /// password before display. Changed through CollectPage, which rebuilds the rows.
        /// </summary>
        bool m_InitializerParams = false;

        #region Methods

        /// <summary>
        /// Returns the tokenizer stored by MovePage; handlers call members on the result directly,
        /// so it must be set before the list is used.
        /// </summary>
        internal DefinitionTokenizer DeletePage()
        {
            return managerParams;
        }

        /// <summary>
        /// Stores the tokenizer and then adds its provider's plugin commands to the context menu
        /// through PublishPage, which reads the provider from the value just stored.
        /// </summary>
        internal void MovePage(DefinitionTokenizer setup)
        {
            managerParams = setup;
            PublishPage();
        }

        internal UtilsBaseRole GetPage()
        {
            return m_WriterParams;
        }

        /// <summary>
        /// Stores the role that supplies the paste and drop options and reports the connection
        /// error case in ReadPage.
        /// </summary>
        internal void ForgotPage(UtilsBaseRole task)
        {
            m_WriterParams = task;
        }

        /// <summary>
        /// Adds a handler to m_ProcessParams without a lock: it combines from a snapshot and uses
        /// CompareExchange to publish only if the field still holds that snapshot, retrying when
        /// another thread changed it in between.
        /// </summary>
        internal void ResolvePage(TestInterpreterListener value)
        {
            TestInterpreterListener current = m_ProcessParams;
            TestInterpreterListener comparand;
            do
            {
                comparand = current;
                TestInterpreterListener newValue = (TestInterpreterListener)Delegate.Combine(comparand, value);
                current = Interlocked.CompareExchange<TestInterpreterListener>(ref m_ProcessParams, newValue, comparand);

            } while ((object)current != (object)comparand);
        }

        /// <summary>
        /// Removes a handler with the same compare-and-retry loop. Delegate.Remove returns the list
        /// unchanged when the handler is not in it, so removing an absent handler is harmless.
        /// </summary>
        internal void CountPage(TestInterpreterListener def)
        {
            TestInterpreterListener current = m_ProcessParams;
            TestInterpreterListener comparand;
            do
            {
                comparand = current;
                TestInterpreterListener newValue = (TestInterpreterListener)Delegate.Remove(comparand, def);
                current = Interlocked.CompareExchange<TestInterpreterListener>(ref m_ProcessParams, newValue, comparand);

            } while ((object)current != (object)comparand);
        }

        /// <summary>
        /// Adds a folder-open handler to _TestsParams with the same compare-and-retry loop as
        /// ResolvePage.
        /// </summary>
        internal void RateCreator(WrapperTokenizer task)
        {
            WrapperTokenizer current = _TestsParams;
            WrapperTokenizer comparand;
            do
            {
                comparand = current;
                WrapperTokenizer newValue = (WrapperTokenizer)Delegate.Combine(comparand, task);
                current = Interlocked.CompareExchange<WrapperTokenizer>(ref _TestsParams, newValue, comparand);

            } while ((object)current != (object)comparand);
        }

        /// <summary>
        /// Removes a folder-open handler from _TestsParams; an absent handler leaves the list as it
        /// was.
        /// </summary>
        internal void ConcatCreator(WrapperTokenizer first)
        {
            WrapperTokenizer current = _TestsParams;
            WrapperTokenizer comparand;
            do
            {
                comparand = current;
                WrapperTokenizer newValue = (WrapperTokenizer)Delegate.Remove(comparand, first);
                current = Interlocked.CompareExchange<WrapperTokenizer>(ref _TestsParams, newValue, comparand);

            } while ((object)current != (object)comparand);
        }

        public AccountTokenList ComputePage()
        {
            return m_StubParams;
        }

        /// <summary>
        /// Shows the children of config. Only a different folder rebuilds the icon cache and clears
        /// the selection; passing the same folder again just refreshes the rows, which is how
        /// PostPage uses it. Null empties the list; a folder whose PatchMap reports true is passed
        /// to GetPage().ViewExporter and also shows no rows.
        /// </summary>
        public void ReadPage(AccountTokenList config)
        {
            if (m_StubParams != config)
            {
                // Fresh icon cache for the current mode, with DestroyPage registered so a row's
                // icon can be changed after the row was built.
                _CustomerParams = new MockIdentifier(FacadeIdentifier.PublishIndexer(_DecoratorParams));
                RuleStrategy.InitStatus(_CustomerParams.m_BroadcasterIdentifier, this);
                _CustomerParams.ManageIndexer(new TestsBaseExpression(DestroyPage));
                // The large-icon view reads LargeImageList; Details, List and SmallIcon all read
                // SmallImageList, so the cache goes to whichever one the current view uses.
                if (this.View != View.Details && this.View != View.List && this.View != View.SmallIcon)
                    this.LargeImageList = _CustomerParams.m_BroadcasterIdentifier; //Seteamos el ImageList del ListView
                else
                    this.SmallImageList = _CustomerParams.m_BroadcasterIdentifier; //Seteamos el ImageList del ListView
                // Indices from the old folder would point at unrelated rows of the new one.
                SelectedIndices.Clear();
            }

            m_StubParams = config;

            // ClonePage(0) empties the visible list and tells listeners the count is now 0.
            if (config == null)
            {
                ClonePage(0);
                return;
            }

            //This is a special case, Sky is not accessible, display connection error.
            if (m_StubParams.PatchMap())
            {
                // Error case: the folder is handed to the role for reporting and the list is shown
                // empty.
                GetPage().ViewExporter(config, null);
                ClonePage(0);
                return;
            }

            InsertPage();
        }

        internal ListViewMode RunPage()
        {
            return _DecoratorParams;
        }

        /// <summary>
        /// Switches the view mode. Medium, Large and VeryLarge all map to View.LargeIcon and differ
        /// only in the icon set chosen by PublishIndexer(value). The same mode returns at once
        /// without touching the cache.
        /// </summary>
        internal void WritePage(ListViewMode value)
        {
            if (_DecoratorParams == value)
                return;

            switch (value)
            {
                case ListViewMode.Details:
                    View = View.Details;
                    break;

                case ListViewMode.List:
                    View = View.List;
                    break;

                case ListViewMode.Small:
                    View = View.SmallIcon;
                    break;

                case ListViewMode.Medium:
                    View = View.LargeIcon;
                    break;

                case ListViewMode.Large:
                    View = View.LargeIcon;
                    break;

                case ListViewMode.VeryLarge:
                    View = View.LargeIcon;
                    break;
            }

            FacadeIdentifier.PublishIndexer(_DecoratorParams);
            FacadeIdentifier.PublishIndexer(value);

            // The icon cache is created for the new mode before _DecoratorParams changes.
            this._CustomerParams = new MockIdentifier(FacadeIdentifier.PublishIndexer(value));
            RuleStrategy.InitStatus(this._CustomerParams.m_BroadcasterIdentifier, this);
            this._CustomerParams.ManageIndexer(new TestsBaseExpression(DestroyPage));

            if (this.View != View.Details && this.View != View.List && this.View != View.SmallIcon)
                this.LargeImageList = _CustomerParams.m_BroadcasterIdentifier; //Seteamos el ImageList del ListView
            else
                this.SmallImageList = _CustomerParams.m_BroadcasterIdentifier; //Seteamos el ImageList del ListView

            // The mode is stored only after the image list has been swapped.
            _DecoratorParams = value;

            // Rebuilding drops every cached row, so rows are built again with image indices from
            // the new icon cache.
            InsertPage();
        }

        public bool ExcludePage()
        {
            return m_InitializerParams;
        }

        /// <summary>
        /// Turns name decoding on or off; only a real change rebuilds the rows, through ManagePage,
        /// so a current folder must already be set.
        /// </summary>
        public void CollectPage(bool haveinstance)
        {
            if (haveinstance != m_InitializerParams)
            {
                m_InitializerParams = haveinstance;
                ManagePage();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the row count and raises m_ProcessParams with it; callers pass 0 for an empty or
        /// failed folder and the child count otherwise.
        /// </summary>
        void ClonePage(int laststart)
        {
            this.VirtualListSize = laststart;

            if (m_ProcessParams != null)
                m_ProcessParams(laststart);
        }

        /// <summary>
        /// Rebuilds _FilterParams from the current folder. The folder and file lists are copied
        /// while both are locked, so the count given to ClonePage matches the copies; decoding and
        /// sorting then run on the copies without holding the locks. Folders are added before
        /// files, so that is the order if sorting fails. Example: 3 folders and 5 files give
        /// VirtualListSize 8 and 8 entries with null rows.
        /// </summary>
        void InsertPage()
        {
            if (m_StubParams != null && m_StubParams.DestroyMap() != null && m_StubParams.Files != null)
            {
                List<AccountTokenList> directories = null;
                List<MapperCode> files = null;

                // The folder list is locked first and the file list second.
                lock (m_StubParams.DestroyMap())
                {
                    lock (m_StubParams.Files)
                    {
                        ClonePage(m_StubParams.DestroyMap().Count + m_StubParams.Files.Count);
                        // Cached rows are thrown away here, inside the lock, before the new copies
                        // are taken.
                        _FilterParams.Clear();
                        directories = new List<AccountTokenList>(ComputePage().DestroyMap());
                        files = new List<MapperCode>(ComputePage().Files);
                    }
                }

                foreach (PrototypeCode siuo in directories)
                {
                    // Decoding needs both the decode flag and a non-empty account password; only
                    // names with the two encoded extensions are passed to VisitMap.
                    if (m_InitializerParams && !string.IsNullOrEmpty(DeletePage().Account.Password))
                    {
                        if (siuo.Name.EndsWith(".cloudencoded2") || siuo.Name.EndsWith(".cl2"))
                            siuo.VisitMap(DeletePage().Account.Password);
                    }

                    // Row left null; OnRetrieveVirtualItem builds it on first display.
                    _FilterParams.Add(new KeyValuePair<PrototypeCode, ListViewItem>(siuo, null));
                }

                foreach (PrototypeCode siui in files)
                {
                    if (m_InitializerParams && !string.IsNullOrEmpty(DeletePage().Account.Password))
                    {
                        if (siui.Name.EndsWith(".cloudencoded2") || siui.Name.EndsWith(".cl2"))
                            siui.VisitMap(DeletePage().Account.Password);
                    }

                    _FilterParams.Add(new KeyValuePair<PrototypeCode, ListViewItem>(siui, null));
                }

                //Aplico el Sort
                try
                {
                    // The comparer works on whole entries. An exception from it is ignored and the
                    // list keeps whatever order Sort had reached.
                    _FilterParams.Sort(_CreatorParams);
                }
                catch
                {
                }

                // A list with no rows has nothing to repaint.
                if (VirtualListSize > 0)
                    this.Invalidate();
            }
            else
                _FilterParams.Clear();
        }

        #endregion

        #region Public Constructor

        /// <summary>
        /// Builds the designer menu, adds the four columns, chooses the icon set, wires every menu
        /// item, sets column 0 ascending as the sort, replaces the texts with localized ones and
        /// restores the saved column layout, in that order.
        /// </summary>
        public ReaderParams()
        {
            this.FillPage();

            this.DoubleBuffered = true;

            m_ConfigParams = new System.Windows.Forms.ColumnHeader();
            m_RegParams = new System.Windows.Forms.ColumnHeader();
            _ComparatorParams = new System.Windows.Forms.ColumnHeader();
            indexerParams = new System.Windows.Forms.ColumnHeader();

            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { 
                this.m_ConfigParams, this.m_RegParams, this._ComparatorParams, this.indexerParams});

            this.m_ConfigParams.Text = "Name";
            this.m_ConfigParams.Width = 150;
            this.m_RegParams.Text = "Size";
            this.m_RegParams.Width = 110;
            this._ComparatorParams.Text = "Date";
            this._ComparatorParams.Width = 116;
            this.indexerParams.Text = "Type";
            this.indexerParams.Width = 116;

            // The designer menu becomes the list's context menu; ConnectPage is already attached
            // to its Opening event.
            this.ContextMenuStrip = this._ProducerParams;
            RuleStrategy.PrintStatus(this._ProducerParams);
            this.View = View.Details;
            // View is set to Details just above, so WritePage starts from that view.
            this.WritePage(ListViewMode.Notset);
            this.VirtualMode = true;
            this.LabelEdit = true;
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.AllowDrop = true;
            this.ShowItemToolTips = true;
            this.AllowColumnReorder = true;

            // Menu images are loaded again at 16 pixels and replace the designer resources.
            this._StatusParams.Image = RuleStrategy.InsertStatus("borrar16x16.png", 16, this, null);
            this._ResolverParams.Image = RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null);
            this._ServerParams.Image = RuleStrategy.InsertStatus("paste16x16.png", 16, this, null);
            this.adapterParams.Image = RuleStrategy.InsertStatus("cortar16x16.png", 16, this, null);
            this._StateParams.Image = RuleStrategy.InsertStatus("crearcarpeta16x16.png", 16, this, null);
            this.specificationParams.Image = RuleStrategy.InsertStatus("openinbrowser .png", 16, this, null);
            this.callbackParams.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, null);
            this.broadcasterParams.Image = RuleStrategy.InsertStatus("play16x16.png", 16, this, null);
            this._IssuerParams.Image = RuleStrategy.InsertStatus("compartir16x16.png", 16, this, null);
            this._PoolParams.Image = RuleStrategy.InsertStatus("propiedades16x16.png", 16, this, null);
            this.publisherParams.Image = RuleStrategy.InsertStatus("lupa16x16.png", 16, this, null);
            this.infoParams.Image = RuleStrategy.InsertStatus("restore16x16.png", 16, this, null);
            this.proxyParams.Image = RuleStrategy.InsertStatus("emptytrash16x16.png", 16, this, null);
            this._PolicyParams.Image = RuleStrategy.InsertStatus("openwith16x16.png", 16, this, null);


            // Each menu item runs one handler: Delete StopPage, Copy AwakePage, Paste
            // CustomizePage, Cut CalculatePage, New Folder SetPage, Open in browser FindPage,
            // Rename DisablePage, Play CreatePage, Share VerifyPage, Open StartPage, Properties
            // ReflectPage, Search PopPage, Restore PatchPage, Empty UpdatePage, Open With
            // SearchPage.
            this._StatusParams.Click += new EventHandler(StopPage);
            this._ResolverParams.Click += new EventHandler(AwakePage);
            this._ServerParams.Click += new EventHandler(CustomizePage);
            this.adapterParams.Click += new EventHandler(CalculatePage);
            this._StateParams.Click += new EventHandler(SetPage);
            this.specificationParams.Click += new EventHandler(FindPage);
            this.callbackParams.Click += new EventHandler(DisablePage);
            this.broadcasterParams.Click += new EventHandler(CreatePage);
            this._IssuerParams.Click += new EventHandler(VerifyPage);
            this.m_ReponseParams.Click += new EventHandler(StartPage);
            this._PoolParams.Click += new EventHandler(ReflectPage);
            this.publisherParams.Click += new EventHandler(PopPage);
            this.infoParams.Click += new EventHandler(PatchPage);
            this.proxyParams.Click += new EventHandler(UpdatePage);
            this._PolicyParams.Click += new EventHandler(SearchPage);
            

            // _FilterParams must exist before any call to InsertPage or OnRetrieveVirtualItem.
            _CreatorParams = new WorkerParams();
            _FilterParams = new List<KeyValuePair<PrototypeCode, ListViewItem>>();
            _ValParams = 0;
            pageParams = true;

            // Overwrites the English texts set in the designer and above with localized ones.
            CalcPage();

            this.Font = SystemFonts.IconTitleFont;
            RuleStrategy.PopStatus(this);
            // Restores widths and positions saved by FlushPage under the same key.
            ListPage("FilesList");

            // The same native call is repeated in OnEnter and OnSelectedIndexChanged.
            StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
        }

        #endregion

        #region Main Context Menu Handlers

        /// <summary>
        /// Open With: opens the first selected item with applyspec and isselection both true.
        /// </summary>
        void SearchPage(object instance, EventArgs col)
        {
            MapPage(true, true);
        }

        /// <summary>
        /// Empty Recycle Bin: acts only when the current folder is a ParamWrapperItem and passes
        /// that folder to FillGetter, the same call Delete uses for selected items.
        /// </summary>
        void UpdatePage(object spec, EventArgs selection)
        {
            if (this.ComputePage() is ParamWrapperItem)
                this.DeletePage().FillGetter(new PrototypeCode[] { this.ComputePage() });
        }

        /// <summary>
        /// Restore: only selected items that are RegistryObserverWriter are passed to GetGetter;
        /// any other selected item is skipped.
        /// </summary>
        void PatchPage(object v, EventArgs map)
        {
            foreach (PrototypeCode pCode in this.VisitPage())
            {
                if (pCode is RegistryObserverWriter)
                    this.DeletePage().GetGetter(pCode);
            }
        }

        /// <summary>
        /// Search: the target is the single selected item if it is a folder, or the current folder
        /// when nothing is selected. A file or several selected items leave the target null and
        /// nothing happens.
        /// </summary>
        void PopPage(object key, EventArgs connection)
        {
            AccountTokenList authentication = null;
            //Check if it is none the items has been selected, show selected folder properties
            if (SelectedIndices.Count != 0)
            {
                if (this.SelectedIndices.Count == 1)
                {
                    PrototypeCode item = this.Items[this.SelectedIndices[0]].Tag as PrototypeCode;
                    if (item is AccountTokenList)
                    {
                        authentication = item as AccountTokenList;
                    }
                }
            }
            else //Show current folder properties
            {
                authentication = m_StubParams;
            }

            if (authentication != null)
            {
                (ContainerStrategy.DeleteStatus(this) as ReponseObserverSchema).ConcatTest(authentication);
            }
        }

        /// <summary>
        /// Sets every column and menu text from the localized string table; Share Link and Open
        /// With get "..." appended. Safe to call again, since it only assigns texts.
        /// </summary>
        public void CalcPage()
        {
            this.m_ConfigParams.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
            this.m_RegParams.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            this._ComparatorParams.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
            this.indexerParams.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");
            this._StatusParams.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
            this._ResolverParams.Text = RuleListenerFilter.MoveTest().InterruptTest("COPY");
            this._ServerParams.Text = RuleListenerFilter.MoveTest().InterruptTest("PASTE");
            this.callbackParams.Text = RuleListenerFilter.MoveTest().InterruptTest("RENAME");
            this.adapterParams.Text = RuleListenerFilter.MoveTest().InterruptTest("CUT");
            this._StateParams.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER");
            this.specificationParams.Text = RuleListenerFilter.MoveTest().InterruptTest("OPENINBROWSER");
            this.broadcasterParams.Text = RuleListenerFilter.MoveTest().InterruptTest("PLAY");
            this._IssuerParams.Text = RuleListenerFilter.MoveTest().InterruptTest("SHARELINK") + "...";
            this.m_ReponseParams.Text = RuleListenerFilter.MoveTest().InterruptTest("OPEN");
            this._PoolParams.Text = RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES");
            this.publisherParams.Text = RuleListenerFilter.MoveTest().InterruptTest("SEARCH");
            this.proxyParams.Text = RuleListenerFilter.MoveTest().InterruptTest("EMPTYTRASH");
            this.infoParams.Text = RuleListenerFilter.MoveTest().InterruptTest("RESTORE");
            this._PolicyParams.Text = RuleListenerFilter.MoveTest().InterruptTest("OPENWITH") + "...";
        }

        /// <summary>
        /// Properties: no selection shows the current folder, several items open the multi-item
        /// dialog, one file opens the file dialog and one folder the folder dialog. Any other
        /// single item type opens nothing.
        /// </summary>
        void ReflectPage(object instance, EventArgs col)
        {
            //Check if it is none the items has been selected, show selected folder properties
            if (this.SelectedIndices.Count == 0)
            {
                RegTemplate odcMain = new RegTemplate(this.m_StubParams, null);
                odcMain.Show();
                return;
            }

            List<PrototypeCode> pCodes = this.VisitPage();

            if (pCodes.Count > 1)
            {
                PredicateAnnotationClass odcMain = new PredicateAnnotationClass(pCodes);
                odcMain.Show();
                return;
            }

            PrototypeCode item = pCodes[0];

            if (item is MapperCode)
            {
                AttributeBaseRole odcMain = new AttributeBaseRole(item as MapperCode, null);
                odcMain.Show();
                return;
            }

            if (item is AccountTokenList)
            {
                RegTemplate odcMain = new RegTemplate(item as AccountTokenList, null);
                odcMain.Show();
                return;
            }
        }

        /// <summary>
        /// Play: the first selected file is started in an external player. A configured player path
        /// from RateStub is used with fixed caching arguments; otherwise the Open-with command for
        /// the file's extension is used with %1 and %L replaced by the start path. Every exception
        /// ends in the warning box.
        /// </summary>
        void CreatePage(object setup, EventArgs map)
        {
            try
            {
                if (SelectedIndices.Count == 0)
                    return;

                string playerPath = null;
                string playerStartArgs = null;
                string playerToolsExec = null;

                // The tag is cast to MapperCode, so a selected folder gives null here and ends in
                // the catch.
                MapperCode item = this.Items[SelectedIndices[0]].Tag as MapperCode;

                string startFilePath = item.VisitBatchCreator();
                // An empty start path from the item means nothing to play.
                if (startFilePath.Length == 0)
                    return;

                playerToolsExec = FacadeIdentifier.RateStub();
                if (!string.IsNullOrEmpty(playerToolsExec)) //Use VLC if exists
                {
                    playerPath = playerToolsExec;
                    playerStartArgs = "--network-caching 10000" + " " + "--started-from-file" + " " + "\"" + startFilePath + "\"";
                }
                else
                {
                    // Example: a command of "\"C:\\App\\player.exe\" \"%1\"" becomes path
                    // C:\App\player.exe and the rest after the closing quote as arguments. An
                    // unquoted command is split at the first space after the first character.
                    string sOpenWithCommand = FacadeIdentifier.ConcatStub(FacadeIdentifier.RestartStub(item.Name));
                    sOpenWithCommand = sOpenWithCommand.Replace("%1", startFilePath);
                    sOpenWithCommand = sOpenWithCommand.Replace("%L", startFilePath);

                    if (sOpenWithCommand.StartsWith("\""))
                    {
                        playerPath = sOpenWithCommand.Substring(1, sOpenWithCommand.IndexOf('"', 1) - 1);
                        playerStartArgs = sOpenWithCommand.Substring(sOpenWithCommand.IndexOf('"', 1) + 1);
                    }
                    else
                    {
                        playerPath = sOpenWithCommand.Substring(0, sOpenWithCommand.IndexOf(' ', 1));
                        playerStartArgs = sOpenWithCommand.Substring(sOpenWithCommand.IndexOf(' ', 1) + 1);

                    }
                }

                //Script sometimes is adding the startfile argument, just add it later
                playerStartArgs = playerStartArgs.Replace("--started-from-file ", "");
                // Starts the player as a separate process; this handler does not wait for it.
                System.Diagnostics.Process.Start(playerPath, playerStartArgs);
            }
            catch //No app is associated
            {
                MessageBox.Show("Could not open default player, we recommend to install VideoLAN player", FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Open in browser: only the first selected item is opened, through FindBatchCreator.
        /// </summary>
        void FindPage(object reference, EventArgs col)
        {
            //Check if it is none the items has been selected, show selected folder properties
            if (SelectedIndices.Count == 0)
                return;

            (this.Items[SelectedIndices[0]].Tag as PrototypeCode).FindBatchCreator();
        }

        /// <summary>
        /// Share Link: all selected items go to the share dialog, which is modal and disposed when
        /// closed.
        /// </summary>
        void VerifyPage(object spec, EventArgs cfg)
        {
            //Check if it is none the items has been selected, show selected folder properties
            if (SelectedIndices.Count == 0)
                return;

            List<PrototypeCode> items = VisitPage();

            using (InvocationInterpreterListener svsDialog = new InvocationInterpreterListener())
            {
                svsDialog.FlushSpecification(items);
                svsDialog.ShowDialog();
            }
        }

        #endregion

        //CAMBIAR ICONO
        void DestroyPage(PrototypeCode v, bool isvisitor, object res)
        {
            // Linear search for the entry whose item changed. A row that was never built keeps a
            // null value and is skipped; ResetPage reads the current icon when it is built later.
            foreach (KeyValuePair<PrototypeCode, ListViewItem> fsoli in _FilterParams)
            {
                if (fsoli.Key == v)
                {
                    if (fsoli.Value != null)
                    {
                        // res must be an int image index; a different type makes this cast throw.
                        fsoli.Value.ImageIndex = (int)res;
                        // The redraw range is the single index one below the row's own, clamped at
                        // 0.
                        int lastindex = fsoli.Value.Index - 1;
                        if (lastindex < 0) lastindex = 0;
                        int firstindex = lastindex;
                        this.RedrawItems(lastindex, firstindex, true);
                    }
                    break;
                }
            }
        }

        //EditItem
        void DisablePage(object ident, EventArgs counter)
        {
            // Rename: one selected row starts in-place editing, which runs OnBeforeLabelEdit and
            // OnAfterLabelEdit; several rows open the multi-rename dialog; no selection does
            // nothing.
            if (SelectedIndices.Count == 1)
                this.Items[SelectedIndices[0]].BeginEdit();
            else if (SelectedIndices.Count > 1)
            {
                List<PrototypeCode> items = VisitPage();

                using (FormMultiRename mrsDialog = new FormMultiRename())
                {
                    mrsDialog.InitState(items);
                    mrsDialog.ShowDialog();
                }
            }
        }

        //NEWFOLDER
        public void SetPage(object ident, EventArgs token)
        {
            // New Folder: the parent is the first selected item if it is a folder, else the
            // current folder. An empty name or a cancelled dialog does nothing; a failed create
            // shows the localized error, the name and the result message if there is one.
            string newfoldername = "";

            AccountTokenList parent = m_StubParams;
            if (this.SelectedIndices.Count > 0)
            {
                PrototypeCode itemstostop = this.Items[SelectedIndices[0]].Tag as PrototypeCode;
                if (itemstostop is AccountTokenList)
                    parent = itemstostop as AccountTokenList;
            }

            if (parent == null)
                return;


            if (ProcessorWrapperItem.InterruptSpecification(RuleListenerFilter.MoveTest().ViewTest("CREATESUBFOLDERFOR", parent.Name), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDERNAME"), ref newfoldername) == System.Windows.Forms.DialogResult.OK)
            {
                if (newfoldername.Length > 0)
                {
                    ServerModelConsumer operationSucceded = DeletePage().InitAuthentication(parent, newfoldername);
                    // The result converts to bool for success; SetMock holds the error text, which
                    // may be null.
                    if (!(bool)operationSucceded)
                        System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ERRORCREATINGFOLDER") + " " + newfoldername +
                            (operationSucceded.SetMock() != null ? ":" + operationSucceded.SetMock() : ""), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// Resolves the paste target: the first selected row if it is a folder, the current folder
        /// if that row is a file or nothing is selected, and null if the selected row has no tag.
        /// </summary>
        AccountTokenList ValidatePage()
        {
            AccountTokenList itemstostop = m_StubParams;
            if (this.SelectedIndices.Count > 0)
            {
                ListViewItem lvi = this.Items[SelectedIndices[0]];
                if (lvi != null && lvi.Tag != null)
                {
                    PrototypeCode itemstostop2 = lvi.Tag as PrototypeCode;
                    if (itemstostop2 is AccountTokenList)
                        itemstostop = itemstostop2 as AccountTokenList;
                }
                else
                    return null;
            }

            return itemstostop;
        }

        /// <summary>
        /// Paste: when the sender is the list itself, as with the keyboard shortcuts, the target is
        /// always the current folder; from the menu it follows ValidatePage. RegisterAuthentication
        /// refusing the target shows the subfolder warning and stops.
        /// </summary>
        void CustomizePage(object asset, EventArgs counter)
        {
            AccountTokenList authentication = asset is ListView ? m_StubParams : ValidatePage();

            if (!DefinitionTokenizer.RegisterAuthentication(authentication))
            {
                System.Windows.Forms.MessageBox.Show(
                    RuleListenerFilter.MoveTest().InterruptTest("OPERATIONNOTALLOWED") + Environment.NewLine +
                    RuleListenerFilter.MoveTest().InterruptTest("TARGETISSUBFOLDER"),
                    RuleListenerFilter.MoveTest().InterruptTest("PASTE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The paste takes its options from the role: the two encryption flags and two further
            // values from CustomizeVal and ManageVal.
            DefinitionTokenizer.SelectAuthentication(authentication, GetPage().CustomizeVal(), GetPage().EncryptFileNames, GetPage().EncryptFolderNames, GetPage().ManageVal());
        }

        /// <summary>
        /// Returns the selected items in SelectedIndices order. Reading Items in virtual mode goes
        /// through OnRetrieveVirtualItem, and a row whose tag is not a PrototypeCode adds null.
        /// </summary>
        List<PrototypeCode> VisitPage()
        {
            List<PrototypeCode> fsis = new List<PrototypeCode>();
            foreach (int posi in this.SelectedIndices)
            {
                PrototypeCode fsi = this.Items[posi].Tag as PrototypeCode;
                fsis.Add(fsi);
            }
            return fsis;
        }

        //COPY
        void AwakePage(object def, EventArgs cust)
        {
            // Copy: the selection is put on the shared clipboard. Any exception shows the
            // localized error, and the cursor is reset in both cases.
            Cursor = Cursors.WaitCursor;

            try
            {
                List<PrototypeCode> items = VisitPage();
                StrategyDatabase.ReadParser().Copy(items);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("FILESNOTCOPIED"));
            }

            Cursor = Cursors.Default;
        }

        //CUT
        void CalculatePage(object value, EventArgs cust)
        {
            // Cut: same flow as Copy, with a fixed English error text.
            Cursor = Cursors.WaitCursor;

            try
            {
                List<PrototypeCode> items = VisitPage();
                StrategyDatabase.ReadParser().Cut(items);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Files could not be cut");
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Delete: asks first, naming the item for one row or giving the count for several; No
        /// stops. Each row is greyed to show the pending delete, all items go to FillGetter in one
        /// array and the selection is cleared.
        /// </summary>
        void StopPage(object param, EventArgs selection)
        {
            //There are not items selected
            if (SelectedIndices.Count == 0)
                return;

            String listviewitems;
            if (SelectedIndices.Count == 1)
                listviewitems = RuleListenerFilter.MoveTest().ViewTest("DELETESURE", this.Items[SelectedIndices[0]].Text);
            else
                listviewitems = RuleListenerFilter.MoveTest().ViewTest("DELETESUREITEMS", SelectedIndices.Count.ToString());

            if (System.Windows.Forms.MessageBox.Show(listviewitems, RuleListenerFilter.MoveTest().InterruptTest("DELETE"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                return;

            List<PrototypeCode> items = new List<PrototypeCode>();
            // Rows with a null tag are neither greyed nor deleted.
            foreach (int delindex in SelectedIndices) //2.0 Fast delete
            {
                ListViewItem lvi = this.Items[delindex];
                PrototypeCode fsi = (PrototypeCode)lvi.Tag;

                if (fsi != null)
                {
                    items.Add(fsi);
                    lvi.ForeColor = Color.Gray;
                }
            }

            this.DeletePage().FillGetter(items.ToArray());
            SelectedIndices.Clear();
        }

        /// <summary>
        /// Open: opens the first selected item with applyspec true, so a folder raises the folder
        /// callback.
        /// </summary>
        void StartPage(object ident, EventArgs col)
        {
            MapPage(true, false);
        }

        /// <summary>
        /// Partial refresh: sets the row count from the current folder's lists, then rebuilds.
        /// Needs a non-null current folder.
        /// </summary>
        public void ManagePage()
        {
            ClonePage(m_StubParams.DestroyMap().Count + m_StubParams.Files.Count);
            InsertPage();
        }

        /// <summary>
        /// After the handle exists, applies the native "explorer" theme and draws the sort arrow
        /// for the current column; errors from either are ignored.
        /// </summary>
        protected override void InitLayout()
        {
            base.InitLayout();

            try
            {
                StatusBaseExpression.CancelStub(this.Handle, "explorer", null);
                MessageErrorDic.EnableStub(this, this._ValParams, this.pageParams ? SortOrder.Ascending : SortOrder.Descending);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Change notification: only a change to the folder on show refreshes, and as the same
        /// folder it skips the icon cache rebuild in ReadPage.
        /// </summary>
        public void PostPage(AccountTokenList i, Object vis)
        {
            if (m_StubParams == i)
                ReadPage(i);
        }

        /// <summary>
        /// Builds the four cells Name, Size, Date and Type for one item, its icon index and its
        /// tooltip. A null item gives a blank row with four empty cells.
        /// </summary>
        ListViewItem ResetPage(PrototypeCode i)
        {
            if (i == null)
                return new ListViewItem(new string[] { "", "", "", "" });
            
            string filesize = "";
            // Files always show a size; folders only when the provider reports ShowSizeInFolders.
            if (i is MapperCode || this.DeletePage().Provider.TestBatchCreator(CloudClient.Model.CloudFeatures.ShowSizeInFolders))
                filesize = FacadeIdentifier.FillIndexer(i.Size);

            string s_date = "";
            // A folder with DateTime.MinValue has no date; any other time is converted to local
            // time and shown in the current culture's format.
            if (i.WriteMock() == DateTime.MinValue && i is AccountTokenList)
                s_date = "";
            else
            {
                DateTime time = i.WriteMock();
                time = time.ToLocalTime();
                s_date = time.ToString();
            }

            string filename = i.Name;

            // Decoding needs the decode flag, a non-empty password and an encoded extension. A
            // failed decode leaves the raw name; with decoding off InvokeMap(null) is called on
            // the item.
            if (m_InitializerParams && !string.IsNullOrEmpty(this.DeletePage().Account.Password) &&
                (filename.EndsWith(".cloudencoded2") || filename.EndsWith(".cl2")))
            {
                if (i.VisitMap(this.DeletePage().Account.Password))
                    filename = i.ConnectMap();
            }
            else
                i.InvokeMap(null);

            ListViewItem lvi = new ListViewItem(new string[] { 
                    filename,
                    filesize, 
                    s_date,
                    i is AccountTokenList ? HelperAdvisor.VisitReader().DestroyReader(".FOLDER") : HelperAdvisor.VisitReader().DestroyReader(i.Name)
                });

            lvi.Tag = i;

            // A running transfer wins over every other icon; the status value itself is the image
            // index.
            if (i.InstantiateBatchInfo() != TransferStatus.None)
            {
                lvi.ImageIndex = (int)i.InstantiateBatchInfo();
            }
            else if (i is Renci.Common.BaseCode)
            {
                // Link items take their icon by key: the name plus "AIREXPLORERLINK", with
                // ".FOLDER" before it when ReadBatchDescriptor is true.
                if ((i as Renci.Common.BaseCode).ReadBatchDescriptor())
                    lvi.ImageIndex = _CustomerParams.VisitIndexer(i.Name + ".FOLDER" + "AIREXPLORERLINK");
                else
                    lvi.ImageIndex = _CustomerParams.VisitIndexer(i.Name + "AIREXPLORERLINK");
            }
            else
            {
                // Folders and registry items whose FlushBatchCreator is true use fixed slots: 2
                // for a folder whose TestBatchDescriptor is true, otherwise 0. Every other item
                // asks the cache with a MapperCode cast.
                if (i is AccountTokenList || (i is Renci.Writers.RegistryObserverWriter && (i as Renci.Writers.RegistryObserverWriter).FlushBatchCreator()))
                {
                    if (i is AccountTokenList && (i as AccountTokenList).TestBatchDescriptor())
                        lvi.ImageIndex = 2;
                    else
                        lvi.ImageIndex = 0;
                }
                else
                    lvi.ImageIndex = _CustomerParams.AwakeIndexer(i as MapperCode);
            }

            //TOOLTIP
            string s_filetooltip;
            // Example tooltip lines: "photo.jpg", "Type: JPEG", "Size: 2 MB", "Date: ...", and one
            // more line when CalculateBatchDescriptor is not empty. The size line is left out when
            // the size cell is empty.
            s_filetooltip = filename + Environment.NewLine +
            RuleListenerFilter.MoveTest().InterruptTest("TYPE") + ": " + lvi.SubItems[3].Text;

            if (!string.IsNullOrEmpty(filesize))
                s_filetooltip += Environment.NewLine + RuleListenerFilter.MoveTest().InterruptTest("SIZE") + ": " + filesize;

            s_filetooltip += Environment.NewLine + RuleListenerFilter.MoveTest().InterruptTest("DATE") + ": " + s_date;
            if (!string.IsNullOrEmpty(i.CalculateBatchDescriptor()))
                s_filetooltip += Environment.NewLine + (i.CalculateBatchDescriptor());

            lvi.ToolTipText = s_filetooltip;

            return lvi;
        }

        /// <summary>
        /// Rows are built lazily and cached in _FilterParams. A request past the end of the cache
        /// rebuilds it first, so the index is valid again if the folder's count is unchanged.
        /// </summary>
        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs asset)
        {
            if (_FilterParams.Count <= asset.ItemIndex)
                InsertPage();

            //Save some results for improve speed
            KeyValuePair<PrototypeCode, ListViewItem> setup = _FilterParams[asset.ItemIndex];

            ListViewItem v = setup.Value;
            if (v == null)
            {
                setup = _FilterParams[asset.ItemIndex];
                PrototypeCode map = setup.Key;
                v = ResetPage(map);
                _FilterParams[asset.ItemIndex] = new KeyValuePair<PrototypeCode, ListViewItem>(map, v);
            }

            asset.Item = v;
        }

        /// <summary>
        /// Allows renaming only when the item is not a folder whose PostMap is null. Otherwise it
        /// fetches the edit box and selects from the start up to the length of the text
        /// ExcludeIndexer returns for the row text; errors from that are ignored.
        /// </summary>
        protected override void OnBeforeLabelEdit(LabelEditEventArgs config)
        {
            //If folder is shared, it cannot be renamed
            KeyValuePair<PrototypeCode, ListViewItem> active = _FilterParams[config.Item];
            // The row is read from the cache; it was built when the row was displayed for editing.
            ListViewItem lvitem = active.Value;
            PrototypeCode aux = (PrototypeCode)lvitem.Tag;
            if (aux is AccountTokenList && (aux as AccountTokenList).PostMap() == null)
                config.CancelEdit = true;
            else
            {
                IntPtr textBoxHandle = IntPtr.Zero;
                //Get TextBox handle
                textBoxHandle = StatusBaseExpression.QueryFilter(this.Handle, 0x1018 /*LVM_GETEDITCONTROL*/, 0, IntPtr.Zero);
                try
                {
                    int FileExtensionLen = FacadeIdentifier.ExcludeIndexer(lvitem.Text).Length;
                    StatusBaseExpression.QueryFilter(textBoxHandle, 0xb1/*EM_SETSEL*/, 0, (IntPtr)FileExtensionLen);
                }
                catch
                {
                }
            }
            base.OnBeforeLabelEdit(config);
        }

        /// <summary>
        /// A null Label means the edit was cancelled, and nothing is renamed. Otherwise the new
        /// name is encoded when needed, passed to DeleteGetter, and the row greyed until the folder
        /// is refreshed.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs config)
        {
            if (config.Label != null)
            {
                PrototypeCode aux = (PrototypeCode)this.Items[config.Item].Tag;
                String name = config.Label;

                //EncodedNode stores password at the end (readed at get children)
                name = SetupPage(aux, name, managerParams.Account.Password);

                DeletePage().DeleteGetter(aux, name);
                this.Items[config.Item].ForeColor = Color.Gray; //New cache does not exist
                base.OnAfterLabelEdit(config);
                return;
            }
        }

        /// <summary>
        /// Encodes a new name for an encoded item: any item ending in ".cloudencoded2" or a folder
        /// ending in ".cl2", when a password is given. Example: "notes" for a ".cl2" folder becomes
        /// Encrypt("notes-vrfy-") with '+' replaced by '_' and '/' by '-', then ".cl2" appended.
        /// Any other case returns the name unchanged.
        /// </summary>
        public static string SetupPage(PrototypeCode info, string pol, string consumer)
        {
            //If it is a encoded file, get extension to live it in the name
            if (info.Name.EndsWith(".cloudencoded2") || (info.Name.EndsWith(".cl2") && info is AccountTokenList))
            {
                if (!string.IsNullOrEmpty(consumer)) //Encoded file has a password
                {
                    string extension = info.Name.EndsWith(".cloudencoded2") ? ".cloudencoded2" : ".cl2";
                    //Store extension in the encoded name to be accessed while basic changes (move, rename, etc.)
                    pol = StringEncryption.Encrypt(pol + "-vrfy-",
                        consumer).Replace("+", "_").Replace("/", "-") + extension;
                }
            }
            return pol;
        }

        #region MyExplorer Drag & Drop Functions
        /// <summary>
        /// Starts a drag of the selected items with a data object made by the shared clipboard; a
        /// null data object means no drag starts.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs key)
        {
            if (SelectedIndices.Count <= 0)
                return;

            List<PrototypeCode> items = new List<PrototypeCode>();
            foreach (int i in SelectedIndices)
            {
                ListViewItem lvi = this.Items[i];
                items.Add(lvi.Tag as PrototypeCode);
            }

            object ido = StrategyDatabase.ReadParser().ForgotParser(items);
            if (ido != null)
                this.DoDragDrop(ido, DragDropEffects.Copy | DragDropEffects.Move);
            base.OnItemDrag(key);
        }

        /// <summary>
        /// Move is only the first guess; OnDragOver sets the real effect on every mouse move.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs res)
        {
            //AllowDrop should set to true
            res.Effect = DragDropEffects.Move;
            base.OnDragEnter(res);
        }

        /// <summary>
        /// Finds the folder under the cursor, falling back to the current folder over a file or
        /// empty space, lets CloneAuthentication pick the effect and highlights the row only when
        /// the drop is allowed on a folder row.
        /// </summary>
        protected override void OnDragOver(DragEventArgs init)
        {
            Point anchor = new Point();
            anchor.X = init.X;
            anchor.Y = init.Y;

            // Drag coordinates are in screen space and are converted to client space before the
            // hit test.
            anchor = this.PointToClient(anchor);

            ListViewItem lvi = this.GetItemAt(anchor.X, anchor.Y);

            AccountTokenList authentication = lvi != null ?
                (lvi.Tag is AccountTokenList ? (AccountTokenList)lvi.Tag : ComputePage())
                : ComputePage();

            this.messageParams = (init.KeyState & 2) == 2;

            init.Effect = DefinitionTokenizer.CloneAuthentication(init, authentication);

            //Hilite destination (authentication)
            if (init.Effect != DragDropEffects.None && lvi != null && lvi.Tag is AccountTokenList)
                    this.EnablePage(lvi);
                else
                    this.EnablePage(null);

            base.OnDragOver(init);
        }

        /// <summary>
        /// Clears the highlight and resolves the target the same way as OnDragOver. A right-button
        /// drag shows a Copy/Move menu at the drop point and drops only when an entry is chosen;
        /// otherwise the drop runs at once with the effect set during DragOver.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs instance)
        {
            EnablePage(null);
            //Check target authentication

            Point anchor = new Point();
            anchor.X = instance.X;
            anchor.Y = instance.Y;

            anchor = this.PointToClient(anchor);

            ListViewItem lvi = this.GetItemAt(anchor.X, anchor.Y);

            AccountTokenList authentication;
            if (lvi == null)
            {
                authentication = ComputePage();
                //Not this directory defined, clear folder color
                this.EnablePage(null);
            }
            else if (lvi.Tag is AccountTokenList)
                authentication = (AccountTokenList)lvi.Tag;
            else
                authentication = ComputePage();

            //Right button drag, add Context Menu
            if (this.messageParams)
            {
                ContextMenuStrip contextMenuStrip2 = new ContextMenuStrip();
                contextMenuStrip2.Items.Add(RuleListenerFilter.MoveTest().InterruptTest("COPY"),
                    RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null),
                    delegate
                    {
                        instance.Effect = DragDropEffects.Copy;
                        DefinitionTokenizer.NewAuthentication(authentication, instance, this.GetPage().CustomizeVal(), this.GetPage().EncryptFileNames, this.GetPage().EncryptFolderNames, this.GetPage().ManageVal());
                    }
                );
                contextMenuStrip2.Items.Add(RuleListenerFilter.MoveTest().InterruptTest("MOVE"),
                    RuleStrategy.InsertStatus("cortar16x16.png", 16, this, null),
                    delegate
                    {
                        instance.Effect = DragDropEffects.Move;
                        DefinitionTokenizer.NewAuthentication(authentication, instance, this.GetPage().CustomizeVal(), this.GetPage().EncryptFileNames, this.GetPage().EncryptFolderNames, this.GetPage().ManageVal());
                    }
                );
                contextMenuStrip2.Show(instance.X, instance.Y);
            }
            else
                DefinitionTokenizer.NewAuthentication(authentication, instance, this.GetPage().CustomizeVal(), this.GetPage().EncryptFileNames, this.GetPage().EncryptFolderNames, this.GetPage().ManageVal());

            base.OnDragDrop(instance);
        }

        protected override void OnDragLeave(EventArgs last)
        {
            //Not this directory defined, clear folder color
            EnablePage(null);
        }


        //Highlight DestinationFolder = Selected Folder        
        void EnablePage(ListViewItem param)
        {
            // Same row as before: nothing to repaint, which avoids a redraw on every DragOver.
            if (param == this.exporterParams)
                return;

            if (this.exporterParams != null)
            {
                // The previous target gets the normal background back before the new one is
                // painted.
                this.exporterParams.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            }

            this.exporterParams = param;

            if (this.exporterParams != null)
            {
                // The highlight colour is read each time it is applied.
                this.exporterParams.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            }
        }

        #endregion

        protected override void OnEnter(EventArgs config)
        {
            StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
            base.OnEnter(config);
        }

        protected override void OnSelectedIndexChanged(EventArgs config)
        {
            base.OnSelectedIndexChanged(config);
            StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
        }

        /// <summary>
        /// Clicking the sorted column reverses the direction; another column becomes the sort
        /// column and keeps the current direction. Example: Name ascending, click Name, then Name
        /// descending; click Size, then Size descending. The cache is rebuilt in the new order and
        /// the header arrow updated.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs value)
        {
            if (_ValParams == value.Column)
                pageParams = !pageParams;

            _ValParams = value.Column;

            //Reset sort values
            _CreatorParams.m_FacadeParams = this._ValParams;
            _CreatorParams.tagParams = pageParams;
            _FilterParams.Clear();
            InsertPage();
            MessageErrorDic.EnableStub(this, this._ValParams, pageParams ? SortOrder.Ascending : SortOrder.Descending);

            base.OnColumnClick(value);
        }

        /// <summary>
        /// Keyboard shortcuts call the same handlers as the menu, with the list as sender. Each key
        /// is checked on its own and the base handler runs afterwards.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs instance)
        {
            if (instance.KeyData == (Keys.Control | Keys.E))
            {
                MessageErrorDic.OrderStub(this);
            }

            // The second keys value is Ctrl+Insert (Insert has the value of the four keys OR'ed);
            // it triggers copy too, and Shift+Insert pastes.
            if (instance.KeyData == (Keys.Control | Keys.C) ||
                instance.KeyData == (Keys.LButton |
                    Keys.MButton | Keys.Back | Keys.Space | Keys.Control))
                AwakePage(this, instance);

            if (instance.KeyData == (Keys.Control | Keys.X))
                CalculatePage(this, instance);

            if (instance.KeyData == (Keys.Control | Keys.V) ||
                instance.KeyData == (Keys.LButton |
                    Keys.MButton | Keys.Back | Keys.Space | Keys.Shift))
                CustomizePage(this, instance);

            if (instance.KeyData == Keys.Delete)
                StopPage(this, instance);

            if (instance.KeyData == Keys.F2)
                DisablePage(this, instance);

            // LButton, MButton and Back together give Keys.Enter, so this is Alt+Enter for
            // Properties.
            if (instance.KeyData == (Keys.LButton |
                    Keys.MButton | Keys.Back | Keys.Alt))
                ReflectPage(this, null);

            // Enter opens the first selected item like the Open command.
            if (instance.KeyData == Keys.Return)
                MapPage(true, false);

            base.OnKeyDown(instance);
        }


        /// <summary>
        /// Recycle-bin menu: only Delete, Restore and Empty Recycle Bin are visible. Delete and
        /// Restore are enabled only with a selection, and plugin items, those with a Tag, are
        /// hidden.
        /// </summary>
        void OrderPage()
        {
            this._ItemParams.Visible = false;
            this._ServerParams.Visible = false;
            this._StateParams.Visible = false;
            this._ResolverParams.Visible = false;
            this.adapterParams.Visible = false;
            this._StatusParams.Visible = true;
            this.m_MockParams.Visible = false;
            this.callbackParams.Visible = false;
            this.specificationParams.Visible = false;
            this._IssuerParams.Visible = false;
            this.taskParams.Visible = false;
            this.m_ReponseParams.Visible = false;
            this._RepositoryParams.Visible = false;
            this.broadcasterParams.Visible = false;
            this.m_ConnectionParams.Visible = false;
            this._PoolParams.Visible = false;
            this.publisherParams.Visible = false;
            this.m_AccountParams.Visible = false;
            this.infoParams.Visible = true;
            this.proxyParams.Visible = true;
            this.infoParams.Enabled = SelectedIndices.Count > 0;
            this._StatusParams.Enabled = SelectedIndices.Count > 0;
            
            //Hide items from Plugins
            foreach (var obj in this.ContextMenuStrip.Items)
            {
                if (obj is ToolStripMenuItem && (obj as ToolStripMenuItem).Tag != null)
                    (obj as ToolStripMenuItem).Visible = false;
            }
        }

        /// <summary>
        /// Runs each time the context menu opens and sets every item's visibility from the current
        /// folder, the selection, the provider features and the clipboard. A recycle-bin folder
        /// gets the reduced menu from OrderPage.
        /// </summary>
        void ConnectPage(object asset, System.ComponentModel.CancelEventArgs vis)
        {
            if (this.ComputePage() is ParamWrapperItem)
            {
                OrderPage();
                return;
            }

            this.infoParams.Visible = false;
            this.proxyParams.Visible = false;

            this._StateParams.Visible = true;
            this._PoolParams.Visible = true;
            this._ServerParams.Visible = true;

            // With no selection only folder-level commands remain: New Folder, Paste, Properties
            // and Search.
            if (SelectedIndices.Count == 0)
            {
                this._ResolverParams.Visible = false;
                this.adapterParams.Visible = false;
                this._StatusParams.Visible = false;
                this.m_MockParams.Visible = false;
                this.callbackParams.Visible = false;
                this.specificationParams.Visible = false;
                this._IssuerParams.Visible = false;
                this.taskParams.Visible = false;
                this.m_ReponseParams.Visible = false;
                this._RepositoryParams.Visible = false;
                this.broadcasterParams.Visible = false;
                this.m_ConnectionParams.Visible = true;
                this._PoolParams.Visible = true;
                this.publisherParams.Visible = true;
                this.m_AccountParams.Visible = true;
                this._PolicyParams.Visible = false;
            }
            else
            {
                this._ResolverParams.Visible = true;
                this.adapterParams.Visible = true;
                this._StatusParams.Visible = true;
                this.m_MockParams.Visible = true;
                this.callbackParams.Visible = true;
                this.m_ConnectionParams.Visible = true;
                this._PoolParams.Visible = true;

                // Open in browser is shown only when the provider supports opening files in a
                // browser.
                var canWebEdit = this.DeletePage().Provider.TestBatchCreator(CloudFeatures.OpenFileInBrowser);
                this.specificationParams.Visible = canWebEdit;
                bool playable = false;
                bool shareable = false;
                this.m_ReponseParams.Visible = true;
                this._RepositoryParams.Visible = true;
                this._StatusParams.Enabled = true;
                this._IssuerParams.Visible = true;

                // The Open item borrows the first selected row's icon from whichever image list
                // the view uses; a failed lookup leaves it without an image.
                try
                {
                    if (this.View != View.Details && this.View != View.List && this.View != View.SmallIcon)
                        this.m_ReponseParams.Image = this.LargeImageList.Images[Items[SelectedIndices[0]].ImageIndex];
                    else
                        this.m_ReponseParams.Image = this.SmallImageList.Images[Items[SelectedIndices[0]].ImageIndex];
                }
                catch
                {
                    this.m_ReponseParams.Image = null;
                }

                //Create link shouldn't be visible if there are more than one items selected
                if (this.SelectedIndices.Count == 1)
                {
                    //Playable extention?
                    string ext = FacadeIdentifier.RestartStub(Items[SelectedIndices[0]].Text);

                    // The extension is tested as a substring of one concatenated list; for example
                    // ".mkv" is found. Play also needs the provider's PlayVideo feature to be
                    // visible.
                    bool playableExt = !string.IsNullOrEmpty(ext) && ".avi.mkv.mp4.flv.mpeg.mpg.mov.3gp.mp3.wma.ogg.flac.wav.ts.m2ts.m4v.m3u.m2v.mpeg1.mpeg2.mts.ogm.a52.aac.m1v.mpeg4.oma.vob.m4a.wmv.ac3.asf.mp2.mka.m4p".Contains(ext.ToLower());
                    this.broadcasterParams.Enabled = playableExt;

                    playable = playableExt ? this.DeletePage().Provider.TestBatchCreator(CloudFeatures.PlayVideo) : false;
                    this.broadcasterParams.Visible = playable;

                    shareable = this.DeletePage().Provider.TestBatchCreator(CloudFeatures.CreateSharedLink);
                    this._IssuerParams.Visible = shareable;

                    // For one selected folder, Search is shown and Open With hidden; for one file
                    // it is the other way round.
                    bool authentication = this.Items[SelectedIndices[0]].Tag is AccountTokenList;

                    this.publisherParams.Visible = authentication;
                    this.m_AccountParams.Visible = authentication;

                    this._PolicyParams.Visible = !authentication;
                }
                else
                {
                    this._PolicyParams.Visible = false;
                    this.broadcasterParams.Enabled = false;
                    this.broadcasterParams.Visible = false;
                    this.publisherParams.Visible = false;
                    this.m_AccountParams.Visible = false;
                }

                // The separator before New Folder appears only when Open in browser or Play is
                // visible.
                this._ItemParams.Visible = canWebEdit || playable;
            }

            // Paste is enabled only when the clipboard holds a file drop list or "cloudfiles"
            // data.
            if (!Clipboard.ContainsFileDropList() &&
                !Clipboard.ContainsData("cloudfiles"))
            {
                this._ServerParams.Enabled = false;
            }
            else
            {
                this._ServerParams.Enabled = true;
            }

            // Plugin items, those with a Tag, are enabled and shown by the plugin for the current
            // selection, and their text is refreshed when either output flag is set.
            foreach (object obj in _ProducerParams.Items)
            {
                if (obj is ToolStripMenuItem)
                {
                    ToolStripMenuItem mi = obj as ToolStripMenuItem;
                    if (mi.Tag != null)
                    {
                        Renci.Writers.ParameterObserverWriter item = mi.Tag as Renci.Writers.ParameterObserverWriter;
                        List<PrototypeCode> processors = VisitPage();
                        bool hasVisibleMenu, hasSendToMenu;
                        mi.Enabled = item.ResetBatchInfo(processors, out hasVisibleMenu);
                        mi.Visible = item.CollectBatchInfo(processors, out hasSendToMenu);
                        if (hasVisibleMenu || hasSendToMenu)
                            mi.Text = item.CompareMock();
                    }
                }
            }
        }

        /// <summary>
        /// Double click opens with applyspec false, so a double-clicked folder does not raise the
        /// folder callback; a file still opens.
        /// </summary>
        protected override void OnDoubleClick(EventArgs asset)
        {
            base.OnDoubleClick(asset);
            MapPage(false, false);
        }

        /// <summary>
        /// Files open in a new SerializerRequest window, shown before AwakeSpecification receives
        /// the file. Folders only raise _TestsParams when allowselection is true and a handler is
        /// attached; anything else does nothing.
        /// </summary>
        void InvokePage(PrototypeCode instance, bool allowselection, bool updaterole)
        {
            if (!(instance is MapperCode))
            {

                if (allowselection && instance is AccountTokenList && this._TestsParams != null)
                    this._TestsParams(instance as AccountTokenList, null, (ServerModelConsumer)true);

                return;
            }

            SerializerRequest oai = new SerializerRequest();
            oai.Show();
            oai.AwakeSpecification(instance as MapperCode, updaterole);
        }

        /// <summary>
        /// Follows a link item on a thread pool thread: resolves the target, finds its tokenizer
        /// and loads it. A folder that is not itself a link is opened back on the UI thread through
        /// BeginInvoke. Any exception is swallowed, so a failed link does nothing.
        /// </summary>
        void ChangePage(Renci.Common.BaseCode item)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    PrototypeCode newitem = item.ForgotBatchDescriptor();
                    if (newitem != null)
                    {
                        DefinitionTokenizer launcherAuth = PredicateCandidateProperty.PublishConfig().ChangeConfig(newitem);
                        newitem = launcherAuth != null ? launcherAuth.LoginAuthentication(newitem.OrderBatchCreator()) : null;

                        if (newitem != null && newitem is AccountTokenList && !(newitem is Renci.Common.BaseCode))
                            this.BeginInvoke(new Action(() => this.InvokePage(newitem, true, false)));
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Only the first selected item is acted on. A link item whose ReadBatchDescriptor is true
        /// is resolved in the background by ChangePage; any other item goes to InvokePage.
        /// </summary>
        void MapPage(bool applyspec, bool isselection)
        {
            List<PrototypeCode> items = VisitPage();
            PrototypeCode selected = null;

            if (items.Count > 0)
            {
                if (items[0] is Renci.Common.BaseCode)
                {
                    Renci.Common.BaseCode item = items[0] as Renci.Common.BaseCode;
                    if (item.ReadBatchDescriptor())
                    {
                        ChangePage(item);
                        return;
                    }
                    else
                        selected = (PrototypeCode)item;
                }
                else
                    selected = items[0];

                if (selected != null)
                    InvokePage(selected, applyspec, isselection);
            }
        }

        //EL ITEM DEL CUAL SE HIZO TYPING, DEBE ESTAR FOCALIZADO
        protected override void OnSearchForVirtualItem(System.Windows.Forms.SearchForVirtualItemEventArgs setup)
        {
            // Type-to-find: the first name at or after StartIndex starting with the typed text,
            // ignoring case, is chosen; otherwise the search wraps to the first match before
            // StartIndex. Example: rows beta, alpha, apple, StartIndex 2, text "b": apple does not
            // match, so it wraps to row 0. The raw Name is compared, not a decoded display name.
            int first = -1;

            int index = 0;
            foreach (KeyValuePair<PrototypeCode, ListViewItem> entry in _FilterParams)
            {
                if (index >= setup.StartIndex)
                {
                    if (entry.Key.Name.ToLower().StartsWith(setup.Text.ToLower()))
                    {
                        setup.Index = index;
                        break;
                    }
                }
                else
                {
                    if (first < 0 && entry.Key.Name.ToLower().StartsWith(setup.Text.ToLower()))
                        first = index;
                }
                index++;
            }

            //Begining search
            if (first >= 0 && setup.Index < 0)
            {
                setup.Index = first;
            }

            base.OnSearchForVirtualItem(setup);
        }

        /// <summary>
        /// ColumnReordered is raised before the new DisplayIndex values apply, so saving is
        /// deferred until after the reorder.
        /// </summary>
        protected override void OnColumnReordered(ColumnReorderedEventArgs spec)
        {
            base.OnColumnReordered(spec);
            this.BeginInvoke(new Action(ViewPage));
        }

        void ViewPage()
        {
            FlushPage("FilesList");
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs last)
        {
            base.OnColumnWidthChanged(last);
            FlushPage("FilesList");
        }

        /// <summary>
        /// Saves each column's width and display index under keys such as "FilesListColumnWidth-0"
        /// and "FilesListColumnPosition-0", then writes the settings once.
        /// </summary>
        public void FlushPage(string ident)
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(ident + "ColumnWidth-" + i.ToString(), this.Columns[i].Width);
                Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(ident + "ColumnPosition-" + i.ToString(), this.Columns[i].DisplayIndex);
            }
            Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
        }

        /// <summary>
        /// Restores saved widths; -1 marks a missing value, and only widths from 1 to 1999 are
        /// applied.
        /// </summary>
        protected void AddPage(string key)
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                int dummy = Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(key + "ColumnWidth-" + i.ToString(), -1);
                int w = dummy; //Esto es porque la _Mock da warning si hago el if estando en el getSetting
                if (dummy != -1 && w < 2000 && w > 0)
                {
                    this.Columns[i].Width = w;
                }
            }
        }

        /// <summary>
        /// Restores column order. A missing position for any column stops the restore with the
        /// default order, though widths are already applied. A clashing position is moved up to the
        /// next free one; then columns get display indices in position order, clamped to the last
        /// index. Example: saved 2,0,2,1 for columns 0 to 3 become keys 2,0,3,1, giving the order
        /// column 1, 3, 0, 2.
        /// </summary>
        public void ListPage(string setup)
        {
            AddPage(setup);
            SortedList cols = new SortedList();
            for (int i = 0; i < this.Columns.Count; i++)
            {
                int dummy = Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(setup + "ColumnPosition-" + i.ToString(), -1);
                if (dummy < 0) //Position not defined (avoid infinite loop)
                    return;
                while (cols.Contains(dummy))
                    dummy++;
                cols.Add(dummy, i);
            }
            foreach (int newindex in cols.Keys)
            {
                int oldindex = newindex;
                int di = newindex;
                if (newindex >= Columns.Count)
                    di = Columns.Count - 1;
                Columns[(int)cols[oldindex]].DisplayIndex = di;
            }
        }

        #region Plugins

        /// <summary>
        /// Adds one hidden, disabled menu item per provider plugin, tagged with the plugin;
        /// ConnectPage later decides visibility. Each is inserted at index 8, just before Delete in
        /// the designer order, so later plugins end up above earlier ones.
        /// </summary>
        void PublishPage()
        {
            List<ParameterObserverWriter> ret_val = this.DeletePage().Provider.SortBatchDescriptor();

            if (ret_val != null)
            {
                foreach (Renci.Writers.ParameterObserverWriter plugin in ret_val)
                {
                    ToolStripMenuItem i = new ToolStripMenuItem(plugin.CompareMock(), null, new EventHandler(this.TestPage));
                    i.Tag = plugin;
                    i.Image = RuleStrategy.InsertStatus(plugin.AssetMock(), 16, this, null);

                    i.Visible = false;
                    i.Enabled = false;

                    this.ContextMenuStrip.Items.Insert(8, i);
                }
            }
        }

        /// <summary>
        /// Runs the clicked plugin on the selection. A failure shows its message. A success with
        /// message text opens the properties window of the first selected item with that text, or
        /// of the current folder when nothing is selected, which returns without refreshing; every
        /// other path ends with a partial refresh.
        /// </summary>
        void TestPage(object config, EventArgs result)
        {
            ServerModelConsumer consumer = (((ToolStripMenuItem)config).Tag as ParameterObserverWriter).RunBatchInfo(VisitPage());

            if (!(bool)consumer)
                System.Windows.Forms.MessageBox.Show("Error locking file: " + consumer.SetMock(), FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            else if (!string.IsNullOrEmpty(consumer.SetMock()))
            {
                if (SelectedIndices.Count != 0)
                {
                    PrototypeCode item = this.Items[SelectedIndices[0]].Tag as PrototypeCode;
                    if (item is MapperCode)
                    {
                        AttributeBaseRole odcMain = new AttributeBaseRole(item as MapperCode, consumer.SetMock());
                        odcMain.Show();
                    }
                    else if (item is AccountTokenList)
                    {
                        RegTemplate odcMain = new RegTemplate(item as AccountTokenList, consumer.SetMock());
                        odcMain.Show();
                    }
                }
                else
                {
                    RegTemplate odcMain = new RegTemplate(m_StubParams, consumer.SetMock());
                    odcMain.Show();
                    return;
                }
            }

            //Partial refresh
            this.ManagePage();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Also disposes the designer container, which owns the context menu.
        /// </summary>
        protected override void Dispose(bool readtask)
        {
            if (readtask && m_SetterParams != null)
                m_SetterParams.Dispose();
            base.Dispose(readtask);
        }
        #endregion
    }
}
