/*
 * Shows a cloud account's folders as a lazily loaded, sorted tree with a context menu, label
 * editing and drag and drop. Each node's Tag holds its folder object, and unloaded folders carry a
 * placeholder child named "VIRT" so they show an expand arrow. OnAfterExpand replaces that
 * placeholder either directly through RatePage or by asking the role object from CallPage to load
 * the folder with the node. Menu commands act on the node under the last mouse-up point, not on
 * SelectedNode. File operations go through the DefinitionTokenizer set by InstantiatePage.
 * Encryption settings come from the role set by IncludePage, so both must be set before any menu
 * or drop is used.
 */
namespace Renci.Instances
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using AirExplorer.Annotations;
    using AirExplorer.Containers;
    using AirExplorer.Expressions;
    using AirExplorer.Filter;
    using AirExplorer.Items;
    using AirExplorer.Lists;
    using AirExplorer.Roles;
    using CloudClient;
    using CloudClient.Properties;
    using Common;
    using Consumers;
    using Schemes;

    internal class DescriptorParams : TreeView
    {
        private TreeNode m_MapperParams = new TreeNode();
        /// <summary>
        /// Client point of the last mouse-up, stored by OnMouseUp; every context menu handler
        /// resolves its target with GetNodeAt on this point, so a right-click picks the node under
        /// the cursor.
        /// </summary>
        private Point _GlobalParams;
        /// <summary>
        /// Operations object for the shown account, used for delete, rename, new folder and the
        /// account password; it stays null until InstantiatePage is called.
        /// </summary>
        private DefinitionTokenizer m_IteratorParams;
        /// <summary>
        /// Role object that supplies the encryption settings for paste and drop and loads folders
        /// on expand; it stays null until IncludePage is called.
        /// </summary>
        private UtilsBaseRole m_DicParams;

        /// <summary>
        /// Node currently painted as the drop target; QueryPage restores its background before it
        /// highlights another node.
        /// </summary>
        private TreeNode _PrototypeParams = null;
        /// <summary>
        /// When true, encrypted folder names are shown decrypted by RevertVal.
        /// </summary>
        private bool propertyParams = false;
        /// <summary>
        /// True while the current drag uses the right mouse button; OnDragDrop reads it to decide
        /// whether to offer a copy or move menu.
        /// </summary>
        private bool _QueueParams;
        /// <summary>
        /// Component container that owns the context menu and the image list, so Dispose releases
        /// both.
        /// </summary>
        private IContainer _ContextParams;
        private ContextMenuStrip _RulesParams;
        private ToolStripMenuItem m_MappingParams;
        private ToolStripMenuItem _ContainerParams;
        private ImageList m_ComposerParams;
        private ToolStripMenuItem visitorParams;
        private ToolStripSeparator _ConfigurationParams;
        private ToolStripMenuItem _EventParams;
        private ToolStripMenuItem consumerParams;
        private ToolStripMenuItem m_PrinterParams;
        private ToolStripSeparator attrParams;
        private ToolStripMenuItem exceptionParams;
        private ToolStripSeparator _ParserParams;
        private ToolStripSeparator m_MerchantParams;
        private ToolStripMenuItem getterParams;
        private ToolStripMenuItem authenticationParams;
        private ToolStripSeparator invocationParams;

        internal DefinitionTokenizer LogoutPage()
        {
            return m_IteratorParams;
        }

        internal void InstantiatePage(DefinitionTokenizer ident)
        {
            m_IteratorParams = ident;
        }

        internal UtilsBaseRole CallPage()
        {
            return m_DicParams;
        }

        internal void IncludePage(UtilsBaseRole ident)
        {
            m_DicParams = ident;
        }

        public ContextMenuStrip InitPage()
        {
            return _RulesParams;
        }

        public bool RegisterPage()
        {
            return propertyParams;
        }

        /// <summary>
        /// Changing the flag re-renders every loaded name from the first root node down, which
        /// needs at least one root node to exist; setting the same value does nothing.
        /// </summary>
        public void SelectPage(bool useitem)
        {
            if (useitem != propertyParams)
            {
                propertyParams = useitem;
                CheckVal(Nodes[0]);
            }
        }

        /// <summary>
        /// Builds the menu, sets tree behaviour, replaces the menu icons, wires the click handlers
        /// and applies the localized texts, in that order.
        /// </summary>
        public DescriptorParams()
        {
            AssetPage();
            RuleStrategy.PrintStatus(_RulesParams);
            HideSelection = false;

            ShowLines = false;
            FullRowSelect = true;
            AllowDrop = true;

            ImageList = m_ComposerParams;

            _PrototypeParams = null;
            // With Sorted set, children are ordered by the custom sorter whenever nodes are added.
            TreeViewNodeSorter = new TreeNodeSorter();
            Sorted = true;
            RuleStrategy.InitStatus(m_ComposerParams, this);
            // Workaround for .ico image not scaling...
            var serviceContainer = new ServiceExpressionContainer(CloudClient.ThumbSize.Small);
            int idx;
            // Only a non-negative index means the icon was found; in that case the list is reduced
            // to that single image, so the folder icon sits at index 0 and the images CollectVal
            // adds start at index 1.
            if ((idx = serviceContainer.ConnectIndexer(".FOLDER")) >= 0)
            {
                Image image = serviceContainer.proxyIdentifier.Images[idx];
                if (image != null)
                {
                    m_ComposerParams.Images.Clear();
                    m_ComposerParams.Images.Add(image);
                }
            }
            // These icons replace the ones set from resources in AssetPage, each requested at 16
            // pixels for this control.
            _ContainerParams.Image = RuleStrategy.InsertStatus("borrar16x16.png", 16, this, null);
            consumerParams.Image = RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null);
            m_PrinterParams.Image = RuleStrategy.InsertStatus("paste16x16.png", 16, this, null);
            _EventParams.Image = RuleStrategy.InsertStatus("cortar16x16.png", 16, this, null);
            m_MappingParams.Image = RuleStrategy.InsertStatus("crearcarpeta16x16.png", 16, this, null);
            exceptionParams.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, null);
            getterParams.Image = RuleStrategy.InsertStatus("propiedades16x16.png", 16, this, null);
            authenticationParams.Image = RuleStrategy.InsertStatus("lupa16x16.png", 16, this, null);

            visitorParams.Click += ComputeVal;
            m_MappingParams.Click += WriteVal;
            _ContainerParams.Click += RunVal;
            exceptionParams.Click += ReadVal;
            _EventParams.Click += InterruptVal;
            consumerParams.Click += ForgotVal;
            m_PrinterParams.Click += GetVal;
            getterParams.Click += CancelVal;
            authenticationParams.Click += MoveVal;

            SortVal();
        }

        /// <summary>
        /// Sets each menu caption from a text lookup by key, so calling it again later refreshes
        /// the captions after the language changes.
        /// </summary>
        public void SortVal()
        {
            visitorParams.Text = RuleListenerFilter.MoveTest().InterruptTest("EXPAND");
            m_MappingParams.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER");
            _ContainerParams.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
            consumerParams.Text = RuleListenerFilter.MoveTest().InterruptTest("COPY");
            _EventParams.Text = RuleListenerFilter.MoveTest().InterruptTest("CUT");
            m_PrinterParams.Text = RuleListenerFilter.MoveTest().InterruptTest("PASTE");
            exceptionParams.Text = RuleListenerFilter.MoveTest().InterruptTest("RENAME");
            getterParams.Text = RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES");
            authenticationParams.Text = RuleListenerFilter.MoveTest().InterruptTest("SEARCH");
        }

        /// <summary>
        /// Search acts only when the clicked node's Tag is an AccountTokenList; the return ends the
        /// handler either way.
        /// </summary>
        private void MoveVal(object last, EventArgs second)
        {
            TreeNode c;
            if ((c = GetNodeAt(_GlobalParams)) != null)
            {
                PrototypeCode container;
                // The control returned for this tree is cast to ReponseObserverSchema, and the
                // clicked folder is passed to it.
                if ((container = (PrototypeCode)c.Tag) is AccountTokenList)
                {
                    (ContainerStrategy.DeleteStatus(this) as ReponseObserverSchema).ConcatTest(container as AccountTokenList);
                }
                return;
            }
        }

        /// <summary>
        /// Paste targets the clicked folder; the static check is done first so a disallowed target
        /// shows a warning and nothing is pasted.
        /// </summary>
        private void GetVal(object ident, EventArgs cont)
        {
            TreeNode c;
            if ((c = GetNodeAt(_GlobalParams)) == null)
            {
                return;
            }
            AccountTokenList account;
            account = c.Tag as AccountTokenList;
            if (!DefinitionTokenizer.RegisterAuthentication(account))
            {
                MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("OPERATIONNOTALLOWED") + Environment.NewLine + RuleListenerFilter.MoveTest().InterruptTest("TARGETISSUBFOLDER"), RuleListenerFilter.MoveTest().InterruptTest("PASTE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The paste uses the encryption settings from the role object, so IncludePage must
            // have been called first.
            DefinitionTokenizer.SelectAuthentication(account, CallPage().CustomizeVal(), CallPage().EncryptFileNames, CallPage().EncryptFolderNames, CallPage().ManageVal());
        }

        private void ForgotVal(object spec, EventArgs map)
        {
            TreeNode c;
            // Check we have something selected...
            if ((c = GetNodeAt(_GlobalParams)) != null)
            {
                // Get the selected node & it's container...
                var account = (PrototypeCode)c.Tag;
                // Copy and cut both wrap the single clicked item in a list, the shape the
                // clipboard handler takes for multiple items.
                var accounts = new List<PrototypeCode>();
                accounts.Add(account);
                StrategyDatabase.ReadParser().Copy(accounts);
                return;
            }
        }

        private void InterruptVal(object v, EventArgs col)
        {
            TreeNode c;
            if ((c = GetNodeAt(_GlobalParams)) == null)
            {
                return;
            }
            var account = c.Tag as PrototypeCode;
            var accounts = new List<PrototypeCode>();
            accounts.Add(account);
            StrategyDatabase.ReadParser().Cut(accounts);
        }

        /// <summary>
        /// Toggles the clicked node: a collapsed node is expanded, which can trigger lazy loading
        /// in OnAfterExpand, and an expanded node is collapsed.
        /// </summary>
        private void ComputeVal(object setup, EventArgs b)
        {
            var nodeAt = GetNodeAt(_GlobalParams);
            if (nodeAt != null)
            {
                if (!nodeAt.IsExpanded)
                    nodeAt.Expand();
                else
                    nodeAt.Collapse();
                return;
            }
        }

        private void ReadVal(object param, EventArgs cont)
        {
            TreeNode c;
            // Check we have something selected...
            if ((c = GetNodeAt(_GlobalParams)) == null)
            {
                return;
            }
            // A null PostMap result marks a folder that cannot be renamed; OnBeforeLabelEdit
            // applies the same test again when editing starts.
            var want = c.Tag as AccountTokenList;
            if (want.PostMap() != null)
            {
                c.BeginEdit();
            }
        }

        private void CancelVal(object first, EventArgs counter)
        {
            TreeNode c;
            // Check we have something selected...
            if ((c = GetNodeAt(_GlobalParams)) == null)
            {
                return;
            }
            // Get the selected node & it's container...
            var account = c.Tag as PrototypeCode;
            // Only folder objects get a properties window; it is shown modeless, so this handler
            // returns at once.
            if (account is AccountTokenList)
            {
                // Show the form...
                var properties = new RegTemplate(account is AccountTokenList ? account as AccountTokenList : null, null);
                properties.Show();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // WS_EX_COMPOSITED makes Windows paint the control and its children
                // double-buffered, which reduces flicker while nodes change.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000; // Turn on WS_EX_COMPOSITED

                return cp;
            }
        }

        /// <summary>
        /// Reading Handle here forces the window handle to exist; any failure of the visual style
        /// call is ignored so layout still completes.
        /// </summary>
        protected override void InitLayout()
        {
            base.InitLayout();
            try
            {
                StatusBaseExpression.CancelStub(this.Handle, "explorer", null);
            }
            catch (Exception)
            {
            }
        }

        #region events

        /// <summary>
        /// Delete asks for confirmation by name, hands the folder to the operations object, moves
        /// the selection to the parent and greys the node until a later refresh resets its colour.
        /// </summary>
        private void RunVal(object res, EventArgs col)
        {
            TreeNode c;
            if ((c = GetNodeAt(_GlobalParams)) != null)
            {
                // We can't rename shared contracts...
                if (((AccountTokenList)c.Tag).PostMap() == null)
                {
                    return;
                }

                // Folders with a null PostMap result are skipped with no message, the same test
                // used for rename.
                if (MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("DELETESURE", c.Text), RuleListenerFilter.MoveTest().InterruptTest("DELETE"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    var account = ((AccountTokenList)c.Tag);
                    LogoutPage().FillGetter(account);
                    this.SelectedNode = c.Parent as TreeNode;
                    c.ForeColor = Color.Gray;
                }
            }
        }

        private void WriteVal(object init, EventArgs caller)
        {
            // Have we specified a folder name...
            string newFolderName = "";
            TreeNode c;
            // The conditions are checked in order: a node must be under the click, the name dialog
            // must return OK, and the name must be non-empty.
            if ((c = GetNodeAt(_GlobalParams)) != null &&
                ProcessorWrapperItem.InterruptSpecification(RuleListenerFilter.MoveTest().ViewTest("CREATESUBFOLDERFOR", c.Text), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDERNAME"), ref newFolderName) == DialogResult.OK &&
                newFolderName.Length > 0)
            {
                // Add the selected folder name...
                var account = ((AccountTokenList)c.Tag);
                // The result converts to bool for success; on failure its SetMock text, when
                // present, is added to the error message after a colon.
                var Proto = LogoutPage().InitAuthentication(account, newFolderName);
                if (!(bool)Proto)
                {
                    MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ERRORCREATINGFOLDER") + " " + newFolderName + (Proto.SetMock() == null ? "" : ":" + Proto.SetMock()), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Find the new child and select it for editing...
                foreach (TreeNode child in c.Nodes)
                {
                    // The new node is selected only if it is already among the children; the loop
                    // does not stop, so the last child with that name wins.
                    if (child.Text == newFolderName)
                    {
                        SelectedNode = child;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the loaded subtree and re-renders each name with RevertVal; placeholder nodes are
        /// skipped because their Tag is not a folder.
        /// </summary>
        private void CheckVal(TreeNode i)
        {
            if (i.Name == "VIRT") return;

            i.Text = RevertVal((AccountTokenList)i.Tag);

            foreach (TreeNode j in i.Nodes)
            {
                if (j.Name == "VIRT") continue;
                CheckVal(j);
            }
        }
        /// <summary>
        /// Picks the image index for a subfolder: a non-zero InstantiateBatchInfo value wins, else
        /// a true TestBatchDescriptor gives 2, the yellow share icon, else 0, the plain folder
        /// icon. For example, a value of 0 with a true test gives index 2.
        /// </summary>
        private int ExcludeVal(AccountTokenList key)
        {
            if ((int)key.InstantiateBatchInfo() != 0) return (int)key.InstantiateBatchInfo();
            if (key.TestBatchDescriptor()) return 2;
            return 0;
        }
        public void CollectVal(AccountTokenList info)
        {
            // Row height follows the current font, with 6 pixels of padding, so rows scale with
            // system font size.
            ItemHeight = TextRenderer.MeasureText("TEST", Font).Height + 6;
            #region THEMING
            // The theme is applied only when the setting asks for it; the visual style call below
            // runs in both cases.
            if (DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                // apply theme
                StatusBaseExpression.FillStub(this.Handle, DicUtilsInstance.SearchIndexer().PatchIndexer());
            }
            StatusBaseExpression.CancelStub(this.Handle, "explorer", null);
            #endregion

            // Add top level entries...
            if (info.Name != null)
            {
                // Do this only for the first time...
                if (ImageList.Images.Count <= 1)
                {
                    // Runs once, while only the folder icon is present. It adds, in order, index 1
                    // for the provider icon, 2, 3 and 4 for the yellow, grey and blue share icons,
                    // and 5 for the trash icon.
                    ImageList.Images.Add(MessageModelConsumer.LogoutGetter().QueryGetter().Images[MessageModelConsumer.LogoutGetter().LoginGetter(LogoutPage().Account.Provider)]);
                    ImageList.Images.Add(DispatcherObject.ResetStub(Resources.sharefolderYellow, 16));
                    ImageList.Images.Add(DispatcherObject.ResetStub(Resources.sharefolderGrey, 16));
                    ImageList.Images.Add(DispatcherObject.ResetStub(Resources.sharefolderBlue, 16));
                    ImageList.Images.Add(Resources.wintrash16x16);
                }

                // Add it with no descendants (previously specifying 'true' also loaded
                // the subfolders too - but then we would load the entire tree)...
                var node = new TreeNode(info.Name);
                node.ContextMenuStrip = _RulesParams;
                node.Tag = info;
                // The root uses the trash icon, index 5, for ParamWrapperItem objects or a folder
                // named with the localized trash text, and the provider icon, index 1, otherwise.
                node.ImageIndex = info is ParamWrapperItem || info.Name == RuleListenerFilter.MoveTest().InterruptTest("TRASH") ? 5 : 1;
                node.SelectedImageIndex = node.ImageIndex;

                // When the root's children are already known they are added at once, each with its
                // own placeholder; otherwise the root itself gets the placeholder and is loaded on
                // expand.
                if (info.DestroyMap() != null)
                {
                    foreach (var subFolder in info.DestroyMap())
                    {
                        TreeNode n = new TreeNode(subFolder.Name);
                        n.ContextMenuStrip = _RulesParams;
                        n.Tag = subFolder;
                        n.ImageIndex = ExcludeVal(subFolder);
                        n.SelectedImageIndex = n.ImageIndex;
                        RemoveVal(n);
                        node.Nodes.Add(n);
                    }
                }
                else
                {
                    // Add placeholder node...
                    RemoveVal(node);
                }
                // Expanding the first root right away fires OnAfterExpand, which starts loading if
                // the root holds a placeholder.
                Nodes.Add(node);
                Nodes[0].Expand();
            }
        }

        /// <summary>
        /// The placeholder is found later by its "VIRT" key, both by OnAfterExpand and PushPage and
        /// by RatePage, which removes it.
        /// </summary>
        private void RemoveVal(TreeNode info)
        {
            // Add place holder node...
            var virtualNode = new TreeNode();
            virtualNode.Text = "Loading...";
            virtualNode.Name = "VIRT";
            virtualNode.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().InvokeBatchProxy();
            info.Nodes.Add(virtualNode);
        }

        #endregion

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs param)
        {
            // A null label means the edit was cancelled; an unchanged label is cancelled too, so
            // only a real new name is sent to the operations object.
            if (param.Label != null && param.Label != param.Node.Text)
            {
                AccountTokenList target;
                target = param.Node.Tag as AccountTokenList;
                LogoutPage().DeleteGetter(target, param.Label);
                // Grey marks the rename as pending; RatePage resets the colour when the folder is
                // refreshed.
                param.Node.ForeColor = Color.Gray;
            }
            else
            {
                param.CancelEdit = true;
            }

            base.OnAfterLabelEdit(param);
        }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs i)
        {
            var owner = i.Node.Tag as AccountTokenList;
            // We can't rename shared contracts...
            if (owner == null ||
                owner.PostMap() == null)
            {
                // Editing is refused for anything that is not a folder or whose PostMap result is
                // null.
                i.CancelEdit = true;
            }
            base.OnBeforeLabelEdit(i);
        }

        protected override void OnMouseUp(MouseEventArgs item)
        {
            _GlobalParams = new Point(item.X, item.Y);
            base.OnMouseUp(item);
        }

        /// <summary>
        /// Only nodes still holding a placeholder are loaded. When PatchMap is true the role object
        /// loads the folder with the node; otherwise the children already in memory are synced at
        /// once by RatePage.
        /// </summary>
        protected override void OnAfterExpand(TreeViewEventArgs config)
        {
            base.OnAfterExpand(config);
            if (config.Node.Nodes.ContainsKey("VIRT"))
            {
                var param = (AccountTokenList)config.Node.Tag;
                if (param.PatchMap())
                {
                    CallPage().ViewExporter(param, config.Node);
                }
                else
                    RatePage(config.Node);
            }
        }

        /// <summary>
        /// Time of the last auto-scroll step while dragging, used to throttle scrolling to one step
        /// per 300 ms.
        /// </summary>
        private DateTime _ServiceParams = DateTime.MinValue;
        /// <summary>
        /// Packs the dragged node's object into a drag data object; when none is produced the drag
        /// does not start.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs param)
        {
            var accounts = new List<PrototypeCode>();
            accounts.Add((((TreeNode)param.Item).Tag as PrototypeCode));
            var dataObject = StrategyDatabase.ReadParser().ForgotParser(accounts);
            if (dataObject != null)
                DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move);
            base.OnItemDrag(param);
        }
        /// <summary>
        /// Accepts the drag as a move on entry; OnDragOver then sets the real effect for each node
        /// it passes.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs item)
        {
            item.Effect = DragDropEffects.Move;
            base.OnDragEnter(item);
        }

        /// <summary>
        /// Auto-scrolls while dragging: a point within 20 pixels of the top reveals the previous
        /// visible node, and one within 30 pixels of the bottom reveals the next. For example, at Y
        /// = 10 with the last step 400 ms ago, one node scrolls in and the timer restarts.
        /// </summary>
        private void ResolveVal(TreeNode last, Point visitor)
        {
            // Scroll the tree...
            if (visitor.Y < 20)
            {
                if (last.PrevVisibleNode != null)
                {
                    if ((DateTime.UtcNow - _ServiceParams) > new TimeSpan(0, 0, 0, 0, 300))
                    {
                        last.PrevVisibleNode.EnsureVisible();
                        _ServiceParams = DateTime.UtcNow;
                    }
                }
            }
            if (visitor.Y > (Size.Height - 30))
            {
                if (last.NextVisibleNode != null)
                {
                    if ((DateTime.UtcNow - _ServiceParams) > new TimeSpan(0, 0, 0, 0, 300))
                    {
                        last.NextVisibleNode.EnsureVisible();
                        _ServiceParams = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Drag coordinates are in screen space, so they are converted to client space before the
        /// hit test.
        /// </summary>
        protected override void OnDragOver(DragEventArgs task)
        {
            Point p = new Point();
            p.X = task.X;
            p.Y = task.Y;
            p = this.PointToClient(p);
            var nodeAt = GetNodeAt(p.X, p.Y);
            if (nodeAt == null)
            {
                task.Effect = DragDropEffects.None;
                QueryPage(null);
                return;
            }
            ResolveVal(nodeAt, p);
            var account = ((AccountTokenList)nodeAt.Tag);
            // Bit 2 of KeyState is the right mouse button; it is sampled on every drag-over so the
            // drop knows how the drag was made.
            _QueueParams = (task.KeyState & 2) == 2;
            // The static check decides the allowed effect for this folder, and only a node with an
            // allowed effect is highlighted as the target.
            task.Effect = DefinitionTokenizer.CloneAuthentication(task, account);
            if (task.Effect != DragDropEffects.None && (nodeAt != null && nodeAt.Tag is AccountTokenList))
            {
                QueryPage(nodeAt);
            }
            else
            {
                QueryPage(null);
            }
            base.OnDragOver(task);
        }
        /// <summary>
        /// The drop arguments and target folder are stored in a DropState so the copy and move menu
        /// handlers can still use them after this method has returned.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs param)
        {
            DescriptorParams.DropState dropState = new DescriptorParams.DropState();
            dropState.m_TagProcessor = param;
            dropState.procProcessor = this;
            {
                QueryPage(null);
                Point p = new Point();
                p.X = dropState.m_TagProcessor.X;
                p.Y = dropState.m_TagProcessor.Y;
                p = this.PointToClient(p);
                var nodeAt = GetNodeAt(p.X, p.Y);
                if (nodeAt != null)
                {
                    dropState.m_ProductProcessor = (AccountTokenList)nodeAt.Tag;
                    // Right mouse button drag = ask for copy or move...
                    if (_QueueParams)
                    {
                        // A right-button drop shows a copy or move menu at the drop point, and the
                        // transfer runs only when an item is chosen; a left-button drop transfers
                        // at once with the effect set during drag-over.
                        ContextMenuStrip cms = new ContextMenuStrip();
                        cms.Items.Add(RuleListenerFilter.MoveTest().InterruptTest("COPY"), RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null), dropState.InsertProxy);
                        cms.Items.Add(RuleListenerFilter.MoveTest().InterruptTest("MOVE"), RuleStrategy.InsertStatus("cortar16x16.png", 16, this, null), dropState.SearchProxy);
                        cms.Show(dropState.m_TagProcessor.X, dropState.m_TagProcessor.Y);
                    }
                    else
                    {
                        DefinitionTokenizer.NewAuthentication(dropState.m_ProductProcessor, dropState.m_TagProcessor, CallPage().CustomizeVal(), CallPage().EncryptFileNames, CallPage().EncryptFolderNames, CallPage().ManageVal());
                    }
                    base.OnDragDrop(dropState.m_TagProcessor);
                }
                else
                {
                    dropState.m_TagProcessor.Effect = System.Windows.Forms.DragDropEffects.None;
                    QueryPage(null);
                }
            }
        }

        /// <summary>
        /// Holds one drop's arguments, target and tree for the deferred copy and move menu items;
        /// each handler sets the effect before it starts the same transfer call.
        /// </summary>
        private sealed class DropState
        {
            #region Methods

            internal void InsertProxy(object o, EventArgs a)
            {
                m_TagProcessor.Effect = DragDropEffects.Copy;

                DefinitionTokenizer.NewAuthentication(m_ProductProcessor, m_TagProcessor, procProcessor.CallPage().CustomizeVal(), procProcessor.CallPage().EncryptFileNames, procProcessor.CallPage().EncryptFolderNames, procProcessor.CallPage().ManageVal());
            }
            internal void SearchProxy(object o, EventArgs a)
            {
                m_TagProcessor.Effect = DragDropEffects.Move;

                DefinitionTokenizer.NewAuthentication(m_ProductProcessor, m_TagProcessor, procProcessor.CallPage().CustomizeVal(), procProcessor.CallPage().EncryptFileNames, procProcessor.CallPage().EncryptFolderNames, procProcessor.CallPage().ManageVal());
            }
            #endregion
            #region Fields

            public System.Windows.Forms.DragEventArgs m_TagProcessor;
            public AccountTokenList m_ProductProcessor;
            public DescriptorParams procProcessor;

            #endregion
        }
        /// <summary>
        /// Clears the drop highlight when the drag leaves the control.
        /// </summary>
        protected override void OnDragLeave(EventArgs last)
        {
            QueryPage(null);
        }

        #region UI API

        /// <summary>
        /// Refreshes both given folders by locating their nodes; the bool argument is not used.
        /// </summary>
        public void CountVal(AccountTokenList init, bool issecond, AccountTokenList tag)
        {
            ConcatPage(init, null);
            ConcatPage(tag, null);
        }

        /// <summary>
        /// Returns the display name. It decrypts only when decrypting is switched on, a password is
        /// set and the name has an encrypted suffix.
        /// </summary>
        private string RevertVal(AccountTokenList item)
        {
            string name = item.Name;
            // Check validity...
            if (propertyParams &&
                !string.IsNullOrEmpty(LogoutPage().Account.Password))
            {
                // The name is turned back from its file-name-safe form ('_' to '+', '-' to '/')
                // and the suffix is removed before it is decrypted. Only a result ending in the
                // 6-character "-vrfy-" marker counts as valid; the marker is removed and the plain
                // name is stored on the folder, and any other result shows the raw name.
                if (name.EndsWith(".cloudencoded2") || name.EndsWith(".cl2"))
                {
                    string name2 = StringEncryption.Decrypt(name.Replace("_", "+").Replace("-", "/").Replace(".cloudencoded2", "").Replace(".cl2", ""), LogoutPage().Account.Password, false);
                    if (name2.EndsWith("-vrfy-"))
                    {
                        name2 = name2.Remove(name2.Length - 6);
                        item.InvokeMap(name2);
                        return name2;
                    }
                    return name;
                }
            }
            return name;
        }

        /// <summary>
        /// Syncs one node with its folder: it refreshes the text and colour, then replaces the
        /// placeholder with the current subfolder list. If the list is still null, the node keeps
        /// its placeholder and nothing more changes.
        /// </summary>
        private void RatePage(TreeNode i)
        {
            var param = ((AccountTokenList)i.Tag);

            string j = RevertVal(param);
            if (i.Text != j)
            {
                i.Text = j;
            }
            if (i.ForeColor != Color.Empty && i.ForeColor != this.ForeColor)
            {
                i.ForeColor = Color.Empty;
            }

            if (param.DestroyMap() == null) return;

            i.Nodes.RemoveByKey("VIRT");

            // Get existing nodes for refresh...
            List<TreeNode> unusedExisting = new List<TreeNode>();
            // The list is copied under a lock on itself, and every node matched below is removed
            // from the copy, so what is left are folders without nodes. For example, nodes A and B
            // with a list of B and C remove A, refresh B and add C.
            AccountTokenList another;
            List<AccountTokenList> unusedAccount;
            lock (param.DestroyMap())
                unusedAccount = new List<AccountTokenList>(param.DestroyMap());

            foreach (TreeNode child in i.Nodes)
            {
                another = (AccountTokenList)child.Tag;

                // Removed folder?...
                if (!param.DestroyMap().Contains(another))
                {
                    // Nodes are collected and removed after the loop because the collection cannot
                    // be changed while it is enumerated.
                    unusedExisting.Add(child);
                    continue;
                }
                else
                {
                    j = RevertVal(another);
                    if (child.Text != j)
                    {
                        child.Text = j;
                    }
                    if (child.ForeColor != Color.Empty && child.ForeColor != this.ForeColor)
                    {
                        child.ForeColor = Color.Empty;
                    }
                    unusedAccount.Remove(another);
                }
            }

            // Remove deleted nodes...
            foreach (TreeNode unused in unusedExisting)
            {
                i.Nodes.Remove(unused);
            }

            foreach (AccountTokenList folder in unusedAccount)
            {
                // New subfolders get placeholders so they load only when expanded.
                TreeNode n = new TreeNode(RevertVal(folder));
                n.ContextMenuStrip = _RulesParams;
                n.Tag = folder;
                n.ImageIndex = ExcludeVal(folder);
                n.SelectedImageIndex = n.ImageIndex;
                RemoveVal(n);
                i.Nodes.Add(n);
            }
        }
        /// <summary>
        /// Refreshes the given node directly, or else finds the node for the folder; lookup errors
        /// are ignored and leave nothing refreshed.
        /// </summary>
        public void ConcatPage(AccountTokenList res, object counter)
        {
            TreeNode nodeData = null;
            if (counter != null && counter is TreeNode)
            {
                nodeData = counter as TreeNode;
                RatePage(nodeData);
            }
            else if (res != null)
            {
                try
                {
                    nodeData = PreparePage(res);
                }
                catch
                {
                }
                if (nodeData != null)
                    RatePage(nodeData);
            }
        }

        /// <summary>
        /// Searches depth-first for the node of the given folder, matched by reference. It descends
        /// only into children whose OrderBatchCreator value is a prefix of the target's, so a value
        /// of "/a/b" goes through "/a". It returns null when no branch holds the folder.
        /// </summary>
        private TreeNode PushPage(AccountTokenList last, TreeNode counter)
        {
            var j = ((AccountTokenList)counter.Tag);

            if ((object)last == (object)j) return counter;

            // An unexpanded node whose data is already loaded is synced first, so its real
            // children exist before the search goes down.
            if (counter.Nodes.ContainsKey("VIRT"))
            {
                if (j.DestroyMap() != null &&
                    j.Files != null)
                {
                    RatePage(counter);
                }
            }
            foreach (TreeNode childNode in counter.Nodes)
            {
                var child = ((AccountTokenList)childNode.Tag);
                if (child != null)
                {
                    if (last.OrderBatchCreator() != null && last.OrderBatchCreator().StartsWith(child.OrderBatchCreator()))
                    {
                        var selected = PushPage(last, childNode);
                        if (selected != null) return selected;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Starts the search at the first root whose value is a prefix of the target's, and does
        /// not try other roots after it.
        /// </summary>
        private TreeNode PreparePage(AccountTokenList last)
        {
            TreeNode j = null;
            foreach (TreeNode i in Nodes)
            {
                var child = ((AccountTokenList)i.Tag);
                if (last.OrderBatchCreator().StartsWith(child.OrderBatchCreator()))
                {
                    j = PushPage(last, i);
                    if (j != null)
                        return j;
                    else
                        break;
                }
            }
            return null;
        }
        public void LoginPage(AccountTokenList asset)
        {
            var j = PreparePage(asset);
            if (j != null)
                SelectedNode = j;
        }
        /// <summary>
        /// Restores the old target's background before highlighting the new one; passing null only
        /// clears it, and the same node again does nothing.
        /// </summary>
        private void QueryPage(TreeNode i)
        {
            if (i == _PrototypeParams) return;
            if (_PrototypeParams != null)
            {
                _PrototypeParams.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            }

            _PrototypeParams = i;

            if (_PrototypeParams != null)
            {
                _PrototypeParams.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            }
        }
        #endregion
        #region context menu API
        /// <summary>
        /// Runs as the menu opens: Paste is enabled only when the clipboard holds a file drop list
        /// or "cloudfiles" data. If the clipboard cannot be read, Paste is disabled.
        /// </summary>
        private void RestartPage(object instance, CancelEventArgs b)
        {
            try
            {
                if (!System.Windows.Forms.Clipboard.ContainsFileDropList() &&
                    !System.Windows.Forms.Clipboard.ContainsData("cloudfiles"))
                {
                    m_PrinterParams.Enabled = false;
                }
                else
                {
                    m_PrinterParams.Enabled = true;
                }
            }
            catch
            {
                m_PrinterParams.Enabled = false;
            }
        }
        /// <summary>
        /// Disposes the container, and with it the context menu and the image list, only when
        /// called from Dispose and not from a finalizer.
        /// </summary>
        protected override void Dispose(bool isinit)
        {
            if (isinit && _ContextParams != null)
            {
                _ContextParams.Dispose();
            }
            base.Dispose(isinit);
        }

        /// <summary>
        /// Creates the menu items and image list in the container, fills the menu in display order
        /// and sets default texts and icons that the constructor later overrides.
        /// </summary>
        private void AssetPage()
        {
            _ContextParams = new System.ComponentModel.Container();

            ComponentResourceManager box = new ComponentResourceManager(typeof(DescriptorParams));
            this._RulesParams = new ContextMenuStrip(_ContextParams);
            this.visitorParams = new ToolStripMenuItem();
            this._ConfigurationParams = new ToolStripSeparator();
            this._EventParams = new ToolStripMenuItem();
            this.consumerParams = new ToolStripMenuItem();
            this.m_PrinterParams = new ToolStripMenuItem();
            this.attrParams = new ToolStripSeparator();
            this._ContainerParams = new ToolStripMenuItem();
            this.exceptionParams = new ToolStripMenuItem();
            this._ParserParams = new ToolStripSeparator();
            this.m_MappingParams = new ToolStripMenuItem();
            this.m_MerchantParams = new ToolStripSeparator();
            this.getterParams = new ToolStripMenuItem();
            this.m_ComposerParams = new ImageList(this._ContextParams);
            this.authenticationParams = new ToolStripMenuItem();
            this.invocationParams = new ToolStripSeparator();
            this._RulesParams.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenu
            // 
            this._RulesParams.Items.AddRange(new ToolStripItem[] {
            this.visitorParams,
            this._ConfigurationParams,
            this._EventParams,
            this.consumerParams,
            this.m_PrinterParams,
            this.attrParams,
            this._ContainerParams,
            this.exceptionParams,
            this._ParserParams,
            this.m_MappingParams,
            this.m_MerchantParams,
            this.authenticationParams,
            this.invocationParams,
            this.getterParams});
            // The Opening handler updates the Paste item each time before the menu is shown.
            this._RulesParams.Name = "contextMenu";
            this._RulesParams.Size = new Size(135, 226);
            this._RulesParams.Opening += new System.ComponentModel.CancelEventHandler(RestartPage);
            // 
            // toolStripMenuItemExpand
            // 
            this.visitorParams.Name = "toolStripMenuItemExpand";
            this.visitorParams.Size = new Size(134, 22);
            this.visitorParams.Text = "Expand";
            // 
            // toolStripSeparator1
            // 
            this._ConfigurationParams.Name = "toolStripSeparator1";
            this._ConfigurationParams.Size = new Size(131, 6);
            // 
            // toolStripMenuItemCut
            // 
            this._EventParams.Image = global::CloudClient.Properties.Resources.cortar16x16;
            this._EventParams.Name = "toolStripMenuItemCut";
            this._EventParams.Size = new Size(134, 22);
            this._EventParams.Text = "Cut";
            // 
            // toolStripMenuItemCopy
            // 
            this.consumerParams.Image = global::CloudClient.Properties.Resources.copiar16x16;
            this.consumerParams.Name = "toolStripMenuItemCopy";
            this.consumerParams.Size = new Size(134, 22);
            this.consumerParams.Text = "Copy";
            // 
            // toolStripMenuItemPaste
            // 
            this.m_PrinterParams.Image = global::CloudClient.Properties.Resources.paste16x16;
            this.m_PrinterParams.Name = "toolStripMenuItemPaste";
            this.m_PrinterParams.Size = new Size(134, 22);
            this.m_PrinterParams.Text = "Paste";
            // 
            // toolStripSeparator2
            // 
            this.attrParams.Name = "toolStripSeparator2";
            this.attrParams.Size = new Size(131, 6);
            // 
            // toolStripMenuItemDelete
            // 
            this._ContainerParams.Image = global::CloudClient.Properties.Resources.borrar16x16;
            this._ContainerParams.Name = "toolStripMenuItemDelete";
            this._ContainerParams.Size = new Size(134, 22);
            this._ContainerParams.Text = "Delete";
            // 
            // toolStripMenuItemRename
            // 
            this.exceptionParams.Image = global::CloudClient.Properties.Resources.rename16x16;
            this.exceptionParams.Name = "toolStripMenuItemRename";
            this.exceptionParams.Size = new Size(134, 22);
            this.exceptionParams.Text = "Rename";
            // 
            // toolStripSeparator3
            // 
            this._ParserParams.Name = "toolStripSeparator3";
            this._ParserParams.Size = new Size(131, 6);
            // 
            // toolStripMenuItemNewFolder
            // 
            this.m_MappingParams.Image = global::CloudClient.Properties.Resources.crearcarpeta16x16;
            this.m_MappingParams.Name = "toolStripMenuItemNewFolder";
            this.m_MappingParams.Size = new Size(134, 22);
            this.m_MappingParams.Text = "New Folder";
            // 
            // toolStripSeparator4
            // 
            this.m_MerchantParams.Name = "toolStripSeparator4";
            this.m_MerchantParams.Size = new Size(131, 6);
            // 
            // toolStripMenuItemProperties
            // 
            this.getterParams.Image = global::CloudClient.Properties.Resources.propierties16x16;
            this.getterParams.Name = "toolStripMenuItemProperties";
            this.getterParams.Size = new Size(134, 22);
            this.getterParams.Text = "Properties";
            // 
            // imageListTree
            // 
            this.m_ComposerParams.ImageStream = ((ImageListStreamer)(box.GetObject("imageListTree.ImageStream")));
            this.m_ComposerParams.TransparentColor = System.Drawing.Color.Transparent;
            this.m_ComposerParams.Images.SetKeyName(0, "Folder 003.ico");
            // 
            // toolStripMenuItemSearch
            // 
            this.authenticationParams.Image = global::CloudClient.Properties.Resources.lupa16x16;
            this.authenticationParams.Name = "toolStripMenuItemSearch";
            this.authenticationParams.Size = new Size(134, 22);
            this.authenticationParams.Text = "Search";
            // 
            // toolStripSeparator5
            // 
            this.invocationParams.Name = "toolStripSeparator5";
            this.invocationParams.Size = new Size(131, 6);
            LineColor = Color.Black;
            this._RulesParams.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
