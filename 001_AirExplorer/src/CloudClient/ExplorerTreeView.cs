/*
 * A WinForms tree control that shows a cloud account's folder hierarchy and loads it lazily. Each
 * real node carries its ICloudFolder in Tag, and a node whose children are not yet known gets a
 * single placeholder child keyed "VIRT" so it still shows an expand glyph. Expanding or refreshing
 * a node runs TreeViewNodeLastRateMatch, which merges the folder's current SubDirectories into the
 * existing children and drops the placeholder. Context-menu commands act on the node under the
 * last mouse-up point, and drag and drop highlights one target node at a time. Explorer and
 * OwnerForm must be set before FillTree, menu commands, drops or the expansion of unloaded nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using CloudClient.Model;
using CloudClient.Forms;
using CloudClient.Helpers;
using CloudClient.Dialogs;
using CloudClient.Core;
using CloudClient.Views;

namespace CloudClient
{
	/// <summary>
	/// Almost every member casts node Tag to ICloudFolder or ICloudItem, so every node apart from
	/// the placeholders must be created with such a Tag.
	/// </summary>
	internal class ExplorerTreeView : TreeView
	{
		/// <summary>
		/// Extended window style that makes Windows paint the control and its children together
		/// with double buffering, which reduces flicker while nodes are added and removed.
		/// </summary>
		private const int WS_EX_COMPOSITED = 0x02000000;

		private TreeNode tntemp;
		/// <summary>
		/// Client coordinates of the last mouse-up of any button. Menu handlers call GetNodeAt on
		/// this point, so they act on the node that was under the pointer rather than on
		/// SelectedNode.
		/// </summary>
		private Point pnRightUp;
		/// <summary>
		/// The one node currently painted as the drop target, or null. Only SetDropTarget changes
		/// it, so at most one node is highlighted at a time.
		/// </summary>
		private TreeNode nodeDropTarget;
		/// <summary>
		/// UTC time of the last drag auto-scroll. It starts at MinValue so the first check in
		/// CheckScrollDrag always passes the 300 ms gap.
		/// </summary>
		private DateTime lastDragScroll;
		private IContainer components;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem toolStripMenuItemNewFolder;
		private ToolStripMenuItem toolStripMenuItemDelete;
		private ImageList imageListTree;
		private ToolStripMenuItem toolStripMenuItemExpand;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem toolStripMenuItemCut;
		private ToolStripMenuItem toolStripMenuItemCopy;
		private ToolStripMenuItem toolStripMenuItemPaste;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem toolStripMenuItemRename;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem toolStripMenuItemProperties;
		private CloudExplorer explorer;
		private ExplorerForm explorerForm;

		internal CloudExplorer Explorer
		{
			get { return explorer; }
			set { explorer = value; }
		}

		internal ExplorerForm OwnerForm
		{
			get { return explorerForm; }
			set { explorerForm = value; }
		}
		
		/// <summary>
		/// The setup order matters: InitializeComponent creates contextMenu and imageListTree
		/// before they are styled, assigned and translated.
		/// </summary>
		public ExplorerTreeView() : base()
		{
			AppStartup.EnsureInitialized();
			lastDragScroll = DateTime.MinValue;
			InitializeComponent();
			FormClientControlsHelper.ApplyContextMenuStyle(contextMenu);
			
			tntemp = new TreeNode();
			HideSelection = false;
			base.ShowLines = false;
			FullRowSelect = true;
			base.AllowDrop = true;
			ImageList = imageListTree;
			nodeDropTarget = null;
			Sorted = true;
			
			FormClientControlsHelper.TranslateImageList(imageListTree, this);
			
			// If the small cloud icon set has a folder icon, it replaces the designer image so
			// that index 0 (used by every folder node) is that icon. Otherwise the designer image
			// stays at index 0.
			ImageListCloud imgs = new ImageListCloud(IconSize.Small);
			int iFolder = imgs.FindIcon(".FOLDER");
			if (iFolder >= 0)
			{
				Image img = imgs.list.Images[iFolder];
				if (img != null)
				{
					imageListTree.Images.Clear();
					imageListTree.Images.Add(img);
				}
			}
			
			toolStripMenuItemExpand.Click += this.toggleNode;
			toolStripMenuItemNewFolder.Click += this.folderAdd;
			toolStripMenuItemDelete.Click += this.folderDelete;
			toolStripMenuItemRename.Click += this.folderRename;
			toolStripMenuItemCut.Click += this.folderCut;
			toolStripMenuItemCopy.Click += this.folderCopy;
			toolStripMenuItemPaste.Click += this.folderPaste;
			toolStripMenuItemProperties.Click += this.folderProperties;
			
			// Replaces the designer's English captions with translated text. It is public, so it
			// can be called again to re-apply the texts.
			UpdateContextMenu();
		}
		

		protected override CreateParams CreateParams
		{
			get
			{
				// Starts from the base parameters and only ORs in the composited bit, keeping
				// every style TreeView needs.
				CreateParams param = base.CreateParams;
				param.ExStyle |= WS_EX_COMPOSITED;
				return param;
			}
		}

		protected override void InitLayout()
		{
			base.InitLayout();
			try
			{
				// Reading Handle here creates the window if needed. A failed theming call is
				// ignored, leaving the default look.
				AppAPI.SetWindowTheme(this.Handle, "explorer", null);
			}
			catch
			{ }
		}
		
		
		public void UpdateContextMenu()
		{
			toolStripMenuItemExpand.Text = LanguageManager.Instance.GetTransVersion2("EXPAND");
			toolStripMenuItemNewFolder.Text = LanguageManager.Instance.GetTransVersion2("NEWFOLDER");
			toolStripMenuItemDelete.Text = LanguageManager.Instance.GetTransVersion2("DELETE");
			toolStripMenuItemCopy.Text = LanguageManager.Instance.GetTransVersion2("COPY");
			toolStripMenuItemCut.Text = LanguageManager.Instance.GetTransVersion2("CUT");
			toolStripMenuItemPaste.Text = LanguageManager.Instance.GetTransVersion2("PASTE");
			toolStripMenuItemRename.Text = LanguageManager.Instance.GetTransVersion2("RENAME");
			toolStripMenuItemProperties.Text = LanguageManager.Instance.GetTransVersion2("PROPERTIES");
		}

		/// <summary>
		/// Pastes the clipboard contents into the folder under the pointer, using the owner form's
		/// provider. Nothing happens when the click hit empty space.
		/// </summary>
		private void folderPaste(object sender, EventArgs e)
		{
			TreeNode node;
			ICloudFolder folder;
			node = GetNodeAt(pnRightUp);
			if (node == null)
				return;

			folder = (ICloudFolder)node.Tag;
			CloudExplorer.Paste(folder, OwnerForm.Provider);
		}

		private void folderCopy(object sender, EventArgs e)
		{
			TreeNode node;
			ICloudItem fl;
			List<ICloudItem> target;
			node = GetNodeAt(pnRightUp);
			if (node == null)
				return;
			
			// Copy and cut both wrap the single clicked item in a one-element list for the shared
			// clipboard.
			fl = (ICloudItem)node.Tag;
			target = new List<ICloudItem>() { fl };
			CloudClipboard.Instance.AddCopy(target);
		}
		
		private void folderCut(object sender, EventArgs e)
		{
			TreeNode node;
			ICloudItem fl;
			List<ICloudItem> target;
			node = GetNodeAt(pnRightUp);
			if (node == null)
				return;
			
			fl = (ICloudItem)node.Tag;
			target = new List<ICloudItem>() { fl };
			CloudClipboard.Instance.AddCut(target);
		}

		private void toggleNode(object sender, EventArgs e)
		{
			TreeNode tn = GetNodeAt(pnRightUp);
			if (tn == null)
			{
				return;
			}

			if (tn.IsExpanded)
			{
				tn.Collapse();
			}
			else
			{
				tn.Expand();
			}
			
		}
		
		
		private void folderRename(object sender, EventArgs e)
		{
			// BeginEdit leads to OnBeforeLabelEdit, which repeats the root check, and the result
			// is handled in OnAfterLabelEdit.
			TreeNode tn = GetNodeAt(pnRightUp);
			if (tn == null)
			{
				return;
			}

			ICloudItem fl = (ICloudItem)tn.Tag;
			if (((ICloudFolder) fl).Parent != null)
			{
				// Can't rename a root
				tn.BeginEdit();
			}
		}

		private void folderProperties(object sender, EventArgs e)
		{
			TreeNode tn = GetNodeAt(pnRightUp);
			if (tn == null)
			{
				return;
			}

			ICloudItem o = (ICloudItem) tn.Tag;
			if (o is ICloudFolder)
			{
				FormFolderProperties formFolderProperties = new FormFolderProperties(o as ICloudFolder);
				formFolderProperties.Show();
			}
		}

		/// <summary>
		/// Root nodes (Parent null) are never deleted. After a confirmed delete, the node is not
		/// removed here: it is greyed and the selection moves to its parent. A later
		/// TreeViewNodeLastRateMatch on the parent removes it once the folder is gone from
		/// SubDirectories.
		/// </summary>
		private void folderDelete(object sender, EventArgs e)
		{
			System.Drawing.Point screenPoint;
			screenPoint = new System.Drawing.Point(contextMenu.Location.X, contextMenu.Location.Y);
			TreeNode tn = GetNodeAt(pnRightUp);
			if (tn != null)
			{
				ICloudItem fl = (ICloudItem) tn.Tag;
				if (((ICloudFolder) fl).Parent == null)
				{
					// Can't delete a root
					return;
				}

				// confirmation
				if (MessageBox.Show(
					LanguageManager.Instance.GetTransVersion2("DELETESURE", tn.Text),
					LanguageManager.Instance.GetTransVersion2("DELETE"), MessageBoxButtons.YesNo)
				== DialogResult.Yes)
				{
					ICloudFolder folder = (ICloudFolder) tn.Tag;
					Explorer.Delete(new ICloudItem[] { folder });
					this.SelectedNode = tn.Parent;
					tn.ForeColor = Color.Gray;
				}
			}

		}

		/// <summary>
		/// The name starts empty, and an empty answer or a cancel does nothing. The folder creation
		/// is started without waiting for it. The loop then selects a child whose text equals the
		/// new name only if such a child is already among the node's children at that moment.
		/// </summary>
		private void folderAdd(object sender, EventArgs e)
		{
			string s = "";
			System.Drawing.Point screenPoint;
			screenPoint = new System.Drawing.Point(contextMenu.Location.X, contextMenu.Location.Y);
			TreeNode selected = GetNodeAt(pnRightUp);
			if (selected != null)
			{
				if (InputBox.Show(LanguageManager.Instance.GetTransVersion2("CREATESUBFOLDERFOR", selected.Text),
					LanguageManager.Instance.GetTransVersion2("NEWFOLDERNAME"), ref s) == DialogResult.OK && s.Length > 0)
				{
					// add
					
					ICloudFolder parent = (ICloudFolder) selected.Tag;
					Explorer.AddFolderAsync(parent, s);

					foreach (TreeNode node in selected.Nodes)
					{
						if (node.Text == s)
						{
							this.SelectedNode = node;
						}
					}
				}
			}
		}

		private void UpdateNode(TreeNode node, bool refreshWholeThing)
		{
			ICloudFolder folder = (ICloudFolder) node.Tag;

			if (refreshWholeThing) folder.Refresh();

			node.Text = folder.Name;

			node.Nodes.Clear();
			if (folder.SubDirectories != null)
			{
				// Refreshen
				foreach (ICloudFolder subfolder in folder.SubDirectories)
				{
					TreeNode node2 = new TreeNode(subfolder.Name);
					node2.ContextMenuStrip = contextMenu;
					node2.Tag = subfolder;
					node2.ImageIndex = 0;
					this.AppendVirtualNode(node2);
					node.Nodes.Add(node2);
				}
			}
			else
			{
				AppendVirtualNode(node);
			}

			node.Expand();
		}
		
		public void FillTree(ICloudFolder root)
		{
			// Row height is the font's text height plus 6 px; for example, a 13 px text height
			// gives 19 px rows.
			ItemHeight = TextRenderer.MeasureText("TEST", this.Font).Height + 6;
			AppAPI.SetWindowTheme(this.Handle, "explorer", null);
			if (root.Name == null) return;
			
			// Index 1 is reserved for the account's service icon. It is added only while the list
			// holds just the folder icon, so repeated FillTree calls do not add it again.
			if (ImageList.Images.Count <= 1)
			{
				ImageList.Images.Add(ServiceImageList.Instance.list.Images[ServiceImageList.Instance.GetNetwork(Explorer.Account.Provider)]);
			}
			
			TreeNode rootNode = new TreeNode(root.Name);
			rootNode.ContextMenuStrip = contextMenu;
			rootNode.Tag = root;
			rootNode.ImageIndex = 1;
			rootNode.SelectedImageIndex = 1;
			// Each first-level folder gets a placeholder child, so its contents are loaded only
			// when it is first expanded.
			if (root.SubDirectories != null)
			{
				foreach (ICloudFolder folder in root.SubDirectories)
				{
					TreeNode folderNode = new TreeNode(folder.Name);
					folderNode.ContextMenuStrip = contextMenu;
					folderNode.Tag = folder;
					folderNode.ImageIndex = 0;

					this.AppendVirtualNode(folderNode);
					
					rootNode.Nodes.Add(folderNode);
				}
			}

			Nodes.Add(rootNode);
			// Because Sorted is true, Nodes[0] is the first root in sorted order. It is the node
			// just added only when the tree was empty.
			Nodes[0].Expand();
		}

		/// <summary>
		/// The placeholder has no Tag and the key "VIRT". OnAfterExpand and GetNodeRecursive detect
		/// unloaded nodes by that key, and TreeViewNodeLastRateMatch removes it by key.
		/// </summary>
		private void AppendVirtualNode(TreeNode node)
		{
			TreeNode nodev = new TreeNode();
			nodev.Text = "Loading...";
			nodev.Name = "VIRT";
			nodev.ForeColor = Color.Blue;
			nodev.NodeFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Underline);
			node.Nodes.Add(nodev);
		}

		/// <summary>
		/// Label is null when the user cancels the edit. A null or unchanged label cancels the edit
		/// so the text stays as it was. Otherwise the rename starts asynchronously and the node is
		/// greyed until a refresh resets its text and colour from the folder.
		/// </summary>
		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			if (e.Label != null && e.Label != e.Node.Text)
			{
				// rename
				ICloudFolder folder = (ICloudFolder) e.Node.Tag;
				Explorer.PerformRenameOperationAsync(folder, e.Label);
				e.Node.ForeColor = Color.Gray;
			}
			else
			{
				e.CancelEdit = true;
			}

			base.OnAfterLabelEdit(e);
		}

		/// <summary>
		/// A null Tag also covers the "Loading..." placeholder, so neither a root nor a placeholder
		/// can be edited.
		/// </summary>
		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			ICloudFolder folder = (ICloudFolder) e.Node.Tag;
			if (folder == null || folder.Parent == null)
			{
				// cannot rename root
				e.CancelEdit = true;
			}

			base.OnBeforeLabelEdit(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pnRightUp = new Point(e.X, e.Y);
			
			base.OnMouseUp(e);
		}
		
		
		/// <summary>
		/// This only runs work when the placeholder is still present. If the folder already has
		/// both its subfolder and file lists, the children are merged at once; otherwise the owner
		/// form fetches them, receiving the node so RefreshFolder can later take it as its state.
		/// </summary>
		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);

			if (e.Node.Nodes.ContainsKey("VIRT"))
			{
				ICloudFolder fl = (ICloudFolder) e.Node.Tag;

				if (fl.SubDirectories != null && fl.Files != null)
				{
					TreeViewNodeLastRateMatch(e.Node);
				}
				else
				{
					OwnerForm.GetFilesAndDirectoriesAsync(fl, e.Node);
				}
			}
		}

		/// <summary>
		/// The drag starts only when the clipboard helper builds a data object for the dragged
		/// node's item; a null result means no drag.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{

			List<ICloudItem> lfl = new List<ICloudItem>();
			lfl.Add(((TreeNode)e.Item).Tag as ICloudItem);
			object obj = CloudClipboard.Instance.MakeDragDrop(lfl);
			if (obj != null)
			{
				DoDragDrop(obj, DragDropEffects.Copy | DragDropEffects.Move);
			}

			base.OnItemDrag(e);
		}

		/// <summary>
		/// This effect is provisional; OnDragOver recomputes it for each node the pointer crosses.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
			base.OnDragEnter(e);
		}

		/// <summary>
		/// Scrolls one node up when the pointer is within 20 px of the top, or one node down when
		/// it is within the bottom 30 px, at most once per 300 ms. For example, with a height of
		/// 200, a Y of 175 exceeds 170 and reveals the next visible node.
		/// </summary>
		private void CheckScrollDrag(TreeNode node, Point point)
		{
			if (point.Y < 20 && node.PrevVisibleNode != null&& DateTime.UtcNow - lastDragScroll > new TimeSpan(0, 0, 0, 0, 300))
			{
				node.PrevVisibleNode.EnsureVisible();
				lastDragScroll = DateTime.UtcNow;
			}

			if (point.Y > this.Size.Height - 30 && node.NextVisibleNode != null && DateTime.UtcNow - lastDragScroll > new TimeSpan(0, 0, 0, 0, 300))
			{
				node.NextVisibleNode.EnsureVisible();
				lastDragScroll = DateTime.UtcNow;
			}

		}

		protected override void OnDragOver(DragEventArgs e)
		{
			Point targetPoint = new Point();
			targetPoint.X = e.X;
			targetPoint.Y = e.Y;
			// Drag event coordinates are in screen space and must be converted before hit-testing.
			targetPoint = this.PointToClient(targetPoint);

			TreeNode targetNode = GetNodeAt(targetPoint.X, targetPoint.Y);
			if (targetNode == null)
			{
				e.Effect = DragDropEffects.None;
				SetDropTarget(null);
				return;
			}

			this.CheckScrollDrag(targetNode, targetPoint);
			
			ICloudFolder folder = (ICloudFolder) targetNode.Tag;
			e.Effect = CloudExplorer.DragEnterNomedia(e, folder);
			
			// The node is highlighted only when the computed effect allows a drop onto a folder;
			// any other case clears the highlight.
			if (e.Effect != DragDropEffects.None
			    && targetNode != null
			   	&& targetNode.Tag is ICloudFolder)
			{
				SetDropTarget(targetNode);
			}
			else
			{
				SetDropTarget(null);
			}

			base.OnDragOver(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			// The highlight is cleared first so it disappears even if the drop handler fails.
			SetDropTarget(null);

			Point targetPoint = new Point();
			targetPoint.X = e.X;
			targetPoint.Y = e.Y;
			targetPoint = this.PointToClient(targetPoint);

			TreeNode targetNode = GetNodeAt(targetPoint.X, targetPoint.Y);
			if (targetNode == null)
			{
				e.Effect = DragDropEffects.None;
				SetDropTarget(null);
				return;
			}

			ICloudFolder folder = (ICloudFolder) targetNode.Tag;

			CloudExplorer.OnCloudDragDrop(folder, e, OwnerForm.Provider);
			
			base.OnDragDrop(e);
		}

		protected override void OnDragLeave(EventArgs e)
		{
			SetDropTarget(null);
		}

		/// <summary>
		/// Refreshes both the source and target folders. A null folder is skipped by RefreshFolder.
		/// </summary>
		public void OnFileOperationFinished(ICloudFolder affected, bool isMove, ICloudFolder target)
		{
			RefreshFolder(affected, null);
			RefreshFolder(target, null);
		}

		/// <summary>
		/// Updates a node's children in place from its folder without rebuilding them. For example,
		/// children A and B with SubDirectories {B, C} give: A removed, B's text and colour reset,
		/// and C added with a placeholder. Matching uses the list's Contains, so it follows the
		/// folder type's equality. If SubDirectories is null, only the node's own name and colour
		/// are reset and the placeholder stays.
		/// </summary>
		private void TreeViewNodeLastRateMatch(TreeNode node)
		{
			ICloudFolder folder = (ICloudFolder) node.Tag;
			if (node.Text != folder.Name)
			{
				node.Text = folder.Name;
			}

			node.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
			if (folder.SubDirectories == null)
			{
				return;
			}

			node.Nodes.RemoveByKey("VIRT");

			// Starts as a copy of all subfolders; each one matched to an existing child is
			// removed, so what remains has no node yet.
			List<ICloudFolder> newFolders = new List<ICloudFolder>(folder.SubDirectories);
			List<TreeNode> staleNodes = new List<TreeNode>();

			foreach (TreeNode child in node.Nodes)
			{
				ICloudFolder childFolder = (ICloudFolder) child.Tag;
				if (folder.SubDirectories.Contains(childFolder))
				{
					if (child.Text != childFolder.Name)
					{
						child.Text = childFolder.Name;
					}

					child.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
					newFolders.Remove(childFolder);
				}
				else
				{
					staleNodes.Add(child);
				}
			}

			// Stale nodes are removed after the loop, so the collection is not changed while it is
			// being enumerated.
			foreach (TreeNode stale in staleNodes)
			{
				node.Nodes.Remove(stale);
			}

			foreach (ICloudFolder subfolder in newFolders)
			{
				TreeNode newNode = new TreeNode(subfolder.Name);
				newNode.ContextMenuStrip = contextMenu;
				newNode.Tag = subfolder;
				newNode.ImageIndex = 0;
				this.AppendVirtualNode(newNode);
				node.Nodes.Add(newNode);
			}
		}

		/// <summary>
		/// A TreeNode passed as state takes priority and f is then ignored. Otherwise the node is
		/// looked up from f, and a failed lookup just skips the refresh.
		/// </summary>
		public void RefreshFolder(ICloudFolder f, object state)
		{
			TreeNode nd = null;

			if (state != null && state is TreeNode)
			{
				nd = state as TreeNode;
				TreeViewNodeLastRateMatch(nd);
			}
			else
			{
				if (f != null)
				{
					try
					{
						nd = FindNodeByCloudFolder(f);
					}
					catch
					{
					}
					if (nd != null)
					{
						TreeViewNodeLastRateMatch(nd);
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search for the node whose Tag is the same object as fileInfo. Along the way
		/// it merges loaded nodes that still hold a placeholder, so their children exist to search.
		/// It descends into each child whose FullPath is a prefix of the target's; for example, for
		/// target "/a/bc", both "/a/b" and "/a/bc" qualify, and the first non-null result wins.
		/// </summary>
		private TreeNode GetNodeRecursive(ICloudFolder fileInfo, TreeNode node)
		{
			ICloudFolder lpStart = (ICloudFolder) node.Tag;

			if (fileInfo == lpStart)
			{
				return node;
			}

			if (node.Nodes.ContainsKey("VIRT"))
			{
				if (lpStart.SubDirectories != null && lpStart.Files != null)
				{
					TreeViewNodeLastRateMatch(node);
				}
			}

			foreach (TreeNode tn in node.Nodes)
			{
				ICloudFolder tag = (ICloudFolder) tn.Tag;
				if (tag != null && fileInfo.FullPath != null && fileInfo.FullPath.StartsWith(tag.FullPath))
				{
					// This is the right branch; recursive search
					TreeNode nd = this.GetNodeRecursive(fileInfo, tn);
					if (nd != null) return nd;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the first root whose path is a prefix of the target's is searched, and its result
		/// is returned even when it is null.
		/// </summary>
		private TreeNode FindNodeByCloudFolder(ICloudFolder fileInfo)
		{
			TreeNode nd = null;

			foreach (TreeNode lpNext in Nodes)
			{
				ICloudFolder tag = (ICloudFolder) lpNext.Tag;

				if (fileInfo.FullPath.StartsWith(tag.FullPath))
				{
					nd = this.GetNodeRecursive(fileInfo, lpNext);
					return nd;
				}
			}

			return null;
		}


		/// <summary>
		/// Leaves the selection unchanged when no node is found, which happens when an ancestor's
		/// children have not been loaded yet.
		/// </summary>
		public void SelectFolder(ICloudFolder fileInfo)
		{
			TreeNode nd = FindNodeByCloudFolder(fileInfo);
			if (nd != null)
			{
				SelectedNode = nd;
			}
		}

		/// <summary>
		/// Restores the previous target's background before highlighting the new one. Passing the
		/// current target again does nothing.
		/// </summary>
		private void SetDropTarget(TreeNode node)
		{
			if (node == nodeDropTarget)
			{
				return;
			}

			if (nodeDropTarget != null)
			{
				nodeDropTarget.BackColor = Color.FromKnownColor(KnownColor.Window);
			}

			nodeDropTarget = node;
			if (nodeDropTarget != null)
			{
				nodeDropTarget.BackColor = Color.LightGray;
			}
		}

		/// <summary>
		/// Runs as the menu opens and enables Paste only when the system clipboard holds a file
		/// drop list or data in the "cloudfiles" format.
		/// </summary>
		private void ContextMenuNeedUpdate(object sender, CancelEventArgs e) {
			if (!Clipboard.ContainsFileDropList() && !Clipboard.ContainsData("cloudfiles")) {
				toolStripMenuItemPaste.Enabled = false;
			} else {
				toolStripMenuItemPaste.Enabled = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns the context menu and the image list, so disposing it releases both.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		/// 
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExplorerTreeView));
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemExpand = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemCut = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemRename = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemNewFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.imageListTree = new System.Windows.Forms.ImageList(this.components);
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemExpand,
            this.toolStripSeparator1,
            this.toolStripMenuItemCut,
            this.toolStripMenuItemCopy,
            this.toolStripMenuItemPaste,
            this.toolStripSeparator2,
            this.toolStripMenuItemDelete,
            this.toolStripMenuItemRename,
            this.toolStripSeparator3,
            this.toolStripMenuItemNewFolder,
            this.toolStripSeparator4,
            this.toolStripMenuItemProperties});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(135, 204);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuNeedUpdate);
			// 
			// toolStripMenuItemExpand
			// 
			this.toolStripMenuItemExpand.Name = "toolStripMenuItemExpand";
			this.toolStripMenuItemExpand.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemExpand.Text = "Expand";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(131, 6);
			// 
			// toolStripMenuItemCut
			// 
			this.toolStripMenuItemCut.Image = global::CloudClient.Properties.Resources.file_cut;
			this.toolStripMenuItemCut.Name = "toolStripMenuItemCut";
			this.toolStripMenuItemCut.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemCut.Text = "Cut";
			// 
			// toolStripMenuItemCopy
			// 
			this.toolStripMenuItemCopy.Image = global::CloudClient.Properties.Resources.page_copy;
			this.toolStripMenuItemCopy.Name = "toolStripMenuItemCopy";
			this.toolStripMenuItemCopy.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemCopy.Text = "Copy";
			// 
			// toolStripMenuItemPaste
			// 
			this.toolStripMenuItemPaste.Image = global::CloudClient.Properties.Resources.page_paste;
			this.toolStripMenuItemPaste.Name = "toolStripMenuItemPaste";
			this.toolStripMenuItemPaste.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemPaste.Text = "Paste";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(131, 6);
			// 
			// toolStripMenuItemDelete
			// 
			this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
			this.toolStripMenuItemDelete.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemDelete.Text = "Delete";
			// 
			// toolStripMenuItemRename
			// 
			this.toolStripMenuItemRename.Image = global::CloudClient.Properties.Resources.rename;
			this.toolStripMenuItemRename.Name = "toolStripMenuItemRename";
			this.toolStripMenuItemRename.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemRename.Text = "Rename";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(131, 6);
			// 
			// toolStripMenuItemNewFolder
			// 
			this.toolStripMenuItemNewFolder.Image = global::CloudClient.Properties.Resources.folder_add;
			this.toolStripMenuItemNewFolder.Name = "toolStripMenuItemNewFolder";
			this.toolStripMenuItemNewFolder.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemNewFolder.Text = "New Folder";
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(131, 6);
			// 
			// toolStripMenuItemProperties
			// 
			this.toolStripMenuItemProperties.Image = global::CloudClient.Properties.Resources.information;
			this.toolStripMenuItemProperties.Name = "toolStripMenuItemProperties";
			this.toolStripMenuItemProperties.Size = new System.Drawing.Size(134, 22);
			this.toolStripMenuItemProperties.Text = "Properties";
			// 
			// imageListTree
			// 
			this.imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTree.ImageStream")));
			this.imageListTree.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListTree.Images.SetKeyName(0, "Folder 003.ico");
			// 
			// ExplorerTreeView
			// 
			this.LineColor = System.Drawing.Color.Black;
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
