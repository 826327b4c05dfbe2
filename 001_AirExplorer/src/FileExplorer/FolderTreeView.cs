/*
 * Shows a local folder hierarchy as a tree that loads itself lazily and can be edited. Each node's
 * Tag holds its ExplorerItem, usually a LocalItem. A child that has not been loaded yet holds one
 * placeholder node keyed "VIRT", and UpdateNode replaces it with real subfolder nodes when the
 * parent is expanded or searched through. Context-menu actions find their target node from the
 * point of the last mouse-up. The clipboard and drag-and-drop paths both hand source and
 * destination paths to FileDropOperation and then reload the affected folders. ItemRemoved tells
 * listeners which folder item changed after a delete or a new-folder action.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.Specialized;
using Localization;
using LocalStorage;
using CloudAccounts;

namespace FileExplorer
{
	internal class FolderTreeView: TreeView
	{
		private TreeNode m_RButtonNode;
		/// <summary>
		/// Client coordinates of the most recent mouse-up, set in OnMouseUp. Every context-menu
		/// handler resolves its node from this point, not from SelectedNode, so an action applies
		/// to the node under the click even when another node is selected.
		/// </summary>
		private Point m_MousePoint;
		/// <summary>
		/// The node currently tinted as a drop target. HighlightNode restores its colour before it
		/// tints another node, so at most one node is tinted at a time.
		/// </summary>
		private TreeNode m_previousNode;
		/// <summary>
		/// Supplies both the tree's ImageList and the icon index for each item, so node ImageIndex
		/// values always refer to this provider's images.
		/// </summary>
		private IconProvider m_folders;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem newFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem expandToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem cutFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem renameFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;

		/// <summary>
		/// Raised with the deleted item's parent after a delete, and with the parent item after the
		/// new-folder action.
		/// </summary>
		internal event ItemRemovedHandler ItemRemoved;

		public FolderTreeView()
		{
			// Must run first, because it creates the menu items that the following lines scale,
			// decorate and wire up.
			InitializeComponent();
			IconResources.ScaleMenu(contextMenuStrip);

			m_RButtonNode = new TreeNode();

			HideSelection = false;
			ShowLines = false;
			FullRowSelect = true;
			this.AllowDrop = true;
			this.LabelEdit = true;
			this.Sorted = true;
			m_folders = new IconProvider(IconSize.Small);
			IconResources.ScaleImageList(m_folders.Images, this);

            // Assigned after scaling, so node icons use the scaled images.
            ImageList = m_folders.Images;
            // These runtime images replace the resource images set in InitializeComponent, each
            // requested at 16 pixels relative to this control.
            removeFolderToolStripMenuItem.Image = IconResources.GetImage("borrar16x16.png", 16, this, null);
            copyFolderToolStripMenuItem.Image = IconResources.GetImage("copiar16x16.png", 16, this, null);
            pasteFolderToolStripMenuItem.Image = IconResources.GetImage("paste16x16.png", 16, this, null);
            cutFolderToolStripMenuItem.Image = IconResources.GetImage("cortar16x16.png", 16, this, null);
            newFolderToolStripMenuItem.Image = IconResources.GetImage("crearcarpeta16x16.png", 16, this, null);
            renameFolderToolStripMenuItem.Image = IconResources.GetImage("rename16x16.png", 16, this, null);
            propertiesToolStripMenuItem.Image = IconResources.GetImage("propiedades16x16.png", 16, this, null);
            expandToolStripMenuItem.Click += new EventHandler(OnExpandFolder);
            newFolderToolStripMenuItem.Click += new EventHandler(OnNewFolder);
            removeFolderToolStripMenuItem.Click += new EventHandler(OnDelete);
            copyFolderToolStripMenuItem.Click += new EventHandler(OnCopyFolder);
            cutFolderToolStripMenuItem.Click += new EventHandler(OnCutFolder);
            pasteFolderToolStripMenuItem.Click += new EventHandler(OnPasteFolder);
            propertiesToolStripMenuItem.Click += new EventHandler(OnProperties);
            renameFolderToolStripMenuItem.Click += new EventHandler(OnRenameFolder);

            // Overwrites the English designer texts with localized strings.
            ApplyLocalizedText();
		}

		/// <summary>
		/// Public so that menu texts can be applied again, for example when the UI language
		/// changes. Each item's text is fetched by key from the localization host.
		/// </summary>
		public void ApplyLocalizedText()
		{
			expandToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("EXPAND");
            newFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("NEWFOLDER");
            removeFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("DELETE");
            copyFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("COPY");
            cutFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("CUT");
            pasteFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("PASTE");
            propertiesToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("PROPERTIES");
            renameFolderToolStripMenuItem.Text = LocalizationHost.GetInstance().GetString("RENAME");
		}

		/// <summary>
		/// Virtual items cannot be renamed. BeginEdit only opens the label editor; OnAfterLabelEdit
		/// performs the actual rename.
		/// </summary>
		private void OnRenameFolder(object sender, EventArgs e)
		{
			TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;


			if (((LocalItem)node.Tag).IsVirtual() == true)
				return;

			node.BeginEdit();
		}

		private void OnProperties(object sender, System.EventArgs e)
		{
			TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;

			ShellLauncher.ShowProperties(((LocalItem)node.Tag).FullPath);
		}

		/// <summary>
		/// Pastes onto the folder under the last click, and only if the clipboard holds a file drop
		/// list.
		/// </summary>
		private void OnPasteFolder(object sender, EventArgs e)
		{
			if (Clipboard.ContainsFileDropList())
			{
				TreeNode node = GetNodeAt(m_MousePoint);
				if (node == null)
					return;
				LocalItem item = (LocalItem)node.Tag;

                DataObject clipboardObject = System.Windows.Forms.Clipboard.GetDataObject() as DataObject;

				bool isCut = false;

				// When this entry is missing, isCut stays false and the paste becomes a copy.
				MemoryStream dropEffect = clipboardObject.GetData("Preferred DropEffect") as MemoryStream;
				if (dropEffect != null)
				{
					byte[] dropEffectBytes = new byte[4];
					dropEffect.Read(dropEffectBytes, 0, 4);
					// Matches the exact four bytes that OnCutFolder writes, so a cut followed by a
					// paste becomes a move; any other value means copy.
					isCut = dropEffectBytes[0] == 2 && dropEffectBytes[1] == 0 && dropEffectBytes[2] == 0 &&
							dropEffectBytes[3] == 0;
				}

				StringCollection paths = clipboardObject.GetFileDropList();
				string[] paths2 = new string[paths.Count];
				// The StringCollection is copied into an array because SourcePaths takes a string
				// array.
				paths.CopyTo(paths2, 0);

				FileDropOperation fullPaths = new FileDropOperation();
				fullPaths.SourcePaths = paths2;
				fullPaths.DestinationPaths = new string[]{item.FullPath};
				if (isCut == true)
				{
					fullPaths.Operation = FileDropOperation.OperationKind.Cut;
				}
				else
				{
					fullPaths.Operation = FileDropOperation.OperationKind.Copy;
				}

				fullPaths.OwnerHandle = Handle;
				// The target item is reloaded only when the operation reports success.
				if (fullPaths.Execute() == true)
				{
					item.Reload();
				}
			}
		}

		/// <summary>
		/// Puts the single clicked folder on the clipboard together with a drop-effect marker,
		/// which OnPasteFolder reads back as a move.
		/// </summary>
		private void OnCutFolder(object sender, EventArgs e)
		{
			StringCollection paths = new StringCollection();

			TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;
			LocalItem systemItem = (LocalItem)node.Tag;
			paths.Add(systemItem.FullPath);

			if (paths.Count > 0)
			{
				byte[] moveEffect = new byte[] {2,0,0,0}; // MOVE
				MemoryStream dropEffect = new MemoryStream();
				dropEffect.Write(moveEffect, 0, moveEffect.Length);

				DataObject dataObj = new DataObject();
				dataObj.SetFileDropList(paths);
				dataObj.SetData("Preferred DropEffect", dropEffect);

				System.Windows.Forms.Clipboard.Clear();
				// The true argument keeps the data on the clipboard after this application exits.
				System.Windows.Forms.Clipboard.SetDataObject(dataObj, true);
			}
		}

		/// <summary>
		/// Same as OnCutFolder but without the drop-effect entry, so a later paste treats it as a
		/// copy.
		/// </summary>
		private void OnCopyFolder(object sender, EventArgs e)
		{
			StringCollection paths = new StringCollection();
            TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;
			LocalItem systemItem = (LocalItem)node.Tag;
			paths.Add(systemItem.FullPath);

			if (paths.Count > 0)
			{
				DataObject dataObj = new DataObject();
				dataObj.SetFileDropList(paths);
                System.Windows.Forms.Clipboard.Clear();
                System.Windows.Forms.Clipboard.SetDataObject(dataObj, true);
			}
		}

		/// <summary>
		/// Toggles the clicked node. Expanding it also triggers lazy loading through OnAfterExpand.
		/// </summary>
		private void OnExpandFolder(object sender, EventArgs e)
		{
			TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;

			if (node.IsExpanded == true)
				node.Collapse();
			else
				node.Expand();
		}

		/// <summary>
		/// Adds the composited extended style so the control and its children are painted with
		/// double buffering, which reduces flicker while nodes are added or removed.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				System.Windows.Forms.CreateParams cp = base.CreateParams;
				
				//WS_EX_COMPOSITED = 0x02000000
				cp.ExStyle |= 0x02000000;
				return cp;
			}
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Recorded for left and right releases alike. Base runs afterwards, so anything it
			// triggers already sees the new point.
			m_MousePoint = new Point(e.X, e.Y);
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Virtual items are ignored. The node is removed only when Delete reports success, and
		/// listeners are then handed the parent so they can refresh it.
		/// </summary>
		private void OnDelete(object sender, System.EventArgs e)
		{
			TreeNode node = GetNodeAt(m_MousePoint);
			if (node == null)
				return;

			ExplorerItem item = (ExplorerItem)node.Tag;
			if (item.IsVirtual() == true)
				return;

			if (item.Delete() == true)
			{
				node.Remove();
				if (ItemRemoved != null)
					ItemRemoved(item.GetParent());
			}
		}

		private void OnNewFolder(object sender, System.EventArgs e)
		{
			string szFolderName = "";

			TreeNode node = GetNodeAt(m_MousePoint);
			// Continues only when a node was clicked, the dialog returned OK and the name is not
			// empty. The prompt is formatted with the clicked node's text.
			if (node != null &&
				InputDialogs.InputBox(LocalizationHost.GetInstance().GetFormattedString("CREATESUBFOLDERFOR", new object[] { node.Text }), LocalizationHost.GetInstance().GetString("NEWFOLDERNAME"), ref szFolderName) == DialogResult.OK &&
				szFolderName.Length > 0)
			{
				ExplorerItem item = (ExplorerItem)node.Tag;

				if (item.CreateFolder(szFolderName) == true)
					UpdateNode(node);
				// Exact, case-sensitive text match, so the last child named exactly like the input
				// becomes selected. This loop also runs when creation failed.
				foreach (TreeNode n in node.Nodes)
					if (n.Text == szFolderName)
						SelectedNode = n;

				if (ItemRemoved != null)
					ItemRemoved(item);
			}
		}
		/// <summary>
		/// Applies the themed look as soon as the handle exists. Any exception is swallowed, so a
		/// failure leaves the default look.
		/// </summary>
		protected override void InitLayout()
		{
			base.InitLayout();
			try
			{
				// Set Windows Explorer style.
				ShellLauncher.SetWindowTheme(Handle, 
					"explorer", 
					null);
			}
			catch {}
		}

		/// <summary>
		/// Adds one root item and its first level of children. Each child gets a placeholder so it
		/// shows an expand glyph without reading its contents yet.
		/// </summary>
		internal void AddRootItem(ExplorerItem newFolder)
		{
			// Row height is the font's text height plus 6 pixels, so 13-pixel text gives 19-pixel
			// rows.
			ItemHeight = TextRenderer.MeasureText("TEST", this.Font).Height + 6;

			ShellLauncher.SetWindowTheme(Handle, 
				"explorer", 
				null);

			TreeNode folderNode = new TreeNode(newFolder.Name);
			folderNode.ContextMenuStrip = contextMenuStrip;
			folderNode.Tag = newFolder;
			folderNode.ImageIndex = m_folders.GetIconIndex(newFolder);
			folderNode.SelectedImageIndex = folderNode.ImageIndex;

			foreach (ExplorerItem folder in newFolder.GetChildren())
			{
				TreeNode newSubNode = new TreeNode(folder.Name);
				newSubNode.ContextMenuStrip = contextMenuStrip;
				newSubNode.Tag = folder;
				newSubNode.ImageIndex = newSubNode.SelectedImageIndex = m_folders.GetIconIndex(folder);
				AddPlaceholderNode(newSubNode);
				folderNode.Nodes.Add(newSubNode);
			}
			Nodes.Add(folderNode);
			// Because Sorted is true, Nodes[0] is the first root in sort order. That is the root
			// just added only when it sorts first or is the only root.
			Nodes[0].Expand();
		}

		/// <summary>
		/// Adds the marker child whose key "VIRT" every lazy-loading check looks for. Its text is
		/// visible only until UpdateNode removes it.
		/// </summary>
		private void AddPlaceholderNode (TreeNode node)
		{
			TreeNode newVirtual = new TreeNode();
			newVirtual.Text = "Loading...";
			newVirtual.Name = "VIRT";
			newVirtual.ForeColor = Color.Blue;
			newVirtual.NodeFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline);
			node.Nodes.Add(newVirtual);
		}

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{			
			base.OnAfterExpand (e);

			// A placeholder means the children were never loaded. After UpdateNode the key is
			// gone, so later expansions skip the reload.
			if (e.Node.Nodes.ContainsKey("VIRT"))
				UpdateNode (e.Node);
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			ExplorerItem item = (ExplorerItem)e.Node.Tag;
			// A non-virtual item whose directory no longer exists is removed instead of selected.
			// Base is then not called, so AfterSelect subscribers never see it.
			if (System.IO.Directory.Exists(item.FullPath) == false &&
				item.IsVirtual()== false)
			{
				e.Node.Remove();
				return;
			}

			base.OnAfterSelect (e);
		}

		/// <summary>
		/// Brings a node's children in line with its item's current children. Existing subnodes are
		/// kept (with their expanded subtrees), stale ones are dropped and new ones are added with
		/// placeholders. Example: children {A,B,D} and nodes {A,B,C} → C is removed, D is added, A
		/// and B stay as they are.
		/// </summary>
		private void UpdateNode(TreeNode node)
		{
			ExplorerItem folder = (ExplorerItem)node.Tag;
			node.Text = folder.Name;

			node.Nodes.RemoveByKey("VIRT");

			// Reloads once if the children were never fetched. If they are still null afterwards,
			// the folder is treated as gone and its node is removed.
			if (folder.GetChildren() == null)
				folder.Reload();
			if (folder.GetChildren() == null)
			{
				node.Remove();
				return;
			}

			List<ExplorerItem> remainingFolders = new List<ExplorerItem>(folder.GetChildren());

			// Removal is deferred to after the loop because changing node.Nodes while enumerating
			// it would break the foreach.
			List<TreeNode> nodesToRemove = new List<TreeNode>();
			
			foreach (TreeNode subNode in node.Nodes)
			{
				ExplorerItem subFolder = (ExplorerItem)subNode.Tag;
				if (folder.GetChildren().Contains(subFolder) == true)
				{
					subNode.Text = subFolder.Name;
					remainingFolders.Remove(subFolder);
				}
				else
					nodesToRemove.Add(subNode);
			}

			foreach(TreeNode subNode in nodesToRemove)
				node.Nodes.Remove(subNode);

			foreach (ExplorerItem newSubFolder in remainingFolders)
			{
				TreeNode newSubNode = new TreeNode(newSubFolder.Name);
				newSubNode.ContextMenuStrip = contextMenuStrip;
				newSubNode.Tag = newSubFolder;
				newSubNode.ImageIndex = newSubNode.SelectedImageIndex = m_folders.GetIconIndex(newSubFolder);
				AddPlaceholderNode(newSubNode);
				node.Nodes.Add(newSubNode);
			}
		}


		/// <summary>
		/// Depth-first search for the node holding the given item, compared with ==. A placeholder
		/// node is loaded only when its FullPath occurs inside the target's path, so only the
		/// branch leading to the target is expanded. Example: target C:\a\b loads C:\a but skips an
		/// unloaded C:\x.
		/// </summary>
		private TreeNode FindNode(ExplorerItem folderToSelect, TreeNode node)
		{
			ExplorerItem folder = (ExplorerItem)node.Tag;
			if (folderToSelect == folder)
			{
				return node;
			}
			else
			{
				if (node.Nodes.ContainsKey("VIRT") == true &&
					folderToSelect.FullPath.Contains(folder.FullPath)==true)
				{
					UpdateNode (node);
				}

				// Still holding a placeholder means the branch was not loaded, so it is not
				// searched.
				if (node.Nodes.ContainsKey("VIRT")==false)
				{
					foreach (TreeNode subFolder in node.Nodes)
					{
						TreeNode newSelection = FindNode(folderToSelect, subFolder);
						if (newSelection != null)
						{
							return newSelection;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Searches each root in order and returns the first match, or null.
		/// </summary>
		private TreeNode FindNode(ExplorerItem folderToSelect)
		{
			TreeNode newSelection = null;

			foreach (TreeNode node in Nodes)
			{
                newSelection = FindNode(folderToSelect, node);
				if (newSelection != null)
				{
					break;
				}
			}

			return newSelection;
		}

		/// <summary>
		/// Same search as FindNode, but compares the target path with FullPath using ordinal,
		/// case-sensitive string equality.
		/// </summary>
		private TreeNode FindNodeByPath (string folderToSelect, TreeNode node)
		{
			ExplorerItem folder = (ExplorerItem)node.Tag;
			if (folderToSelect == folder.FullPath)
			{
				return node;
			}
			else
			{
				if (node.Nodes.ContainsKey("VIRT") == true &&
					folderToSelect.Contains(folder.FullPath)==true)
				{
					UpdateNode (node);
				}

				if (node.Nodes.ContainsKey("VIRT")==false)
				{
					foreach (TreeNode subFolder in node.Nodes)
					{
						TreeNode newSelection = FindNodeByPath(folderToSelect, subFolder);
						if (newSelection != null)
						{
							return newSelection;
						}
					}
				}
			}

			return null;
		}

		private TreeNode FindNodeByPath(string folderToSelect)
		{
			TreeNode newSelection = null;

			foreach (TreeNode node in Nodes)
			{
				newSelection = FindNodeByPath(folderToSelect, node);
				if (newSelection != null)
				{
					break;
				}
			}

			return newSelection;
		}


		/// <summary>
		/// If the item is not in the tree, refreshes its parent's node once and searches again. If
		/// there is no parent, or the second search also misses, the selection stays unchanged.
		/// </summary>
		internal void SelectItem(ExplorerItem folder)
		{
			TreeNode newSelection = FindNode(folder);
			if (newSelection != null)
			{	// Item found on treeview
				SelectedNode = newSelection;
			}
			else if (folder.GetParent() != null)
			{	// Item not found on treeview, refresh its parent and search again.
				RefreshFolder(folder.GetParent());
				newSelection = FindNode(folder);
				if (newSelection != null)
				{	// Item found on treeview
					SelectedNode = newSelection;
				}
			}
		}


		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs nlea)
		{
			// Base is not called here, so BeforeLabelEdit subscribers are never raised.
			if (((ExplorerItem)nlea.Node.Tag).IsVirtual() == true)
				nlea.CancelEdit = true;
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs nlea)
		{
			// Label is null when the user cancelled the edit. Cancelling also for unchanged text
			// or a failed rename keeps the node's old text.
			if (nlea.Label != null && nlea.Label != nlea.Node.Text)
			{
				if (((ExplorerItem)nlea.Node.Tag).Rename(nlea.Label) == false)
					nlea.CancelEdit = true;
			}
			else
				nlea.CancelEdit = true;

			base.OnAfterLabelEdit (nlea);
		}


		/// <summary>
		/// Invoke marshals the call to the UI thread and waits for it, so callers on other threads
		/// return only after the tree has been updated.
		/// </summary>
		internal void RefreshFolder(ExplorerItem localFolder)
		{
			if (InvokeRequired == true)
				Invoke(new MethodInvoker(delegate() 
				{ 
					RefreshFolder(localFolder);
				}));
			else
			{
				// Refresh LOCAL folders
				TreeNode node = FindNode(localFolder);
				if (node != null)
					UpdateNode (node);
			}
		}


		/// <summary>
		/// Tints the given node light grey and returns the previous one to the window colour.
		/// Passing null just clears the tint.
		/// </summary>
		private void HighlightNode(TreeNode node)
		{
			if (node == m_previousNode)
				return;

			if (m_previousNode != null)
				m_previousNode.BackColor = Color.FromKnownColor(System.Drawing.KnownColor.Window);

			m_previousNode = node;

			if (m_previousNode != null)
				m_previousNode.BackColor = Color.FromKnownColor(System.Drawing.KnownColor.LightGray);
		}


		/// <summary>
		/// Only non-virtual items can be dragged. DoDragDrop blocks until the drop finishes, and
		/// the target decides between copy and move.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			List<string> operationList = new List<string>();
            if ((((TreeNode)e.Item).Tag as LocalItem).IsVirtual() == false)
                operationList.Add((((TreeNode)e.Item).Tag as LocalItem).FullPath);
            if (operationList.Count > 0)
				DoDragDrop(new DataObject(DataFormats.FileDrop, operationList.ToArray()), DragDropEffects.Copy | DragDropEffects.Move);
			base.OnItemDrag (e);

		}

		protected override void OnDragOver(DragEventArgs e)
		{
			Point p;
			p = new Point();
			p.X = e.X;
			p.Y = e.Y;
			// Drag coordinates arrive in screen space and are converted to client space for
			// hit-testing.
			p = PointToClient(p);

			TreeNode node=  GetNodeAt(p.X, p.Y);
			if (node == null)
			{
				e.Effect = DragDropEffects.None;
				HighlightNode(null);
				return;
			}

			LocalItem item = (LocalItem)node.Tag;

			// No files or folders in root. FullPath is a virtual folder
			if (item.FullPath.Length == 0)
			{
				e.Effect = DragDropEffects.None;
				HighlightNode(null);
				return;
			}

			// Cloud items are always copied, i.e. downloaded, into the folder.
			if (e.Data.GetDataPresent(typeof(List<CloudClient.Model.ICloudItem>)))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{	// Files from Explorer only allowed.
				// If every dragged path has the same root as the target, the drop defaults to a
				// move and becomes a copy with the key. Any other root forces a copy; for example
				// D:\x dropped on C:\y copies.
				string sourceRoot = Path.GetPathRoot(item.FullPath);
				string[] paths = (string[]) e.Data.GetData(DataFormats.FileDrop);
				bool local = true;
				foreach (string path in paths)
				{
					if (Path.GetPathRoot(path) != sourceRoot)
					{
						local = false;
						break;
					}
				}
				if (local == true)
				{
					if ((e.KeyState & 8) == 8) //CTRL key
					{	// Copy
						e.Effect = DragDropEffects.Copy;
					}
					else
					{	// Move
						e.Effect = DragDropEffects.Move;
					}
				}
				else
				{
					e.Effect = DragDropEffects.Copy;
				}
			}
			else
			{
				e.Effect = DragDropEffects.None;
				HighlightNode(null);
			}
				
			// Set the color for cool effect
			if (e.Effect != DragDropEffects.None && node != null && node.Tag is ExplorerItem)
			{
				HighlightNode(node);
			}
			else
			{
				HighlightNode(null);
			}
		
			base.OnDragOver (e);
		}


		/// <summary>
		/// Performs the drop using the effect that OnDragOver last chose.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			HighlightNode(null);

			Point p;
			p = new Point();
			p.X = e.X;
			p.Y = e.Y;
			p = PointToClient(p);

			TreeNode node=  GetNodeAt(p.X, p.Y);
			if (node == null)
			{
				e.Effect = DragDropEffects.None;
				HighlightNode(null);
				return;
			}
			LocalItem item = (LocalItem)node.Tag;

			if (e.Data.GetDataPresent(typeof(List<CloudClient.Model.ICloudItem>)))
			{
				// A move effect is passed on so the download can remove its source items.
				CloudAccount.DownloadItems(e.Data.GetData(typeof(List<CloudClient.Model.ICloudItem>)) as List<CloudClient.Model.ICloudItem>, item.FullPath, e.Effect == DragDropEffects.Move, TransferMode.Default);
				return;
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{	// Files from Explorer only allowed.
				string[] paths = (string[]) e.Data.GetData(DataFormats.FileDrop);

				FileDropOperation fullPaths = new FileDropOperation();
				fullPaths.SourcePaths = paths;
				fullPaths.DestinationPaths = new string[]{item.FullPath};
				if (e.Effect == DragDropEffects.Copy)
				{
					fullPaths.Operation = FileDropOperation.OperationKind.Copy;
				}
				else
				{
					// Any effect other than Copy, including Move, runs as a cut.
					fullPaths.Operation = FileDropOperation.OperationKind.Cut;
				}
				fullPaths.OwnerHandle = Handle;
				fullPaths.Execute();

                // Reloads the destination and reconciles its node so the dropped items appear.
                if (item != null)
                {
                    item.Reload();
                    RefreshFolder(item);
                }
                // Also refreshes the node whose path equals the first dragged path, when that path
                // is shown in the tree.
                TreeNode folder2New = FindNodeByPath(paths[0]);
                if (folder2New != null)
                {
                    ((ExplorerItem)folder2New.Tag).Reload();
                    RefreshFolder((ExplorerItem)folder2New.Tag);
                }
			}
		}


		protected override void OnDragLeave(EventArgs e)
		{
			HighlightNode(null);
		}

		/// <summary>
		/// Enables Paste when the clipboard holds either a file drop list or "cloudfiles" data.
		/// </summary>
		private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (Clipboard.ContainsFileDropList() == false &&
				Clipboard.ContainsData("cloudfiles") == false)
				pasteFolderToolStripMenuItem.Enabled = false;
			else
				pasteFolderToolStripMenuItem.Enabled = true;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the context menu in display order. The constructor later replaces these images
		/// and English texts.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.expandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cutFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.removeFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.newFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expandToolStripMenuItem,
            this.toolStripSeparator1,
            this.cutFolderToolStripMenuItem,
            this.copyFolderToolStripMenuItem,
            this.pasteFolderToolStripMenuItem,
            this.toolStripSeparator2,
            this.removeFolderToolStripMenuItem,
            this.renameFolderToolStripMenuItem,
            this.toolStripSeparator3,
            this.newFolderToolStripMenuItem,
            this.toolStripSeparator4,
            this.propertiesToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenu";
            this.contextMenuStrip.Size = new System.Drawing.Size(135, 204);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // toolStripMenuItemExpand
            // 
            this.expandToolStripMenuItem.Name = "toolStripMenuItemExpand";
            this.expandToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.expandToolStripMenuItem.Text = "Expand";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(131, 6);
            // 
            // toolStripMenuItemCut
            // 
            this.cutFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.cortar16x16;
            this.cutFolderToolStripMenuItem.Name = "toolStripMenuItemCut";
            this.cutFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.cutFolderToolStripMenuItem.Text = "Cut";
            // 
            // toolStripMenuItemCopy
            // 
            this.copyFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.copiar16x16;
            this.copyFolderToolStripMenuItem.Name = "toolStripMenuItemCopy";
            this.copyFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.copyFolderToolStripMenuItem.Text = "Copy";
            // 
            // toolStripMenuItemPaste
            // 
            this.pasteFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.paste16x16;
            this.pasteFolderToolStripMenuItem.Name = "toolStripMenuItemPaste";
            this.pasteFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.pasteFolderToolStripMenuItem.Text = "Paste";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(131, 6);
            // 
            // toolStripMenuItemDelete
            // 
            this.removeFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.borrar16x16;
            this.removeFolderToolStripMenuItem.Name = "toolStripMenuItemDelete";
            this.removeFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.removeFolderToolStripMenuItem.Text = "Delete";
            // 
            // toolStripMenuItemRename
            // 
            this.renameFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.rename16x16;
            this.renameFolderToolStripMenuItem.Name = "toolStripMenuItemRename";
            this.renameFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.renameFolderToolStripMenuItem.Text = "Rename";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(131, 6);
            // 
            // toolStripMenuItemNewFolder
            // 
            this.newFolderToolStripMenuItem.Image = global::CloudClient.Properties.Resources.crearcarpeta16x16;
            this.newFolderToolStripMenuItem.Name = "toolStripMenuItemNewFolder";
            this.newFolderToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.newFolderToolStripMenuItem.Text = "New Folder";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(131, 6);
            // 
            // toolStripMenuItemProperties
            // 
            this.propertiesToolStripMenuItem.Image = global::CloudClient.Properties.Resources.propiedades16x16;
            this.propertiesToolStripMenuItem.Name = "toolStripMenuItemProperties";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.propertiesToolStripMenuItem.Text = "Properties";
            // 
            // FolderTreeView
            // 
            this.LineColor = System.Drawing.Color.Black;
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

		}

	}
}
