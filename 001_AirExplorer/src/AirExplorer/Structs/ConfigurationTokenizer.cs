/*
 * Shows cloud files and folders in a details-mode list view, and each row's Tag holds the
 * PrototypeCode it displays. LoginStruct turns items into rows through PrepareStruct and fills six
 * columns. The Folder cell of each row is filled lazily through the configTokenizer path cache,
 * QueryStruct and a background lookup in RestartStruct. Context menu entries and keyboard
 * shortcuts run the same handlers for open, copy, cut, rename, delete, play and properties. Those
 * handlers pass the selected items to DefinitionTokenizer instances or other helpers. Delete,
 * rename and lookup results can arrive on worker threads, so the callbacks marshal to the UI
 * thread with Invoke before touching rows.
 */
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using CloudClient;
using CloudClient.Model;
using CloudClient.Properties;
using Renci.Common;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AirExplorer.Structs
{
    /// <summary>
    /// The items
    /// </summary>
    internal class ConfigurationTokenizer : CollectionDatabase
    {
        /// <summary>
        /// View mode passed to FacadeIdentifier.PublishIndexer when PushStruct builds the row image
        /// list; the main constructor sets it to Details before that call.
        /// </summary>
        private ListViewMode _ExceptionTokenizer;

        /// <summary>
        /// The item num
        /// </summary>
        private MockIdentifier attrTokenizer;
        /// <summary>
        /// The current descending
        /// </summary>
        private Boolean _PrinterTokenizer;

        /// <summary>
        /// The accounts watching
        /// </summary>
        private Dictionary<String, AccountTokenList> configTokenizer;

        /// <summary>
        /// Requests form already created for downloads
        /// </summary>
        private List<DefinitionTokenizer> parserTokenizer;

        /// <summary>
        /// The item sorder
        /// </summary>
        private OrderUtilsInstance m_EventTokenizer;
        /// <summary>
        /// The loading counter
        /// </summary>
        private int m_ConsumerTokenizer;

        /// <summary>
        /// The m column header name
        /// </summary>
        private ColumnHeader m_MerchantTokenizer;
        /// <summary>
        /// The m column header size
        /// </summary>
        private ColumnHeader getterTokenizer;
        /// <summary>
        /// The m column header date
        /// </summary>
        private ColumnHeader m_AuthenticationTokenizer;
        /// <summary>
        /// The m column header path
        /// </summary>
        private ColumnHeader invocationTokenizer;
        /// <summary>
        /// The m column header path
        /// </summary>
        private ColumnHeader structTokenizer;
        /// <summary>
        /// The m column header path
        /// </summary>
        private ColumnHeader _ReaderTokenizer;
        /// <summary>
        /// The m container
        /// </summary>
        private IContainer _RegTokenizer;
        /// <summary>
        /// The m context menu strip
        /// </summary>
        private ContextMenuStrip m_ComparatorTokenizer;
        /// <summary>
        /// The m toolstrip menu item view
        /// </summary>
        private ToolStripMenuItem m_IndexerTokenizer;
        /// <summary>
        /// The m toolstrip menu item copy
        /// </summary>
        private ToolStripMenuItem _StubTokenizer;
        /// <summary>
        /// The m toolstrip menu item paste
        /// </summary>
        private ToolStripMenuItem _FilterTokenizer;
        /// <summary>
        /// The m toolstrip menu item delete
        /// </summary>
        private ToolStripSeparator _ExporterTokenizer;
        /// <summary>
        /// The m toolstrip menu item rename
        /// </summary>
        private ToolStripMenuItem _ValTokenizer;
        /// <summary>
        /// The m toolstrip menu item play
        /// </summary>
        private ToolStripMenuItem pageTokenizer;
        /// <summary>
        /// The m toolstrip menu item properties
        /// </summary>
        private ToolStripSeparator _CreatorTokenizer;
        /// <summary>
        /// The m toolstrip menu item web browser
        /// </summary>
        private ToolStripMenuItem _CustomerTokenizer;
        /// <summary>
        /// The m toolstrip menu item file location
        /// </summary>
        private ToolStripMenuItem _DecoratorTokenizer;
        /// <summary>
        /// The m toolstrip menu item separator
        /// </summary>
        private ToolStripSeparator _ManagerTokenizer;
        /// <summary>
        /// The m toolstrip menu item play video
        /// </summary>
        private ToolStripMenuItem m_MessageTokenizer;
        /// <summary>
        /// The m toolstrip menu item cut
        /// </summary>
        private ToolStripMenuItem writerTokenizer;
        /// <summary>
        /// The m toolstrip menu item open
        /// </summary>
        private ToolStripMenuItem m_ProcessTokenizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTokenizer"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ConfigurationTokenizer(IContainer item)
        {
            // Required for Windows.Forms Class Composition Designer support
            item.Add(this);
            // CallStruct must run first because it creates the context menu and all its entries,
            // which the lines below wire up and give images; touching those fields before it would
            // hit null.
            CallStruct();

            // Double buffering reduces flicker from the owner drawing done in OnDrawSubItem.
            this.DoubleBuffered = true;

            // Six headers are created here; the assignments further down give each its caption and
            // width.
            m_MerchantTokenizer = new ColumnHeader();
            getterTokenizer = new ColumnHeader();
            m_AuthenticationTokenizer = new ColumnHeader();
            invocationTokenizer = new ColumnHeader();
            structTokenizer = new ColumnHeader();
            _ReaderTokenizer = new ColumnHeader();

            // The add order fixes the column indices used elsewhere: 0 Name, 1 Size, 2 Date, 3
            // Type, 4 Cloud, 5 Folder. PrepareStruct fills sub-items in this order, OnDrawSubItem
            // draws an icon in column 4, and the pending-folder logic reads SubItems[5], so
            // reordering here breaks all three.
            this.Columns.AddRange(new ColumnHeader[] { this.m_MerchantTokenizer, this.getterTokenizer, this.m_AuthenticationTokenizer, this._ReaderTokenizer, this.structTokenizer, this.invocationTokenizer });
            this.View = View.Details;

            // Default English captions; WriteInvocation later replaces them with text looked up by
            // key.
            m_MerchantTokenizer.Text = "Name";
            m_MerchantTokenizer.Width = 150;

            getterTokenizer.Text = "Size";
            getterTokenizer.Width = 110;

            m_AuthenticationTokenizer.Text = "Date";
            m_AuthenticationTokenizer.Width = 116;

            invocationTokenizer.Text = "Folder";
            invocationTokenizer.Width = 116;

            structTokenizer.Text = "Cloud";
            structTokenizer.Width = 116;

            _ReaderTokenizer.Text = "Type";
            _ReaderTokenizer.Width = 116;

            // HideSelection false keeps selected rows highlighted when focus leaves, FullRowSelect
            // lets any cell select the row, and LabelEdit enables the in-place rename that
            // finishes in OnAfterLabelEdit.
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.LabelEdit = true;
            this._ExceptionTokenizer = ListViewMode.Details;
            // OwnerDraw must be on for OnDrawItem, OnDrawSubItem and OnDrawColumnHeader to be
            // raised.
            this.OwnerDraw = true;
            // The sorter reads its column and direction fields, which OnColumnClick sets before
            // each call to Sort.
            this.m_EventTokenizer = new OrderUtilsInstance();
            this.ListViewItemSorter = m_EventTokenizer;
            // The menu's Opening event, wired to AssetStruct in CallStruct, decides which entries
            // appear for the current selection.
            this.ContextMenuStrip = m_ComparatorTokenizer;

            // Menu entries share their handlers with OnKeyDown, so a shortcut and a click run the
            // same code.
            this._StubTokenizer.Click += new EventHandler(ConcatStruct);
            this.m_IndexerTokenizer.Click += new EventHandler(RateStruct);
            this._ValTokenizer.Click += new EventHandler(ResolveInvocation);
            this.pageTokenizer.Click += new EventHandler(CollectInvocation);
            this._CustomerTokenizer.Click += new EventHandler(ExcludeInvocation);
            this._DecoratorTokenizer.Click += new EventHandler(CheckInvocation);
            this.m_MessageTokenizer.Click += new EventHandler(LogoutStruct);
            this.writerTokenizer.Click += new EventHandler(RunInvocation);
            this.m_ProcessTokenizer.Click += new EventHandler(CancelInvocation);

            // Images go through RuleStrategy.InsertStatus at size 16, which also receives each
            // entry's current designer image; the play entry passes null because CallStruct gives
            // it no image.
            RuleStrategy.PrintStatus(this.m_ComparatorTokenizer);
            _StubTokenizer.Image = RuleStrategy.InsertStatus("copiar16x16.png", 16, this, _StubTokenizer.Image);
            m_IndexerTokenizer.Image = RuleStrategy.InsertStatus("cortar16x16.png", 16, this, m_IndexerTokenizer.Image);
            _ValTokenizer.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, _ValTokenizer.Image);
            pageTokenizer.Image = RuleStrategy.InsertStatus("borrar16x16.png", 16, this, pageTokenizer.Image);
            _CustomerTokenizer.Image = RuleStrategy.InsertStatus("openinbrowser .png", 16, this, _CustomerTokenizer.Image);
            _DecoratorTokenizer.Image = RuleStrategy.InsertStatus("explorar32x32.png", 16, this, _DecoratorTokenizer.Image);
            m_ProcessTokenizer.Image = RuleStrategy.InsertStatus("propiedades16x16.png", 16, this, m_ProcessTokenizer.Image);
            m_MessageTokenizer.Image = RuleStrategy.InsertStatus("play16x16.png", 16, this, null);

            // Both collections must exist before any row is built: PrepareStruct reads
            // configTokenizer, and InstantiateStruct adds to parserTokenizer.
            this.parserTokenizer = new List<DefinitionTokenizer>();
            this.configTokenizer = new Dictionary<String, AccountTokenList>();

            RuleStrategy.PopStatus(this);
            MoveParser("SearchList");

            // PushStruct runs after View is set to Details, so the image list is placed in
            // SmallImageList.
            PushStruct();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTokenizer"/> class.
        /// </summary>
        public ConfigurationTokenizer()
        {
            // Builds only the designer components. The columns, sorter, image list, menu handlers
            // and both collections are set up only by the other constructor.
            CallStruct();
        }

        /// <summary>
        /// Cancels the invocation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CancelInvocation(Object spec, EventArgs connection)
        {
            // Shows a properties window for the first selected row. Files (MapperCode) get an
            // AttributeBaseRole form, folders (AccountTokenList) get a RegTemplate form, and any
            // other Tag type does nothing. This handler is reached from the menu and from
            // Alt+Enter.
            if (SelectedIndices.Count == 0)
                return;

            PrototypeCode a = Items[SelectedIndices[0]].Tag as PrototypeCode;

            if (a is MapperCode)
            {
                // Both forms are opened with Show rather than ShowDialog, so the handler returns
                // at once and several windows can be open together.
                AttributeBaseRole t = new AttributeBaseRole(a as MapperCode, null);
                t.Show();
            }
            else if (a is AccountTokenList)
            {
                RegTemplate u = new RegTemplate(a as AccountTokenList, null);
                u.Show();

            }
        }

        /// <summary>
        /// Runs the invocation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RunInvocation(Object value, EventArgs b)
        {
            // Default action for Enter and double-click on the first selected row. A file is
            // handed to a new SerializerRequest window; anything else goes to CheckInvocation with
            // the same arguments to open it as a folder.
            if (SelectedIndices.Count == 0)
                return;

            PrototypeCode code = Items[SelectedIndices[0]].Tag as PrototypeCode;

            if (code is MapperCode)
            {
                // The window is shown before AwakeSpecification is called with the file and false.
                SerializerRequest request = new SerializerRequest();
                request.Show();
                request.AwakeSpecification(code as MapperCode, false);
            }
            else
                CheckInvocation(value, b);
        }

        /// <summary>
        /// Deals the column headers.
        /// </summary>
        public void WriteInvocation()
        {
            // Each caption is looked up by key through
            // RuleListenerFilter.MoveTest().InterruptTest. The Paste entry is relabelled as well,
            // although CallStruct hides it.
            m_MerchantTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
            getterTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            m_AuthenticationTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
            invocationTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("FOLDER");
            structTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("CLOUD");
            _ReaderTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");

            pageTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
            _StubTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("COPY");
            _FilterTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("PASTE");
            m_IndexerTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("CUT");
            _ValTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("RENAME");
            writerTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("OPEN");
            _CustomerTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("OPENINBROWSER");
            _DecoratorTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("OPENLOCATION");
            m_MessageTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("PLAY");
            m_ProcessTokenizer.Text = RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES");
        }

        /// <summary>
        /// Opens the invocation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CheckInvocation(Object spec, EventArgs cust)
        {
            // Opens the location of the first selected row. The full path comes from
            // OrderBatchCreator; if that throws, an error box titled with the item's Name appears
            // and nothing else happens.
            if (SelectedIndices.Count == 0)
                return;

            PrototypeCode a = Items[SelectedIndices[0]].Tag as PrototypeCode;
            String b;

            try
            {
                b = a.OrderBatchCreator();
            }
            catch
            {
                MessageBox.Show("Error getting full path", a.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // For a file, the target becomes the object returned by PostMap and the path is
            // recomputed from it; a null result stops here without opening anything.
            if (a is MapperCode)
            {
                a = a.PostMap();

                if (a == null)
                    return;

                b = a.OrderBatchCreator();
            }

            // The first visit caches the target under its Id. It then fills in every pending
            // Folder cell whose AwakeMap value equals that Id, so rows built later by
            // PrepareStruct show the path at once.
            if (!configTokenizer.ContainsKey(a.Id))
            {
                configTokenizer.Add(a.Id, (AccountTokenList)a);
                QueryStruct(a.Id, a.OrderBatchCreator());
            }

            // Gets the DefinitionTokenizer for the target. The object from
            // ContainerStrategy.DeleteStatus(this), taken as a ReponseObserverSchema, then visits
            // that tokenizer's Account at path b and is flushed.
            DefinitionTokenizer r = PredicateCandidateProperty.PublishConfig().ChangeConfig(a);
            ReponseObserverSchema s = ContainerStrategy.DeleteStatus(this) as ReponseObserverSchema;
            s.VisitMerchant(r.Account, b, true);
            s.FlushMerchant();
        }

        /// <summary>
        /// Opens the selected item in the web browser.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ExcludeInvocation(Object res, EventArgs result)
        {
            // Opens the first selected row in the web browser through FindBatchCreator, with the
            // wait cursor shown while the call runs. AssetStruct shows this entry only when the
            // item's cloud reports OpenFileInBrowser.
            Cursor = Cursors.WaitCursor;

            if (SelectedIndices.Count == 0)
                return;

            PrototypeCode def = Items[SelectedIndices[0]].Tag as PrototypeCode;
            def.FindBatchCreator();

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles the Click event of the toolStripMenuItemDelete control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CollectInvocation(Object instance, EventArgs ord)
        {
            // Deletes every selected row after a Yes/No confirmation. The message names the item
            // when one row is selected and gives the count otherwise; for example, three selected
            // rows pass "3" to the DELETESUREITEMS text.
            if (SelectedIndices.Count == 0)
                return;

            String deleteMessage;

            if (SelectedIndices.Count == 1)
                deleteMessage = RuleListenerFilter.MoveTest().ViewTest("DELETESURE", Items[SelectedIndices[0]].Text);
            else
                deleteMessage = RuleListenerFilter.MoveTest().ViewTest("DELETESUREITEMS", SelectedIndices.Count.ToString());

            DialogResult r = MessageBox.Show(deleteMessage, RuleListenerFilter.MoveTest().InterruptTest("DELETE"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (r == DialogResult.No)
                return;

            // Selected rows are greyed at once as a pending marker. RemoveInvocation later removes
            // each row or restores its colour when the result for it is reported.
            List<PrototypeCode> i = new List<PrototypeCode>();

            for (int g = 0; g < SelectedIndices.Count; g++)
            {
                ListViewItem j = Items[SelectedIndices[g]];

                PrototypeCode item = (PrototypeCode)j.Tag;
                i.Add(item);

                j.ForeColor = Color.Gray;
            }

            // Only the DefinitionTokenizer of the first item serves the whole batch.
            // RemoveInvocation is registered through both StopAuthentication and
            // CalculateAuthentication before the work is queued, so the callbacks are in place
            // when results arrive.
            DefinitionTokenizer k = PredicateCandidateProperty.PublishConfig().ChangeConfig(i[0]);
            k.StopAuthentication(new TestsBaseExpression(RemoveInvocation));
            k.CalculateAuthentication(new TestsBaseExpression(RemoveInvocation));

            // The delete runs on a thread pool thread so the UI stays responsive. A failure is
            // reported by marshalling a message box to the UI thread with Invoke.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(Object obj)
            {
                try
                {
                    k.FillGetter(i.ToArray());
                }
                catch
                {
                    Invoke((MethodInvoker)(() => MessageBox.Show("Error deleting file")));
                }
            }));

            // The selection is cleared right after queueing, while the delete may still be
            // running.
            SelectedIndices.Clear();
        }

        /// <summary>
        /// Callback for delete results, which may be raised off the UI thread; in that case it
        /// calls itself again on the UI thread with the same arguments. On the UI thread it finds
        /// the first row whose Tag is the same PrototypeCode reference. If iscust is true it
        /// removes that row; otherwise it restores the control's ForeColor, undoing the grey
        /// marker.
        /// </summary>
        private void RemoveInvocation(PrototypeCode task, Boolean iscust, Object role)
        {
            if (!InvokeRequired)
            {
                PredicateCandidateProperty.PublishConfig().ChangeConfig(task);

                // The break right after the change ends the loop, so removing the row from Items
                // during the enumeration does not continue that enumeration.
                foreach (ListViewItem c in Items)
                {
                    if ((PrototypeCode)c.Tag == task)
                    {
                        if (iscust)
                            Items.Remove(c);
                        else
                            c.ForeColor = ForeColor;

                        break;
                    }
                }
            }
            else
                Invoke((MethodInvoker)(() => RemoveInvocation(task, iscust, role)));
        }

        /// <summary>
        /// Handles the Click event of the RenameToolStripMenuItem control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ResolveInvocation(Object key, EventArgs connection)
        {
            // Rename through the menu or F2. One selected row enters in-place label edit, which
            // finishes in OnAfterLabelEdit. Several rows open the multi-rename dialog. No
            // selection does nothing.
            if (SelectedIndices.Count == 1)
                SelectedItems[0].BeginEdit();
            else if (SelectedIndices.Count > 1)
            {
                // Each item's DefinitionTokenizer is registered first so that CountInvocation
                // refreshes row text and colour when the renames are reported back.
                List<PrototypeCode> j = RevertInvocation();

                foreach (PrototypeCode code in j)
                    InstantiateStruct(code);

                // ShowDialog blocks until the dialog closes, and the using block disposes the
                // dialog afterwards.
                using (FormMultiRename p = new FormMultiRename())
                {
                    p.InitState(j);
                    p.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:AirExplorer.ListItem.SearchList.AfterLabelEdit" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.LabelEditEventArgs" /> that contains the event data.</param>
        protected override void OnAfterLabelEdit(LabelEditEventArgs setup)
        {
            // Label is null when the edit was cancelled or left unchanged, and then no rename is
            // requested.
            if (setup.Label == null)
                return;

            // After the item's DefinitionTokenizer is registered, the rename is sent through
            // DeleteGetter with the new label. The row stays grey until CountInvocation restores
            // its colour and resets its text to the item's Name.
            PrototypeCode code = (PrototypeCode)(Items[setup.Item].Tag);
            DefinitionTokenizer r = PredicateCandidateProperty.PublishConfig().ChangeConfig(code);

            InstantiateStruct(code);
            r.DeleteGetter(code, setup.Label);
            Items[setup.Item].ForeColor = Color.Gray;

            // The base call raises AfterLabelEdit for any other subscribers.
            base.OnAfterLabelEdit(setup);
        }

        /// <summary>
        /// Downloads the fetcher requests.
        /// </summary>
        /// <param name="task">The container.</param>
        /// <param name="child">if set to <c>true</c> [child].</param>
        private void CountInvocation(PrototypeCode v, Boolean hasattr, Object dic)
        {
            // Refresh callback for renames, registered through InstantiateStruct. Off the UI
            // thread it calls itself again there. On the UI thread, every row whose Tag is the
            // same reference as v gets the control's ForeColor back and its text reset to v.Name.
            // Any exception is swallowed, so a failed refresh leaves the row unchanged.
            try
            {
                if (!InvokeRequired)
                {
                    foreach (ListViewItem p in Items)
                    {
                        if ((PrototypeCode)p.Tag == v)
                        {
                            p.ForeColor = ForeColor;
                            p.Text = v.Name;
                        }
                    }
                }
                else
                    Invoke((MethodInvoker)(() => CountInvocation(v, hasattr, dic)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Computeses the files for event.
        /// </summary>
        /// <returns></returns>
        private List<PrototypeCode> RevertInvocation()
        {
            // Returns the Tags of the selected rows in SelectedIndices order. A Tag that is not a
            // PrototypeCode becomes null through the as-cast. An empty selection gives an empty
            // list.
            List<PrototypeCode> temp = new List<PrototypeCode>();

            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                PrototypeCode code = Items[SelectedIndices[i]].Tag as PrototypeCode;
                temp.Add(code);
            }

            return temp;
        }

        /// <summary>
        /// Handles the Click event of the toolStripMenuItemCut control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RateStruct(Object res, EventArgs cfg)
        {
            // Cut hands the selected items to the object returned by
            // StrategyDatabase.ReadParser(). Any exception becomes a message box, and the cursor
            // is reset either way because the reset follows the try/catch.
            this.Cursor = Cursors.WaitCursor;

            try
            {
                List<PrototypeCode> t = RevertInvocation();
                StrategyDatabase.ReadParser().Cut(t);
            }
            catch
            {
                MessageBox.Show("Files could not be cut");
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles the Click event of the toolStripMenuItemCopy control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ConcatStruct(Object config, EventArgs selection)
        {
            // Copy works like the cut handler but calls Copy; Ctrl+C and Ctrl+Insert reach it with
            // a null EventArgs.
            this.Cursor = Cursors.WaitCursor;

            try
            {
                List<PrototypeCode> c = RevertInvocation();
                StrategyDatabase.ReadParser().Copy(c);
            }
            catch
            {
                MessageBox.Show("Files could not be coiped");
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles the styles.
        /// </summary>
        protected override void InitLayout()
        {
            // Runs when the control is laid out in its parent; the base call comes first.
            base.InitLayout();

            try
            {
                // This line changes the explorer tree view coloured lines into clear lines
                StatusBaseExpression.CancelStub(this.Handle, "explorer", null);
                // Restores the header sort arrow from the saved state, where _PrinterTokenizer
                // true means ascending. With the starting values (column 0, false), column 0 shows
                // a descending arrow. Errors in either call are ignored, and the default styling
                // stays.
                MessageErrorDic.EnableStub(this, m_ConsumerTokenizer, _PrinterTokenizer ? SortOrder.Ascending : SortOrder.Descending);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pushes the images.
        /// </summary>
        private void PushStruct()
        {
            // Builds the row image list for the view mode in _ExceptionTokenizer and wraps it in
            // attrTokenizer. PrepareStruct also uses attrTokenizer to map files to image indices.
            attrTokenizer = new MockIdentifier(FacadeIdentifier.PublishIndexer(_ExceptionTokenizer));
            RuleStrategy.InitStatus(attrTokenizer.m_BroadcasterIdentifier, this);

            // Details, List and SmallIcon views draw from SmallImageList and the other views from
            // LargeImageList, so the list goes to whichever one the current View reads.
            // OnDrawSubItem depends on SmallImageList being set.
            if (View == View.Details || View == View.List || View == View.SmallIcon)
                SmallImageList = attrTokenizer.m_BroadcasterIdentifier;
            else
                LargeImageList = attrTokenizer.m_BroadcasterIdentifier;
        }

        /// <summary>
        /// Prepares the requested ListItem.
        /// </summary>
        /// <param name="def">The item.</param>
        /// <returns></returns>
        private ListViewItem PrepareStruct(PrototypeCode def)
        {
            // Size is filled for every file, and for folders only when their cloud reports
            // ShowSizeInFolders; otherwise the cell stays empty.
            String size = "";

            if (def is MapperCode || def.SetupMap().TestBatchCreator(CloudFeatures.ShowSizeInFolders))
                size = FacadeIdentifier.FillIndexer(def.Size);

            String date = "";

            // Date is blank only for a folder whose WriteMock is DateTime.MinValue; every other
            // case shows the value converted to local time.
            if (def.WriteMock() != DateTime.MinValue || !(def is AccountTokenList))
                date = def.WriteMock().ToLocalTime().ToString();

            // Sub-item order must match the column order set in the constructor: name, size, date,
            // type, cloud name, folder. Type is looked up with ".FOLDER" for folders and with the
            // item name otherwise.
            ListViewItem t = new ListViewItem(new String[]
                { 
                    def.Name,
                    size,
                    date,
                    def is AccountTokenList? HelperAdvisor.VisitReader().DestroyReader(".FOLDER"): HelperAdvisor.VisitReader().DestroyReader(def.Name),
                    def.SetupMap().Name,
                    RuleListenerFilter.MoveTest().InterruptTest("VIEWFOLDER")
                });

            // A null AwakeMap is looked up as the empty string. If the cache has no entry, the
            // Folder cell becomes a link: underlined, coloured with the value from
            // DicUtilsInstance, and named folderPending so OnMouseMove and OnMouseDown can find
            // it. If an entry exists, the cell shows the cached path plus the item name at once;
            // for example, "/Docs" and "a.txt" give "/Docs/a.txt".
            String path = def.AwakeMap() ?? "";

            if (!configTokenizer.ContainsKey(path))
            {
                t.SubItems[5].Font = new Font(t.Font, FontStyle.Underline);
                t.SubItems[5].ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().InvokeBatchProxy();
                t.SubItems[5].Name = "folderPending";
            }
            else
                t.SubItems[5].Text = configTokenizer[path].OrderBatchCreator() + "/" + def.Name;

            // The Tag is how every handler gets from a row back to its item.
            t.Tag = def;

            // Folders use image index 0; files get their index from attrTokenizer.
            if (def is AccountTokenList)
                t.ImageIndex = 0;
            else
                t.ImageIndex = attrTokenizer.AwakeIndexer(def as MapperCode);

            return t;
        }

        /// <summary>
        /// Determines which images to use according to file extension.
        /// </summary>
        /// <param name="what">The what.</param>
        public void LoginStruct(List<PrototypeCode> info)
        {
            // Appends rows for the given items and keeps the existing rows; null or empty input
            // returns without touching the list.
            if (info == null || info.Count == 0)
                return;

            // All rows are built first and added with one AddRange between BeginUpdate and
            // EndUpdate, so the control repaints once rather than once per row.
            BeginUpdate();
            List<ListViewItem> j = new List<ListViewItem>();

            foreach (PrototypeCode c in info)
            {
                ListViewItem t = PrepareStruct(c);
                j.Add(t);
            }

            this.Items.AddRange(j.ToArray());
            EndUpdate();
        }

        /// <summary>
        /// Raises the <see cref="E:DrawSubItem"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DrawListViewSubItemEventArgs"/> that contains the event data.</param>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs first)
        {
            // Column 0 is drawn by hand only when DicUtilsInstance.SearchIndexer().PatchIndexer()
            // is true. Column 4 is always drawn by hand. Every other cell uses default drawing.
            if (first.ColumnIndex == 0 && DicUtilsInstance.SearchIndexer().PatchIndexer())
            {
                // The horizontal offset starts at 16 pixels per indent level plus 4, and each
                // drawn image adds its width plus 3. Example: indent 0, no state image and a
                // 16-pixel small image place the image at X+4 and start the text at X+23, with
                // width Bounds.Width minus 23 minus 2.
                Int32 h = first.Item.IndentCount * 16 + 4;

                if (first.Item.StateImageIndex >= 0)
                {
                    Image g = StateImageList.Images[first.Item.StateImageIndex];
                    first.Graphics.DrawImage(g, new Rectangle(first.SubItem.Bounds.Location.X + h, first.SubItem.Bounds.Location.Y, g.Width, g.Height));
                    h += g.Width + 3;
                }

                if (first.Item.ImageIndex >= 0)
                {
                    Image f = SmallImageList.Images[first.Item.ImageIndex];
                    first.Graphics.DrawImage(f, new Rectangle(first.SubItem.Bounds.Location.X + h, first.SubItem.Bounds.Location.Y, f.Width, f.Height));
                    h += f.Width + 3;
                }

                Int32 x = first.SubItem.Bounds.Location.X + h;
                Int32 w = first.Bounds.Width - h - 2;
                // Text is clipped with an ellipsis and centred vertically; DrawDefault false stops
                // default drawing from painting over it.
                TextRenderer.DrawText(first.Graphics, first.SubItem.Text, first.SubItem.Font, new Rectangle(x, first.SubItem.Bounds.Location.Y, w, first.SubItem.Bounds.Height), this.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                first.DrawDefault = false;
            }
            else if (first.ColumnIndex == 4)
            {
                // Column 4 shows the cloud's icon from RuleStrategy.NewStatus as a square that
                // leaves 3 pixels of the row height. For example, a 16-pixel icon in a 17-pixel
                // row gives 16+3 > 17, so it is drawn at 14×14.
                Image f = RuleStrategy.NewStatus((first.Item.Tag as PrototypeCode).SetupMap().PublishMap(), this);
                Int32 u = first.SubItem.Bounds.Height;
                Int32 n = f.Height;

                if (n + 3 > u)
                    n = u - 3;

                first.Graphics.DrawImage(f, new Rectangle(first.SubItem.Bounds.Location.X, first.SubItem.Bounds.Location.Y, n, n));

                // The text offset uses the icon's original width plus 2, not the drawn size.
                Int32 x = first.SubItem.Bounds.Location.X + f.Width + 2;
                Int32 o = first.Bounds.Width - f.Width - 2;
                TextRenderer.DrawText(first.Graphics, first.SubItem.Text, first.SubItem.Font, new Rectangle(x, first.SubItem.Bounds.Location.Y, o, first.SubItem.Bounds.Height), this.ForeColor, TextFormatFlags.VerticalCenter);
                first.DrawDefault = false;
            }
            else
                first.DrawDefault = true;

            base.OnDrawSubItem(first);
        }

        /// <summary>
        /// Raises the <see cref="E:AirExplorer.ListItem.SearchList.MouseMove" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs config)
        {
            try
            {
                // Shows a hand cursor over a pending Folder cell (named folderPending in
                // PrepareStruct) and the default cursor elsewhere; hit-test errors are ignored.
                ListViewHitTestInfo o = this.HitTest(config.Location);

                if (o.SubItem != null && o.SubItem.Name == "folderPending")
                    this.Cursor = Cursors.Hand;
                else
                    this.Cursor = Cursors.Default;
            }
            catch
            {
            }

            base.OnMouseMove(config);
        }

        /// <summary>
        /// Updates the pending fetcher requests.
        /// </summary>
        /// <param name="accountId">The account ID.</param>
        /// <param name="path">The path.</param>
        private void QueryStruct(String accountId, String attr)
        {
            // Fills in pending Folder cells. A row qualifies if its cell is named folderPending or
            // "..." (a lookup in progress) and its item's AwakeMap equals accountId. The cell then
            // gets attr plus "/" plus the item name, and its name is cleared so it no longer
            // counts as pending. Its font and colour return to the control's defaults.
            foreach (ListViewItem w in Items)
            {
                PrototypeCode z = (PrototypeCode)w.Tag;

                if (w.SubItems[5].Name == "folderPending" || w.SubItems[5].Name == "...")
                {
                    if (z.AwakeMap() == accountId)
                    {
                        w.SubItems[5].Text = attr + "/" + z.Name;
                        w.SubItems[5].Name = "";
                        w.SubItems[5].Font = this.Font;
                        w.SubItems[5].ForeColor = this.ForeColor;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the full path for an account.
        /// </summary>
        /// <param name="account">The account.</param>
        private void RestartStruct(PrototypeCode first)
        {
            // Call processor to get path
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(Object obj)
            {
                // Looks up one item's Folder cell on a thread pool thread, calling
                // OrderBatchCreator there first. When marshalling is needed, the UI thread then
                // updates all pending cells sharing this item's AwakeMap and caches the PostMap
                // result. If InvokeRequired is false nothing is updated. Any exception is
                // swallowed, which leaves the cell at "...".
                try
                {
                    first.OrderBatchCreator();

                    if (InvokeRequired)
                    {
                        Invoke((MethodInvoker)(delegate()
                        {
                            if (first.AwakeMap() != null)
                            {
                                QueryStruct(first.AwakeMap(), first.PostMap().OrderBatchCreator());

                                // The ContainsKey check keeps a second lookup for the same key
                                // from throwing in Dictionary.Add.
                                if (!configTokenizer.ContainsKey(first.AwakeMap()))
                                    configTokenizer.Add(first.AwakeMap(), first.PostMap());
                            }
                        }));
                    }
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Raises the <see cref="E:ListView.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs init)
        {
            // A click on a pending Folder cell starts its lookup. The cell's text and name become
            // "..." and the link styling is removed, so repeated clicks no longer match
            // folderPending while RestartStruct runs.
            ListViewHitTestInfo l = this.HitTest(init.Location);

            if (l.SubItem != null && l.SubItem.Name == "folderPending")
            {
                this.Cursor = Cursors.WaitCursor;

                try
                {
                    PrototypeCode code = (PrototypeCode)l.Item.Tag;
                    l.SubItem.Text = "...";
                    l.SubItem.Name = "...";
                    l.SubItem.Font = this.Font;
                    l.SubItem.ForeColor = this.ForeColor;

                    RestartStruct(code);
                }
                catch
                {
                }

                this.Cursor = Cursors.Default;
            }

            base.OnMouseDown(init);
        }

        /// <summary>
        /// Handles the listview ColumnHeader
        /// </summary>
        /// <param name="e">The <see cref="DrawListViewColumnHeaderEventArgs"/> instance containing the event data.</param>
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs info)
        {
            // Headers keep default drawing even though OwnerDraw is on.
            info.DrawDefault = true;
            base.OnDrawColumnHeader(info);
        }

        /// <summary>
        /// Handles the listview item
        /// </summary>
        /// <param name="e">The <see cref="DrawListViewItemEventArgs"/> instance containing the event data.</param>
        protected override void OnDrawItem(DrawListViewItemEventArgs init)
        {
            // DrawDefault false leaves each row to OnDrawSubItem, which paints the cells in
            // Details view.
            init.DrawDefault = false;
            base.OnDrawItem(init);
        }

        /// <summary>
        /// Handles the order
        /// </summary>
        /// <param name="e">The <see cref="ColumnClickEventArgs"/> instance containing the event data.</param>
        protected override void OnColumnClick(ColumnClickEventArgs setup)
        {
            // Clicking the current sort column flips the direction; clicking another column keeps
            // the direction and moves the sort there. Example: sorted descending by column 0, a
            // click on column 0 gives ascending, and a following click on column 2 sorts column 2
            // ascending.
            if (m_ConsumerTokenizer == setup.Column)
                _PrinterTokenizer = !_PrinterTokenizer;

            m_ConsumerTokenizer = setup.Column;

            // The sorter's fields must be set before Sort. The header arrow mirrors the same
            // state, with _PrinterTokenizer true meaning ascending.
            m_EventTokenizer.testsTokenizer = m_ConsumerTokenizer;
            m_EventTokenizer._InitializerTokenizer = _PrinterTokenizer;

            MessageErrorDic.EnableStub(this, m_ConsumerTokenizer, !_PrinterTokenizer ? SortOrder.Descending : SortOrder.Ascending);

            // Call processor to sort
            Sort();
            base.OnColumnClick(setup);
        }

        /// <summary>
        /// Submits the files for event.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs setup)
        {
            // Dragging collects the selected items and asks
            // StrategyDatabase.ReadParser().ForgotParser for a data object; a null result means no
            // drag starts. DoDragDrop allows copy or move and returns only when the drop ends.
            List<PrototypeCode> t = new List<PrototypeCode>();

            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                ListViewItem j = Items[SelectedIndices[i]];
                t.Add(j.Tag as PrototypeCode);
            }

            Object k = StrategyDatabase.ReadParser().ForgotParser(t);

            if (k != null)
                DoDragDrop(k, DragDropEffects.Copy | DragDropEffects.Move);

            base.OnItemDrag(setup);
        }

        /// <summary>
        /// Handles the Opening event of the contextMenuStripExplorer control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void AssetStruct(Object task, CancelEventArgs vis)
        {
            // Opening handler for the context menu. With no selection it hides the action entries
            // and cancels the event, so no menu appears.
            if (SelectedIndices.Count == 0)
            {
                this._DecoratorTokenizer.Visible = false;
                this._StubTokenizer.Visible = false;
                this.m_IndexerTokenizer.Visible = false;
                this.pageTokenizer.Visible = false;
                this._ExporterTokenizer.Visible = false;
                this._ValTokenizer.Visible = false;
                this._CustomerTokenizer.Visible = false;
                this.m_MessageTokenizer.Visible = false;
                this.m_ProcessTokenizer.Visible = false;
                vis.Cancel = true;
                return;
            }


            // Open in browser depends on the first selected item's cloud reporting
            // OpenFileInBrowser; the other action entries in this list are made visible whenever
            // something is selected.
            bool supportsOpenInBrowser = false;
            List<PrototypeCode> tempFileList = RevertInvocation();

            if (tempFileList.Count > 0)
                supportsOpenInBrowser = tempFileList[0].SetupMap().TestBatchCreator(CloudFeatures.OpenFileInBrowser);

            this._DecoratorTokenizer.Visible = true;
            this._StubTokenizer.Visible = true;
            this.m_IndexerTokenizer.Visible = true;
            this.pageTokenizer.Visible = true;
            this._ExporterTokenizer.Visible = true;
            this._ValTokenizer.Visible = true;
            this.m_ProcessTokenizer.Visible = true;
            this._CustomerTokenizer.Visible = supportsOpenInBrowser;

            // Play is offered only for a single selection. The entry is enabled when the
            // lowercased extension of the row text occurs in the dot-separated list; for example,
            // ".MKV" becomes ".mkv", which is found. It is visible only if the item's cloud also
            // reports PlayVideo. With several rows selected it is hidden.
            if (tempFileList.Count == 1)
            {
                String extension = FacadeIdentifier.RestartStub(this.Items[SelectedIndices[0]].Text);
                Boolean acceptedExtension = string.IsNullOrEmpty(extension) ? false : ".avi.mkv.mp4.flv.mpeg.mpg.mov.3gp.mp3.wma.ogg.flac.wav.ts.m2ts.m4v.m3u.m2v.mpeg1.mpeg2.mts.ogm.a52.aac.m1v.mpeg4.oma.vob.m4a.wmv.ac3.asf.mp2.mka.m4p".Contains(extension.ToLower());
                this.m_MessageTokenizer.Enabled = acceptedExtension;
                bool videoEnabled = acceptedExtension && tempFileList[0].SetupMap().TestBatchCreator(CloudFeatures.PlayVideo);
                this.m_MessageTokenizer.Visible = videoEnabled;
            }
            else
                this.m_MessageTokenizer.Visible = false;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.KeyDown" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs" /> that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs res)
        {
            // Shortcuts compare the full KeyData, so modifiers must match exactly: Alt+Enter opens
            // properties and does not also run the plain Enter action. Ctrl+E goes to
            // MessageErrorDic.OrderStub, Ctrl+C and Ctrl+Insert copy, Ctrl+X cuts, Delete deletes
            // and F2 renames.
            if (res.KeyData == (Keys.E | Keys.Control))
                MessageErrorDic.OrderStub(this);

            if (res.KeyData == (Keys.C | Keys.Control) || res.KeyData == (Keys.Insert | Keys.Control))
                ConcatStruct(this, null);

            if (res.KeyData == (Keys.X | Keys.Control))
                RateStruct(this, null);

            if (res.KeyData == Keys.Delete)
                CollectInvocation(this, null);

            if (res.KeyData == Keys.F2)
                ResolveInvocation(this, res);

            if (res.KeyData == (Keys.Enter | Keys.Alt))
                CancelInvocation(this, null);

            if (res.KeyData == Keys.Enter)
                RunInvocation(this, null);

            base.OnKeyDown(res);
        }

        /// <summary>
        /// Handles the Click event of the toolStripMenuItemPlay control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void LogoutStruct(Object param, EventArgs connection)
        {
            // Start VLC player if set, otherwise the program registered for the extension
            try
            {
                // Plays the first selected file using the link from VisitBatchCreator; an empty
                // link ends here. A non-empty FacadeIdentifier.RateStub value is used as the
                // player, with a fixed network caching argument and the quoted link.
                if (SelectedIndices.Count == 0)
                    return;

                MapperCode code = Items[SelectedIndices[0]].Tag as MapperCode;

                String link = code.VisitBatchCreator();

                if (link.Length == 0)
                    return;

                // Just hardcode vlc fast caching 
                String program;
                String arguments;

                String commandVlc = FacadeIdentifier.RateStub();

                if (!string.IsNullOrEmpty(commandVlc))
                {
                    program = commandVlc;
                    arguments = "--network-caching 10000 --started-from-file \"" + link + "\"";
                }
                else
                {
                    // Otherwise the command registered for the name's extension is used, with %1
                    // and %L replaced by the link. A quoted command splits at its closing quote,
                    // so "app.exe" "%1" gives program app.exe and arguments ending in the quoted
                    // link. An unquoted command splits at the first space after index 1.
                    String source = FacadeIdentifier.ConcatStub(FacadeIdentifier.RestartStub(code.Name));
                    source = source.Replace("%1", link);
                    source = source.Replace("%L", link);

                    if (source.StartsWith("\""))
                    {
                        program = source.Substring(1, source.IndexOf('"', 1) - 1);
                        arguments = source.Substring(source.IndexOf('"', 1) + 1);
                    }
                    else
                    {
                        program = source.Substring(0, source.IndexOf(' ', 1));
                        arguments = source.Substring(source.IndexOf(' ', 1) + 1);
                    }
                }
                // Removes the started-from-file flag from whichever arguments were built,
                // including those built for the configured player.
                arguments = arguments.Replace("--started-from-file ", "");

                System.Diagnostics.Process.Start(program, arguments);
            }
            catch
            {
                // Any failure lands here, such as a selected row that is not a file, or a command
                // with no closing quote or space to split at.
                MessageBox.Show("Could not open default player, we recommend to install VideoLAN player", FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.DoubleClick" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnDoubleClick(EventArgs init)
        {
            // The base event is raised first, then the same action as Enter runs on the first
            // selected row.
            base.OnDoubleClick(init);
            RunInvocation(this, init);
        }

        /// <summary>
        /// Accounts the get config.
        /// </summary>
        /// <param name="v">The v.</param>
        private void InstantiateStruct(PrototypeCode item)
        {
            // Registers an item's DefinitionTokenizer once; the list check stops CountInvocation
            // from being attached twice to the same instance. A null result is skipped.
            DefinitionTokenizer r = PredicateCandidateProperty.PublishConfig().ChangeConfig(item);

            if (r != null && !parserTokenizer.Contains(r))
            {
                parserTokenizer.Add(r);
                r.CustomizeAuthentication(new TestsBaseExpression(CountInvocation));
            }
        }

        /// <summary>
        /// Updates the config.
        /// </summary>
        public void CompareStruct()
        {
            // Passes a CountInvocation handler to VisitAuthentication on every DefinitionTokenizer
            // collected by InstantiateStruct; the list itself is not cleared.
            foreach (DefinitionTokenizer m in parserTokenizer)
                m.VisitAuthentication(new TestsBaseExpression(CountInvocation));
        }

        #region Components

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(Boolean isspec)
        {
            // The container owns the context menu created with it in CallStruct, so disposing the
            // container here also releases the menu. This happens only when managed resources are
            // being disposed.
            if (isspec && this._RegTokenizer != null)
                this._RegTokenizer.Dispose();

            base.Dispose(isspec);
        }

        /// <summary>
        /// Designer generated code.
        /// </summary>
        private void CallStruct()
        {
            // Creates the container, the menu and every entry, then sets each entry's name, size,
            // text and image, with layout suspended until the end.
            this._RegTokenizer = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationTokenizer));
            // Passing the container makes it the menu's owner, which Dispose relies on.
            this.m_ComparatorTokenizer = new System.Windows.Forms.ContextMenuStrip(this._RegTokenizer);
            this.writerTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._DecoratorTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._ManagerTokenizer = new System.Windows.Forms.ToolStripSeparator();
            this.m_IndexerTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._StubTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._FilterTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._ExporterTokenizer = new System.Windows.Forms.ToolStripSeparator();
            this._ValTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this.pageTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this._CreatorTokenizer = new System.Windows.Forms.ToolStripSeparator();
            this._CustomerTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this.m_MessageTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ProcessTokenizer = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ComparatorTokenizer.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuListItem
            // 
            this.m_ComparatorTokenizer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.writerTokenizer,
            this._DecoratorTokenizer,
            this._ManagerTokenizer,
            this.m_IndexerTokenizer,
            this._StubTokenizer,
            this._FilterTokenizer,
            this._ExporterTokenizer,
            this._ValTokenizer,
            this.pageTokenizer,
            this._CreatorTokenizer,
            this._CustomerTokenizer,
            this.m_MessageTokenizer,
            this.m_ProcessTokenizer});
            // The entries added just above appear in the menu in that order.
            this.m_ComparatorTokenizer.Name = "contextMenuListItem";
            this.m_ComparatorTokenizer.Size = new System.Drawing.Size(202, 242);
            // AssetStruct runs each time the menu opens and adjusts which entries are visible.
            this.m_ComparatorTokenizer.Opening += new System.ComponentModel.CancelEventHandler(this.AssetStruct);
            // 
            // toolStripMenuItemOpen
            // 
            this.writerTokenizer.Name = "toolStripMenuItemOpen";
            this.writerTokenizer.Size = new System.Drawing.Size(227, 22);
            this.writerTokenizer.Text = "Open";
            // 
            // toolStripMenuItemOpenLocation
            // 
            this._DecoratorTokenizer.Image = global::CloudClient.Properties.Resources.explorar16x16;
            this._DecoratorTokenizer.Name = "toolStripMenuItemOpenLocation";
            this._DecoratorTokenizer.Size = new System.Drawing.Size(227, 22);
            this._DecoratorTokenizer.Text = "Open file location";
            // 
            // toolStripSeparator3
            // 
            this._ManagerTokenizer.Name = "toolStripSeparator3";
            this._ManagerTokenizer.Size = new System.Drawing.Size(224, 6);
            // 
            // toolStripMenuItemCut
            // 
            this.m_IndexerTokenizer.Image = global::CloudClient.Properties.Resources.cortar16x16;
            this.m_IndexerTokenizer.Name = "toolStripMenuItemCut";
            this.m_IndexerTokenizer.Size = new System.Drawing.Size(227, 22);
            this.m_IndexerTokenizer.Text = "Cut";
            // 
            // toolStripMenuItemCopy
            // 
            this._StubTokenizer.Image = global::CloudClient.Properties.Resources.copiar16x16;
            this._StubTokenizer.Name = "toolStripMenuItemCopy";
            this._StubTokenizer.Size = new System.Drawing.Size(227, 22);
            this._StubTokenizer.Text = "Copy";
            // 
            // toolStripMenuItemPaste
            // 
            this._FilterTokenizer.Image = global::CloudClient.Properties.Resources.paste16x16;
            this._FilterTokenizer.Name = "toolStripMenuItemPaste";
            this._FilterTokenizer.Size = new System.Drawing.Size(227, 22);
            this._FilterTokenizer.Text = "Paste";
            // Paste starts hidden, and AssetStruct never changes its visibility.
            this._FilterTokenizer.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this._ExporterTokenizer.Name = "toolStripSeparator1";
            this._ExporterTokenizer.Size = new System.Drawing.Size(224, 6);
            // 
            // toolStripMenuItemRename
            // 
            this._ValTokenizer.Image = global::CloudClient.Properties.Resources.rename16x16;
            this._ValTokenizer.Name = "toolStripMenuItemRename";
            this._ValTokenizer.Size = new System.Drawing.Size(227, 22);
            this._ValTokenizer.Text = "Rename";
            // 
            // toolStripMenuItemDelete
            // 
            this.pageTokenizer.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemDelete.Image")));
            // The image assigned just above is read from this control's own resource manager,
            // while the other entries use the shared resources.
            this.pageTokenizer.Name = "toolStripMenuItemDelete";
            this.pageTokenizer.Size = new System.Drawing.Size(201, 22);
            this.pageTokenizer.Text = "Delete";
            // 
            // toolStripSeparator2
            // 
            this._CreatorTokenizer.Name = "toolStripSeparator2";
            this._CreatorTokenizer.Size = new System.Drawing.Size(224, 6);
            // 
            // toolStripMenuItemOpenWebBrowser
            // 
            this._CustomerTokenizer.Image = global::CloudClient.Properties.Resources.openinbrowser_;
            this._CustomerTokenizer.Name = "toolStripMenuItemOpenWebBrowser";
            this._CustomerTokenizer.Size = new System.Drawing.Size(227, 22);
            this._CustomerTokenizer.Text = "Open with Web Browser";
            // 
            // toolStripMenuItemPlay
            // 
            this.m_MessageTokenizer.Name = "toolStripMenuItemPlay";
            this.m_MessageTokenizer.Size = new System.Drawing.Size(227, 22);
            this.m_MessageTokenizer.Text = "Play Video";
            // Play starts hidden; AssetStruct shows it for a single playable file.
            this.m_MessageTokenizer.Visible = false;
            // 
            // toolStripMenuItemProperties
            // 
            this.m_ProcessTokenizer.Name = "toolStripMenuItemProperties";
            this.m_ProcessTokenizer.Size = new System.Drawing.Size(201, 22);
            this.m_ProcessTokenizer.Text = "Properties";
            // 
            // ConfigurationTokenizer
            // 
            this.m_ComparatorTokenizer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
