/*
 * Shows a folder hierarchy as a lazily loaded WinForms tree, with a context menu, clipboard
 * cut/copy/paste and drag-and-drop for file operations. Each node's Tag holds the
 * InitializerAttributeService it displays, and OrderBatchCreator() on that object supplies the
 * path used for every disk operation. SortInitializer adds a root and one level of children; every
 * unloaded node carries a "VIRT" placeholder child, and ForgotInitializer swaps it for real
 * children on expansion or during a search. Menu actions target the node under the last mouse-up
 * point rather than SelectedNode. After copies, moves, deletes or new folders, the affected nodes
 * are refreshed and resynced, and handlers registered through RevertInitializer are notified.
 */
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using System;
using System.Collections.Generic;
using AirExplorer.Annotations;
using AirExplorer.Containers;
using AirExplorer.Filter;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AirExplorer.Items;
using AirExplorer.Expressions;
using AirExplorer.Services;
using System.Windows.Forms;
using AirExplorer.Serialization;
using CloudClient;

namespace AirExplorer.Classes
{
    internal class CollectionSchema : TreeView
    {
        private TreeNode m_SchemaSchema;
        /// <summary>
        /// Client coordinates of the last mouse-up, set in OnMouseUp; every menu handler resolves
        /// its target with GetNodeAt on this point, so actions hit the node that was clicked, which
        /// can differ from SelectedNode.
        /// </summary>
        private Point _StrategySchema;
        /// <summary>
        /// Multicast listener list, changed without locks by RevertInitializer and RateSetter and
        /// invoked after a delete (with the deleted item's AddTests() value) and after a folder is
        /// created (with the parent service).
        /// </summary>
        private ExporterSchema _PredicateSchema;
        /// <summary>
        /// Node currently painted as the drop target; CheckInitializer restores its BackColor
        /// before moving the highlight, so at most one node is highlighted.
        /// </summary>
        private TreeNode _CodeSchema;
        /// <summary>
        /// Supplies the tree's ImageList and, through OrderIndexer, the icon index for each
        /// service.
        /// </summary>
        private ServiceExpressionContainer templateSchema;
        /// <summary>
        /// True when the right mouse button (KeyState bit 2) was held on the last DragOver;
        /// OnDragDrop then asks Copy or Move through a popup instead of dropping directly.
        /// </summary>
        private bool m_SystemSchema;

        /// <summary>
        /// Owns the context menu created in RemoveInitializer; disposing it in Dispose disposes
        /// that menu.
        /// </summary>
        private IContainer requestSchema;
        /// <summary>
        /// One context menu shared by every node, assigned in SortInitializer and
        /// ForgotInitializer.
        /// </summary>
        private ContextMenuStrip m_ClientSchema;
        private ToolStripMenuItem m_ImporterSchema;
        private ToolStripMenuItem m_ThreadSchema;
        private ToolStripMenuItem m_AlgoSchema;
        private ToolStripSeparator m_FieldSchema;
        private ToolStripMenuItem serializerSchema;
        private ToolStripMenuItem _ParamSchema;
        private ToolStripMenuItem _HelperSchema;
        private ToolStripSeparator processorSchema;
        private ToolStripMenuItem m_DescriptorSchema;
        private ToolStripSeparator _MapperSchema;
        private ToolStripSeparator globalSchema;
        private ToolStripMenuItem m_IteratorSchema;

        /// <summary>
        /// Adds a listener without a lock: it combines the delegate it last read with v and stores
        /// the result only if the field still holds that same delegate. If another thread changed
        /// the field in between, CompareExchange returns the newer value and the loop retries with
        /// it, so no concurrent add or remove is lost.
        /// </summary>
        [SpecialName]
        internal void RevertInitializer(ExporterSchema v)
        {
            ExporterSchema schema = this._PredicateSchema;
            ExporterSchema schema2;
            do
            {
                schema2 = schema;
                ExporterSchema value = (ExporterSchema)Delegate.Combine(schema2, v);
                schema = Interlocked.CompareExchange<ExporterSchema>(ref this._PredicateSchema, value, schema2);
            }
            while (schema != schema2);
        }

        /// <summary>
        /// Removes a listener using the same compare-and-retry loop as RevertInitializer.
        /// Delegate.Remove removes the last matching occurrence, leaves the list unchanged when
        /// asset is absent, and yields null when the last handler goes, which the invoking code
        /// checks for.
        /// </summary>
        [SpecialName]
        internal void RateSetter(ExporterSchema asset)
        {
            ExporterSchema schema = this._PredicateSchema;
            ExporterSchema schema2;
            do
            {
                schema2 = schema;
                ExporterSchema value = (ExporterSchema)Delegate.Remove(schema2, asset);
                schema = Interlocked.CompareExchange<ExporterSchema>(ref this._PredicateSchema, value, schema2);
            }
            while (schema != schema2);
        }

        /// <summary>
        /// Exposes the shared node context menu so other code can reach its items.
        /// </summary>
        [SpecialName]
        public ContextMenuStrip ResolveInitializer()
        {
            return this.m_ClientSchema;
        }

        /// <summary>
        /// RemoveInitializer must run first because it creates the menu and items that the
        /// following lines configure; touching them earlier would throw NullReferenceException.
        /// </summary>
        public CollectionSchema()
        {
            this.RemoveInitializer();

            this.m_ClientSchema.PrintStatus();
            m_SchemaSchema = new TreeNode();
            this.HideSelection = false;
            this.ShowLines = false;
            this.FullRowSelect = true;
            this.AllowDrop = true;
            this.LabelEdit = true;
            this.Sorted = true;
            this.templateSchema = new ServiceExpressionContainer(ThumbSize.Small);
            this.templateSchema.proxyIdentifier.InitStatus(this);
            this.ImageList = this.templateSchema.proxyIdentifier;
            // Replaces the resource images assigned in RemoveInitializer with 16-pixel images
            // produced by InsertStatus from these file names.
            this.m_ThreadSchema.Image = "borrar16x16.png".InsertStatus(16, this);
            this._ParamSchema.Image = "copiar16x16.png".InsertStatus(16, this);
            this._HelperSchema.Image = "paste16x16.png".InsertStatus(16, this);
            this.serializerSchema.Image = "cortar16x16.png".InsertStatus(16, this);
            this.m_ImporterSchema.Image = "crearcarpeta16x16.png".InsertStatus(16, this);
            this.m_DescriptorSchema.Image = "rename16x16.png".InsertStatus(16, this);
            this.m_IteratorSchema.Image = "propiedades16x16.png".InsertStatus(16, this);
            // Handler map: Expand toggles, New Folder creates a subfolder, Delete removes, Copy
            // and Cut fill the clipboard, Paste runs the file operation, Properties opens details,
            // Rename starts label editing.
            this.m_AlgoSchema.Click += new EventHandler(this.ViewInitializer);
            this.m_ImporterSchema.Click += new EventHandler(this.MoveInitializer);
            this.m_ThreadSchema.Click += new EventHandler(this.DeleteInitializer);
            this._ParamSchema.Click += new EventHandler(this.FillInitializer);
            this.serializerSchema.Click += new EventHandler(this.TestInitializer);
            this._HelperSchema.Click += new EventHandler(this.PublishInitializer);
            this.m_IteratorSchema.Click += new EventHandler(this.ListInitializer);
            this.m_DescriptorSchema.Click += new EventHandler(this.AddInitializer);

            // Custom comparer decides the order of sibling nodes; FlushInitializer then replaces
            // the default captions set in RemoveInitializer.
            this.TreeViewNodeSorter = new ProducerModelConsumer();
            this.FlushInitializer();
        }

        /// <summary>
        /// Looks up each menu caption by key through RuleListenerFilter.MoveTest(); public so
        /// callers can re-apply captions on the existing menu without rebuilding it.
        /// </summary>
        public void FlushInitializer()
        {
            m_AlgoSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("EXPAND");
            m_ImporterSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER");
            m_ThreadSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
            _ParamSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("COPY");
            serializerSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("CUT");
            _HelperSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("PASTE");
            m_IteratorSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES");
            m_DescriptorSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("RENAME");
        }

        /// <summary>
        /// Rename action: it only opens the label editor, and the rename itself happens in
        /// OnAfterLabelEdit. Nodes whose ChangeTests() returns true are left uneditable, matching
        /// the check in OnBeforeLabelEdit.
        /// </summary>
        private void AddInitializer(object i, EventArgs second)
        {
            var node = this.GetNodeAt(this._StrategySchema);
            if (node == null)
                return;
            if (!((InitializerAttributeService)((IssuerCollection)node.Tag)).ChangeTests())
            {
                node.BeginEdit();
            }
        }

        /// <summary>
        /// Properties action: passes the clicked node's path to StatusBaseExpression.InitFilter.
        /// </summary>
        private void ListInitializer(object i, EventArgs attr)
        {
            var node = this.GetNodeAt(this._StrategySchema);
            if (node == null)
                return;
            StatusBaseExpression.InitFilter(((IssuerCollection)node.Tag).OrderBatchCreator());
        }

        /// <summary>
        /// Paste action: runs only when the clipboard holds a file drop list, and copies or moves
        /// those files into the clicked node's folder, then resyncs the tree.
        /// </summary>
        private void PublishInitializer(object setup, EventArgs map)
        {
            if (Clipboard.ContainsFileDropList())
            {
                var node = this.GetNodeAt(this._StrategySchema);
                if (node == null) return;
                IssuerCollection pce = (IssuerCollection)node.Tag;

                DataObject dataObject = Clipboard.GetDataObject() as DataObject;
                // "Preferred DropEffect" is the standard shell clipboard format telling whether
                // files were cut or copied; its first four bytes form a little-endian DWORD.
                MemoryStream memoryStream = dataObject.GetData("Preferred DropEffect") as MemoryStream;
                bool isCut = false;
                if (memoryStream != null)
                {
                    byte[] dropEffect = new byte[4];
                    memoryStream.Read(dropEffect, 0, 4);
                    // A DWORD of exactly 2, bytes {2,0,0,0}, as written by TestInitializer, marks
                    // a cut and selects FO_MOVE; any other value, such as {1,0,0,0}, or a missing
                    // stream leaves isCut false and selects FO_COPY.
                    isCut = (dropEffect[0] == 2 && dropEffect[1] == 0 && dropEffect[2] == 0 && dropEffect[3] == 0);
                }

                StringCollection sc = dataObject.GetFileDropList();
                string[] fileOps = new string[sc.Count];
                sc.CopyTo(fileOps, 0);

                // Sources are every clipboard path, the single destination is the target node's
                // path, and the control's Handle is handed over as the owner window.
                ConfigValueAnnotation operation = new ConfigValueAnnotation();
                operation.identifierAdvisor = fileOps;
                operation._ObjectAdvisor = new string[] { pce.OrderBatchCreator() };
                if (!isCut)
                    operation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_COPY;
                else
                    operation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_MOVE;
                operation.singletonAdvisor = this.Handle;
                // On success the target service is refreshed and its node resynced; for a cut, the
                // folder that held the first source path is found in the tree and resynced too, so
                // moved items disappear there.
                if (operation.LoginReader())
                {
                    ((InitializerAttributeService)pce).Refresh(false);
                    ForgotInitializer(node);
                    if (isCut)
                    {
                        TreeNode prevNode = CancelInitializer(Path.GetDirectoryName(fileOps[0]));
                        if (prevNode != null)
                        {
                            ((InitializerAttributeService)prevNode.Tag).Refresh(false);
                            ForgotInitializer(prevNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cut action: places the clicked node's path on the clipboard together with a move drop
        /// effect, so a paste here or in another program that honours the format moves instead of
        /// copies.
        /// </summary>
        private void TestInitializer(object asset, EventArgs caller)
        {
            StringCollection paths = new StringCollection();

            var node = this.GetNodeAt(this._StrategySchema);
            if (node == null) return;
            IssuerCollection pce = (IssuerCollection)node.Tag;
            paths.Add(pce.OrderBatchCreator());

            if (paths.Count > 0)
            {
                // DWORD value 2 in little-endian order, the move effect that PublishInitializer
                // checks for.
                byte[] dropEffect = new byte[] { 2, 0, 0, 0 };
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(dropEffect, 0, dropEffect.Length);

                DataObject dataObject = new DataObject();
                dataObject.SetFileDropList(paths);
                dataObject.SetData("Preferred DropEffect", memoryStream);

                Clipboard.Clear();
                // Passing true keeps the data on the clipboard after this application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
        }

        /// <summary>
        /// Copy action: same as cut but without the drop-effect stream, so PublishInitializer falls
        /// back to FO_COPY.
        /// </summary>
        private void FillInitializer(object v, EventArgs pol)
        {
            StringCollection paths = new StringCollection();
            var node = this.GetNodeAt(this._StrategySchema);
            if (node != null)
            {
                IssuerCollection pce = (IssuerCollection)node.Tag;
                paths.Add(pce.OrderBatchCreator());

                if (paths.Count > 0)
                {
                    DataObject dataObject = new DataObject();
                    dataObject.SetFileDropList(paths);

                    Clipboard.Clear();
                    Clipboard.SetDataObject(dataObject, true);
                }
            }
        }

        /// <summary>
        /// Expand action: toggles the clicked node; expanding fires OnAfterExpand, which loads
        /// placeholder children.
        /// </summary>
        private void ViewInitializer(object def, EventArgs cfg)
        {
            var node = this.GetNodeAt(this._StrategySchema);
            if (node == null)
                return;
            if (!node.IsExpanded)
                node.Expand();
            else
                node.Collapse();
        }

        /// <summary>
        /// Adds WS_EX_COMPOSITED (0x02000000), which makes Windows paint the window and its
        /// children double-buffered to reduce flicker while the tree redraws.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams mRet = base.CreateParams;
                mRet.ExStyle |= 0x02000000;
                return mRet;
            }
        }

        /// <summary>
        /// Records the point for every button before base handling, so menu handlers later find the
        /// node under it.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs setup)
        {
            this._StrategySchema = new Point(setup.X, setup.Y);
            base.OnMouseUp(setup);
        }

        /// <summary>
        /// Delete action: items with ChangeTests() true are skipped, and the node is removed only
        /// when Delete() reports success. pce stays referenced after node.Remove(), so listeners
        /// still receive its AddTests() value.
        /// </summary>
        private void DeleteInitializer(object asset, EventArgs attr)
        {
            var node = this.GetNodeAt(_StrategySchema);
            if (node != null)
            {
                InitializerAttributeService pce = (InitializerAttributeService)node.Tag;

                if (!pce.ChangeTests())
                {
                    if (pce.Delete())
                    {
                        node.Remove();
                        if (_PredicateSchema != null)
                            _PredicateSchema(pce.AddTests());
                    }
                }
            }
        }

        /// <summary>
        /// New Folder action: prompts for a name with a caption built from the node text; an empty
        /// name or a cancelled dialog does nothing.
        /// </summary>
        private void MoveInitializer(object info, EventArgs caller)
        {
            string name = "";
            var node = this.GetNodeAt(_StrategySchema);
            if (node != null)
            {
                if (ProcessorWrapperItem.InterruptSpecification(RuleListenerFilter.MoveTest().ViewTest("CREATESUBFOLDERFOR", new object[] { node.Text}), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDERNAME"), ref name) == DialogResult.OK)
                {
                    if (name.Length > 0)
                    {
                        InitializerAttributeService pce = (InitializerAttributeService)node.Tag;
                        // When StopTests succeeds the node is resynced so the new folder appears;
                        // the loop then selects the child whose text equals the name. Listeners
                        // are notified for any confirmed non-empty name, whether StopTests
                        // returned true or not.
                        if (pce.StopTests(name))
                            ForgotInitializer(node);
                        foreach (TreeNode item in node.Nodes)
                        {
                            if (item.Text == name)
                                this.SelectedNode = item;
                        }
                        if (_PredicateSchema != null) _PredicateSchema(pce);
                    }
                }
            }
        }

        protected override void InitLayout()
        {
            base.InitLayout();
        }

        /// <summary>
        /// Adds one root node for reference with its direct children loaded; deeper levels wait for
        /// expansion. ItemHeight is the measured text height plus 6 pixels, e.g. a 13-pixel line
        /// gives rows of 19.
        /// </summary>
        internal void SortInitializer(InitializerAttributeService reference)
        {
            Size fontHeight = TextRenderer.MeasureText("TEST", this.Font);
            this.ItemHeight = fontHeight.Height + 6;
            // Both StatusBaseExpression calls use this.Handle, which creates the window handle if
            // it does not exist yet.
            if (DicUtilsInstance.SearchIndexer().FindIndexer())
                StatusBaseExpression.FillStub(this.Handle, DicUtilsInstance.SearchIndexer().PatchIndexer());
            StatusBaseExpression.CancelStub(this.Handle, "explorer", null);
            TreeNode node = new TreeNode((reference.Name));
            node.ContextMenuStrip = this.m_ClientSchema;
            node.Tag = reference;
            node.ImageIndex = templateSchema.OrderIndexer(reference);
            node.SelectedImageIndex = node.ImageIndex;
            // Each child gets a "VIRT" placeholder so it shows an expand button without its own
            // children being read.
            foreach (var child in reference.ResetTests())
            {
                TreeNode cnode = new TreeNode(child.Name);
                cnode.ContextMenuStrip = this.m_ClientSchema;
                cnode.Tag = child;
                cnode.ImageIndex = cnode.SelectedImageIndex = templateSchema.OrderIndexer(child);
                GetInitializer(cnode);
                node.Nodes.Add(cnode);
            }
            // With Sorted on, the new root is inserted in sorted order, so Nodes[0] is whichever
            // root sorts first. The root has no placeholder, so expanding it does not reload.
            Nodes.Add(node);
            Nodes[0].Expand();
        }

        /// <summary>
        /// Adds the placeholder child whose Name "VIRT" is the key every lazy-loading check looks
        /// for with ContainsKey; its blue "Loading..." text is what an unloaded node shows.
        /// </summary>
        private void GetInitializer(TreeNode item)
        {
            TreeNode node = new TreeNode();
            node.Text = "Loading...";
            node.Name = "VIRT";
            node.ForeColor = Color.Blue;
            item.Nodes.Add(node);
        }

        /// <summary>
        /// Loads children on the first expansion only, since ForgotInitializer removes the
        /// placeholder and later expansions find no "VIRT" key.
        /// </summary>
        protected override void OnAfterExpand(TreeViewEventArgs task)
        {
            base.OnAfterExpand(task);
            if (task.Node.Nodes.ContainsKey("VIRT"))
                ForgotInitializer(task.Node);
        }

        /// <summary>
        /// When a node is selected whose path no longer exists on disk, it is removed and base is
        /// skipped, so no AfterSelect event is raised for it. Items with ChangeTests() true bypass
        /// the existence check; any exception, such as a Tag of another type, is swallowed and
        /// selection proceeds normally.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs reference)
        {
            try
            {
                InitializerAttributeService ser = (InitializerAttributeService)reference.Node.Tag;
                if (!Directory.Exists(ser.OrderBatchCreator()) && !ser.ChangeTests())
                {
                    reference.Node.Remove();
                    return;
                }
            }
            catch { }
            base.OnAfterSelect(reference);
        }

        /// <summary>
        /// Reconciles a node's children with its service's current child list: it syncs the label,
        /// drops the placeholder, loads children with Refresh(false) if none are cached, and
        /// removes the node entirely if the list is still null. Existing child nodes whose service
        /// is still listed are kept and relabelled, unlisted ones are removed, and the leftover
        /// services become new nodes with placeholders. Example: services {A,B,C} and nodes {A,D}
        /// give: A kept, D removed, B and C added.
        /// </summary>
        private void ForgotInitializer(TreeNode ident)
        {
            InitializerAttributeService rootService = (InitializerAttributeService)ident.Tag;
            if (ident.Text != rootService.Name)
                ident.Text = rootService.Name;
            ident.Nodes.RemoveByKey("VIRT");
            if (rootService.ResetTests() == null)
                rootService.Refresh(false);
            if (rootService.ResetTests() == null)
            {
                ident.Remove();
                return;
            }
            List<InitializerAttributeService> children = new List<InitializerAttributeService>(rootService.ResetTests());
            // Removals are collected first because changing ident.Nodes while enumerating it would
            // throw InvalidOperationException.
            List<TreeNode> toRemove = new List<TreeNode>();
            foreach (TreeNode node in ident.Nodes)
            {
                InitializerAttributeService child = ((InitializerAttributeService)node.Tag);
                // Matching goes through the collection's Contains, so it follows the service
                // type's equality; services matched here are taken out of children so only new
                // ones remain for the next loop.
                if (rootService.ResetTests().Contains(child))
                {
                    if (node.Text != child.Name)
                        node.Text = child.Name;
                    children.Remove(child);
                }
                else
                {
                    toRemove.Add(node);
                }
            }
            foreach (var child in toRemove)
            {
                ident.Nodes.Remove(child);
            }
            foreach (var child in children)
            {
                TreeNode cnode = new TreeNode(child.Name);
                cnode.ContextMenuStrip = this.m_ClientSchema;
                cnode.Tag = child;
                cnode.ImageIndex = cnode.SelectedImageIndex = templateSchema.OrderIndexer(child);
                GetInitializer(cnode);
                ident.Nodes.Add(cnode);
            }
        }

        /// <summary>
        /// Depth-first search for the node whose Tag equals info under map. A placeholder node is
        /// loaded only when info's path contains that node's path, so the search opens the branches
        /// along the way to info and skips unloaded branches off that route; e.g. for target
        /// C:\a\b, an unloaded C:\a is loaded and searched while an unloaded C:\x is not.
        /// </summary>
        private TreeNode InterruptInitializer(InitializerAttributeService info, TreeNode map)
        {
            InitializerAttributeService rootIssuer = (InitializerAttributeService)map.Tag;
            if (info == rootIssuer)
                return map;
            if (map.Nodes.ContainsKey("VIRT"))
            {
                if (rootIssuer.OrderBatchCreator() != null && info.OrderBatchCreator().Contains(rootIssuer.OrderBatchCreator()))
                    ForgotInitializer(map);
            }
            if (!map.Nodes.ContainsKey("VIRT"))
            {
                foreach (TreeNode node in map.Nodes)
                {
                    TreeNode found = InterruptInitializer(info, node);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches each root in order with InterruptInitializer and returns the first match, or
        /// null if none.
        /// </summary>
        private TreeNode ComputeInitializer(InitializerAttributeService item)
        {
            TreeNode found = null;
            foreach (TreeNode node in this.Nodes)
            {
                found = this.InterruptInitializer(item, node);
                if (found != null)
                {
                    return found;
                }
            }

            return found;
        }

        /// <summary>
        /// Same lazy depth-first search as InterruptInitializer but matches by exact path string
        /// instead of service identity; a null Tag or any exception ends that branch with null.
        /// </summary>
        private TreeNode ReadInitializer(string reference, TreeNode b)
        {
            try
            {
                InitializerAttributeService issuerCollection = (InitializerAttributeService)b.Tag;
                if (issuerCollection == null) return null;
                if (reference == issuerCollection.OrderBatchCreator())
                    return b;
                if (b.Nodes.ContainsKey("VIRT"))
                {
                    if (reference.Contains(issuerCollection.OrderBatchCreator()))
                        ForgotInitializer(b);
                }
                if (!b.Nodes.ContainsKey("VIRT"))
                {
                    foreach (TreeNode node in b.Nodes)
                    {
                        TreeNode nFound = ReadInitializer(reference, node);
                        if (nFound != null)
                        {
                            return nFound;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Searches each root by path with ReadInitializer; returns the first matching node or
        /// null.
        /// </summary>
        private TreeNode CancelInitializer(string instance)
        {
            TreeNode found = null;
            foreach (TreeNode node in this.Nodes)
            {
                found = this.ReadInitializer(instance, node);
                if (found != null)
                {
                    return found;
                }
            }
            return found;
        }

        /// <summary>
        /// Selects config's node. If it is not in the tree yet, the node for config.AddTests() is
        /// resynced so newly created items appear, and the search runs once more; a second miss
        /// leaves the selection unchanged.
        /// </summary>
        internal void RunInitializer(InitializerAttributeService config)
        {
            TreeNode found = this.ComputeInitializer(config);
            if (found != null)
            {
                this.SelectedNode = found;
            }
            else
            {
                if (config.AddTests() != null)
                {
                    WriteInitializer(config.AddTests());
                    found = ComputeInitializer(config);
                    if (found != null)
                        this.SelectedNode = found;
                }
            }
        }

        /// <summary>
        /// Blocks label editing for items with ChangeTests() true, whether editing started from the
        /// Rename menu or directly on the node, since LabelEdit is on.
        /// </summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs task)
        {
            if (((InitializerAttributeService)task.Node.Tag).ChangeTests())
                task.CancelEdit = true;
        }

        /// <summary>
        /// Label is null when the user cancels the edit; a null or unchanged label, or a failed
        /// Rename, sets CancelEdit so the node keeps its old text. Base runs last so subscribers
        /// see the final CancelEdit.
        /// </summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs def)
        {
            if (def.Label != null && def.Label != def.Node.Text)
            {
                if (!((InitializerAttributeService)def.Node.Tag).Rename(def.Label))
                    def.CancelEdit = true;
            }
            else
                def.CancelEdit = true;
            base.OnAfterLabelEdit(def);
        }

        /// <summary>
        /// Resyncs the node that shows asset, from any thread: off the UI thread it re-enters
        /// itself through Invoke, which blocks the caller until the UI thread finishes. A missing
        /// node is ignored and exceptions are swallowed.
        /// </summary>
        internal void WriteInitializer(InitializerAttributeService asset)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.WriteInitializer(asset);
                }));
                return;
            }
            try
            {
                TreeNode node = ComputeInitializer(asset);
                if (node != null)
                {
                    ForgotInitializer(node);
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves the drop-target highlight to item, or clears it for null. The same item returns at
        /// once, which avoids repainting on every DragOver; the old node gets the ConcatBatchProxy
        /// color and the new one MoveBatchProxy().
        /// </summary>
        private void CheckInitializer(TreeNode item)
        {
            if (item == this._CodeSchema)
                return;
            if (_CodeSchema != null)
                this._CodeSchema.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            this._CodeSchema = item;
            if (_CodeSchema != null)
                this._CodeSchema.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();

        }

        /// <summary>
        /// Starts a drag carrying the node's path as a FileDrop that allows copy or move; items
        /// with ChangeTests() true start nothing. DoDragDrop blocks until the drop ends, so base
        /// runs afterwards.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs info)
        {
            List<string> paths = new List<string>();
            if (!((IssuerCollection)((TreeNode)info.Item).Tag).ChangeTests())
                paths.Add(((IssuerCollection)((TreeNode)info.Item).Tag).OrderBatchCreator());
            if (paths.Count > 0)
                DoDragDrop(new DataObject(DataFormats.FileDrop, paths.ToArray()), DragDropEffects.Copy | DragDropEffects.Move);
            base.OnItemDrag(info);
        }

        /// <summary>
        /// Decides the drop effect under the cursor after converting screen to client coordinates.
        /// Nodes with an empty path accept nothing.
        /// </summary>
        protected override void OnDragOver(DragEventArgs instance)
        {
            Point p;
            p = new Point();
            p.X = instance.X;
            p.Y = instance.Y;
            p = PointToClient(p);
            TreeNode node = this.GetNodeAt(p.X, p.Y);
            if (node == null)
            {
                instance.Effect = DragDropEffects.None;
                CheckInitializer(null);
                return;
            }
            IssuerCollection ser = (IssuerCollection)node.Tag;
            if (ser.OrderBatchCreator().Length != 0)
            {
                m_SystemSchema = (instance.KeyState & 2) == 2;

                // An internal List<PrototypeCode> payload is always offered as a copy.
                if (instance.Data.GetDataPresent(typeof(List<PrototypeCode>)))
                {
                    instance.Effect = DragDropEffects.Copy;
                }
                else if (instance.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // For files: when every entry shares the target's path root, the default is
                    // Move and Ctrl (KeyState bit 8) switches to Copy; any entry on another root
                    // forces Copy. Example: target C:\x with entries C:\a and D:\b gives Copy.
                    string str = Path.GetPathRoot(ser.OrderBatchCreator());
                    string[] entries = (string[])instance.Data.GetData(DataFormats.FileDrop);
                    bool same = true;
                    foreach (string entry in entries)
                    {
                        if (Path.GetPathRoot(entry) != str)
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same)
                    {
                        if ((instance.KeyState & 8) == 8)
                            instance.Effect = DragDropEffects.Copy;
                        else
                            instance.Effect = DragDropEffects.Move;
                    }
                    else
                    {
                        instance.Effect = DragDropEffects.Copy;
                    }
                }
                else
                {
                    instance.Effect = DragDropEffects.None;
                    CheckInitializer(null);
                }
                // Highlights the node only when some effect is allowed and its Tag is an
                // InitializerAttributeService.
                if (instance.Effect != DragDropEffects.None && node != null && node.Tag is InitializerAttributeService)
                {
                    CheckInitializer(node);
                }
                else
                {
                    CheckInitializer(null);
                }
                base.OnDragOver(instance);
            }
            else
            {
                instance.Effect = DragDropEffects.None;
                CheckInitializer(null);
            }

        }

        /// <summary>
        /// Handles a drop on a node. A left-button drop applies the effect chosen in OnDragOver; a
        /// right-button drop shows a Copy/Move menu at the drop point, whose coordinates are
        /// already in screen space as Show expects.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs res)
        {
            CheckInitializer(null);
            Point protoCodeDescriptor;
            protoCodeDescriptor = new Point();
            protoCodeDescriptor.X = res.X;
            protoCodeDescriptor.Y = res.Y;
            protoCodeDescriptor = PointToClient(protoCodeDescriptor);
            TreeNode node2 = this.GetNodeAt(protoCodeDescriptor.X, protoCodeDescriptor.Y);
            if (node2 != null)
            {
                IssuerCollection ord2 = (IssuerCollection)node2.Tag;
                if (!m_SystemSchema)
                    ExcludeInitializer(res, ord2);
                else
                {

                    // Each menu choice sets res.Effect before calling ExcludeInitializer; by then
                    // the drop event has returned, so the value only selects ExcludeInitializer's
                    // branch.
                    ContextMenuStrip cms = new ContextMenuStrip
                    {
                        Items =
                        {
                            {
                            RuleListenerFilter.MoveTest().InterruptTest("COPY"), "copiar16x16.png".InsertStatus(16, this), (o,a)=>
                                {
                                    res.Effect = DragDropEffects.Copy;
                                    ExcludeInitializer(res, ord2);
                                }
                            },
                            {
                            RuleListenerFilter.MoveTest().InterruptTest("MOVE"), "cortar16x16.png".InsertStatus(16, this), (o,a)=>
                                {
                                    res.Effect = DragDropEffects.Move;
                                    ExcludeInitializer(res, ord2);
                                }
                            }
                        }
                    };
                    cms.Show(res.X, res.Y);
                }
                return;
            }
            res.Effect = DragDropEffects.None;
            CheckInitializer(null);
        }

        /// <summary>
        /// Carries out a drop onto ord. An internal List&lt;PrototypeCode&gt; goes to
        /// DefinitionTokenizer.ComputeGetter with the target path, a move flag and
        /// ConflictOptions.NotSelected; files go through ConfigValueAnnotation.
        /// </summary>
        private void ExcludeInitializer(DragEventArgs reference, IssuerCollection ord)
        {
            if (reference.Data.GetDataPresent(typeof(List<PrototypeCode>)))
            {
                DefinitionTokenizer.ComputeGetter(reference.Data.GetData(typeof(List<PrototypeCode>)) as List<PrototypeCode>, ord.OrderBatchCreator(), reference.Effect == DragDropEffects.Move, ConflictOptions.NotSelected);
            }
            else if (reference.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Path.GetPathRoot(ord.OrderBatchCreator());
                string[] entries = (string[])reference.Data.GetData(DataFormats.FileDrop);
                ConfigValueAnnotation operation = new ConfigValueAnnotation();
                operation.identifierAdvisor = entries;
                operation._ObjectAdvisor = new string[] { ord.OrderBatchCreator() };

                // Only an effect of exactly Copy copies; Move or any other value moves.
                if (reference.Effect == DragDropEffects.Copy)
                    operation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_COPY;
                else
                    operation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_MOVE;

                operation.singletonAdvisor = this.Handle;
                operation.LoginReader();

                // The target and then the node for the first dropped path itself are refreshed and
                // resynced, whatever LoginReader returned.
                if (ord is InitializerAttributeService)
                {
                    ((InitializerAttributeService)(object)ord).Refresh(false);
                    this.WriteInitializer((InitializerAttributeService)(object)ord);
                }

                TreeNode prevNode = CancelInitializer(entries[0]);
                if (prevNode != null)
                {
                    ((InitializerAttributeService)prevNode.Tag).Refresh(false);
                    this.WriteInitializer(((InitializerAttributeService)prevNode.Tag));
                }
            }
        }

        /// <summary>
        /// Clears the highlight when the drag leaves the control.
        /// </summary>
        protected override void OnDragLeave(EventArgs res)
        {
            CheckInitializer(null);
        }

        /// <summary>
        /// Runs as the menu opens: Paste is enabled when the clipboard holds a file drop list or
        /// data in the "cloudfiles" format.
        /// </summary>
        private void CollectInitializer(object spec, CancelEventArgs cust)
        {
            if (!Clipboard.ContainsFileDropList() && !Clipboard.ContainsData("cloudfiles"))
                _HelperSchema.Enabled = false;
            else
                _HelperSchema.Enabled = true;
        }

        /// <summary>
        /// Disposes the component container, and the context menu with it, only on explicit
        /// disposal, not during finalization.
        /// </summary>
        protected override void Dispose(bool isparam)
        {
            if ((isparam) && (this.requestSchema != null))
            {
                this.requestSchema.Dispose();
            }
            base.Dispose(isparam);
        }

        /// <summary>
        /// Builds the context menu and its items; the images and captions set here are later
        /// replaced by the constructor and FlushInitializer. The AddRange order is the on-screen
        /// order: Expand, Cut, Copy, Paste, Delete, Rename, New Folder, Properties, with separators
        /// between groups.
        /// </summary>
        private void RemoveInitializer()
        {
            this.requestSchema = new System.ComponentModel.Container();
            this.m_ClientSchema = new System.Windows.Forms.ContextMenuStrip(this.requestSchema);
            this.m_AlgoSchema = new System.Windows.Forms.ToolStripMenuItem();
            this.m_FieldSchema = new System.Windows.Forms.ToolStripSeparator();
            serializerSchema = new System.Windows.Forms.ToolStripMenuItem();
            _ParamSchema = new System.Windows.Forms.ToolStripMenuItem();
            _HelperSchema = new System.Windows.Forms.ToolStripMenuItem();
            processorSchema = new System.Windows.Forms.ToolStripSeparator();
            m_ThreadSchema = new System.Windows.Forms.ToolStripMenuItem();
            m_DescriptorSchema = new System.Windows.Forms.ToolStripMenuItem();
            _MapperSchema = new System.Windows.Forms.ToolStripSeparator();
            m_ImporterSchema = new System.Windows.Forms.ToolStripMenuItem();
            globalSchema = new System.Windows.Forms.ToolStripSeparator();
            m_IteratorSchema = new System.Windows.Forms.ToolStripMenuItem();
            // Layout is suspended while items are configured and resumed at the end, so the menu
            // lays out once.
            m_ClientSchema.SuspendLayout();
            this.SuspendLayout();
            this.m_ClientSchema.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_AlgoSchema,
            this.m_FieldSchema,
            this.serializerSchema,
            this._ParamSchema,
            this._HelperSchema,
            this.processorSchema,
            this.m_ThreadSchema,
            this.m_DescriptorSchema,
            this._MapperSchema,
            this.m_ImporterSchema,
            this.globalSchema,
            this.m_IteratorSchema});
            this.m_ClientSchema.Name = "contextMenu";
            this.m_ClientSchema.Size = new System.Drawing.Size(135, 204);
            // Refreshes the Paste item's enabled state each time the menu opens.
            this.m_ClientSchema.Opening += new System.ComponentModel.CancelEventHandler(this.CollectInitializer);
            this.m_AlgoSchema.Name = "toolStripMenuItemExpand";
            this.m_AlgoSchema.Size = new System.Drawing.Size(134, 22);
            this.m_AlgoSchema.Text = "Expand";
            this.m_FieldSchema.Name = "toolStripSeparator1";
            this.m_FieldSchema.Size = new System.Drawing.Size(131, 6);
            serializerSchema.Image = global::CloudClient.Properties.Resources.cortar16x16;
            serializerSchema.Name = "toolStripMenuItemCut";
            serializerSchema.Size = new System.Drawing.Size(134, 22);
            serializerSchema.Text = "Cut";
            _ParamSchema.Image = global::CloudClient.Properties.Resources.copiar16x16;
            _ParamSchema.Name = "toolStripMenuItemCopy";
            _ParamSchema.Size = new System.Drawing.Size(134, 22);
            _ParamSchema.Text = "Copy";
            _HelperSchema.Image = global::CloudClient.Properties.Resources.paste16x16;
            _HelperSchema.Name = "toolStripMenuItemPaste";
            _HelperSchema.Size = new System.Drawing.Size(134, 22);
            _HelperSchema.Text = "Paste";
            processorSchema.Name = "toolStripSeparator2";
            processorSchema.Size = new System.Drawing.Size(131, 6);
            m_ThreadSchema.Image = global::CloudClient.Properties.Resources.borrar16x16;
            m_ThreadSchema.Name = "toolStripMenuItemDelete";
            m_ThreadSchema.Size = new System.Drawing.Size(134, 22);
            m_ThreadSchema.Text = "Delete";
            m_DescriptorSchema.Image = global::CloudClient.Properties.Resources.rename16x16;
            m_DescriptorSchema.Name = "toolStripMenuItemRename";
            m_DescriptorSchema.Size = new System.Drawing.Size(134, 22);
            m_DescriptorSchema.Text = "Rename";
            _MapperSchema.Name = "toolStripSeparator3";
            _MapperSchema.Size = new System.Drawing.Size(131, 6);
            m_ImporterSchema.Image = global::CloudClient.Properties.Resources.crearcarpeta16x16;
            m_ImporterSchema.Name = "toolStripMenuItemNewFolder";
            m_ImporterSchema.Size = new System.Drawing.Size(134, 22);
            m_ImporterSchema.Text = "New Folder";
            globalSchema.Name = "toolStripSeparator4";
            globalSchema.Size = new System.Drawing.Size(131, 6);
            m_IteratorSchema.Image = global::CloudClient.Properties.Resources.propiedades16x16;
            m_IteratorSchema.Name = "toolStripMenuItemProperties";
            m_IteratorSchema.Size = new System.Drawing.Size(134, 22);
            m_IteratorSchema.Text = "Properties";
            this.LineColor = System.Drawing.Color.Black;
            this.m_ClientSchema.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
