using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WindowsNativeLib;

namespace CloudClient {
	internal class LocalFolderTree : TreeView
	{

		internal event ParentFolderDeleted OnParentFolderDeleted;

		private TreeNode m_dragNode;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExpand;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemNewFolder;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCut;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCopy;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPaste;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRename;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemProperties;

        public LocalFolderTree(){
			InitializeComponent ();
            LoadLanguage ();
            UIHelper.PrepareContextMenu (this.contextMenu);

            HideSelection = false;
            ShowLines = false;
            FullRowSelect = true;
            AllowDrop = true;
            LabelEdit = true;
            Sorted = true;
            
            this.imageManager = new ImageManager (IconSize.Small);
            UIHelper.PrepareImageList (this.imageManager.CustomImageList, this);
            this.ImageList = this.imageManager.CustomImageList;
            
            this.toolStripMenuItemExpand.Click += new System.EventHandler (toolStripMenuItemExpand_Click);
			this.toolStripMenuItemNewFolder.Click += new System.EventHandler (toolStripMenuItemNewFolder_Click);
			this.toolStripMenuItemDelete.Click += new System.EventHandler (toolStripMenuItemDelete_Click);
			this.toolStripMenuItemCopy.Click += new System.EventHandler (toolStripMenuItemCopy_Click);
			this.toolStripMenuItemCut.Click += new System.EventHandler (toolStripMenuItemCut_Click);
			this.toolStripMenuItemPaste.Click += new System.EventHandler (toolStripMenuItemPaste_Click);
            this.toolStripMenuItemProperties.Click +=new System.EventHandler(toolStripMenuItemProperties_Click);
			this.toolStripMenuItemRename.Click += new System.EventHandler (toolStripMenuItemRename_Click);

		}

        public void LoadLanguage() {
            this.toolStripMenuItemExpand.Text = Language.GetInstance ().GetString ("EXPAND");
			this.toolStripMenuItemNewFolder.Text = Language.GetInstance ().GetString ("NEWFOLDER");
			this.toolStripMenuItemDelete.Text = Language.GetInstance ().GetString ("DELETE");
			this.toolStripMenuItemCopy.Text = Language.GetInstance ().GetString ("COPY");
			this.toolStripMenuItemCut.Text = Language.GetInstance ().GetString ("CUT");
			this.toolStripMenuItemPaste.Text = Language.GetInstance ().GetString ("PASTE");
            this.toolStripMenuItemProperties.Text = Language.GetInstance ().GetString("PROPERTIES");
            this.toolStripMenuItemRename.Text = Language.GetInstance ().GetString("RENAME");
        }

		void toolStripMenuItemRename_Click (object sender, EventArgs e) {

			TreeNode n = GetNodeAt (lastRightClick);
			if (n == null) {
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;
			if (item.IsVirtualFolder ()) {
				return;
			}

			n.BeginEdit ();
		}

		void toolStripMenuItemProperties_Click(object sender, EventArgs e) {
			TreeNode n = GetNodeAt (lastRightClick);
			if (n == null) {
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;
			WindowsNativeLib.Shell.ShowPropForm (item.FullPath);
		}

		void toolStripMenuItemCut_Click (object sender, EventArgs e) {
			StringCollection files = new StringCollection ();

			TreeNode n = this.GetNodeAt (this.lastRightClick);
			if (n == null) {
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;
			files.Add (item.FullPath);

			if (files.Count > 0) {
				byte[] moveEffect = new byte[] { 2, 0, 0, 0 };
				MemoryStream dropEffect = new MemoryStream ();
				dropEffect.Write (moveEffect, 0, moveEffect.Length);

				DataObject dataObject = new DataObject ();
				dataObject.SetFileDropList (files);
				dataObject.SetData ("Preferred DropEffect", dropEffect);
				Clipboard.Clear ();
				Clipboard.SetDataObject (dataObject, true);
			}
		}

		void toolStripMenuItemCopy_Click (object sender, EventArgs e) {
			StringCollection files = new StringCollection ();

			TreeNode n = this.GetNodeAt (this.lastRightClick);
			if (n == null) {
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;
			files.Add (item.FullPath);

			if (files.Count > 0) {

				DataObject dataObject = new DataObject ();
				dataObject.SetFileDropList (files);
				Clipboard.Clear ();
				Clipboard.SetDataObject (dataObject, true);
			}
		}

		void toolStripMenuItemExpand_Click (object sender, EventArgs e) {
			TreeNode n = GetNodeAt (lastRightClick);
			if (n == null) {
				return;
			}

			if (n.IsExpanded) {
				n.Collapse ();
				return;
			}
			n.Expand ();
		}

		void toolStripMenuItemPaste_Click (object sender, EventArgs e) {

			if (Clipboard.ContainsFileDropList ()) {
				TreeNode n = this.GetNodeAt (this.lastRightClick);
				if (n == null) {
					return;
				}
				LocalFolderItem item = (LocalFolderItem)n.Tag;

				DataObject dataObject = Clipboard.GetDataObject () as DataObject;
				MemoryStream dropEffect = dataObject.GetData ("Preferred DropEffect") as MemoryStream;
				bool isMove = false;
				if (dropEffect != null) {
					byte[] bits = new byte[4];
					dropEffect.Read (bits, 0, 4);
					isMove = bits[0] == 2 && bits[1] == 0 && bits[2] == 0 && bits[3] == 0;
				}
				StringCollection files = dataObject.GetFileDropList ();
				string[] list = new string[files.Count];
				files.CopyTo (list, 0);

				ShellFileInfo sfo = new ShellFileInfo ();
				sfo.FromFiles = list;
				sfo.ToFiles = new string[] { item.FullPath };
				if (!isMove) {
					sfo.OperationType = ShellFileInfo.ShellFileOperationType.FO_COPY;
				} else {
					sfo.OperationType = ShellFileInfo.ShellFileOperationType.FO_MOVE;
				}
				sfo.Handle = Handle;
				if (sfo.ExecuteOperation ()) {
					((LocalFolderItem)item).RefreshChildFolders ();
				}
			}
		}

		void toolStripMenuItemDelete_Click (object sender, EventArgs e) {


			TreeNode n = GetNodeAt (lastRightClick);
			if (n != null) {
				LocalFolderItem item = (LocalFolderItem)n.Tag;
				if (item.IsVirtualFolder ()) {
					return;
				}

				if (item.CanGoToDeleteFolder ()) {
					n.Remove ();
					if (OnParentFolderDeleted != null) {
						OnParentFolderDeleted (item.GetParentFolder ());
					}
				}
			}
		}

		void toolStripMenuItemNewFolder_Click (object sender, EventArgs e) {

			string name = "";
			TreeNode n = GetNodeAt (lastRightClick);
			if (n == null) {
				return;
			}

			if (Dialogs.InputDialog.InputBox (Language.GetInstance ().GetFormattedString ("CREATESUBFOLDERFOR", n.Text), Language.GetInstance ().GetString ("NEWFOLDERNAME"), ref name) == DialogResult.OK && name.Length > 0) {
				LocalFolderItem item = (LocalFolderItem)n.Tag;
				if (item.CreateNewSubFolder (name)) {
					RefreshNode (n);
				}
				foreach (TreeNode sn in n.Nodes) {
					if (sn.Text == name) {
						this.SelectedNode = sn;
					}
				}
				if (OnParentFolderDeleted != null) {
					OnParentFolderDeleted (item);
				}
			}
		}

		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x02000000;
				return cp;
			}
		}

		private Point lastRightClick;
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
			this.lastRightClick = new Point (e.X, e.Y);
			base.OnMouseUp (e);
		}

		private ImageManager imageManager;

		protected override void InitLayout () {
			base.InitLayout ();
			try {
				WindowsNativeLib.Shell.SetWindowTheme (Handle, "explorer", null);
			} catch {
			}
		}

		internal void AddRoot (LocalFolderItem root) {
			this.ItemHeight = TextRenderer.MeasureText ("TEST", Font).Height + 6;
			WindowsNativeLib.Shell.SetWindowTheme (Handle, "explorer", null);
			TreeNode n = new TreeNode (root.Name);
			n.ContextMenuStrip = this.contextMenu;
			n.Tag = root;
			n.ImageIndex = imageManager.GetImageIndex (root);
			n.SelectedImageIndex = n.ImageIndex;

			foreach (LocalFolderItem child in root.GetChildFolders()) {
				TreeNode childNode = new TreeNode (child.Name);
				childNode.ContextMenuStrip = this.contextMenu;
				childNode.Tag = child;
				childNode.ImageIndex = childNode.SelectedImageIndex = imageManager.GetImageIndex (child);
				AddVirtualTreeNode (childNode);
				n.Nodes.Add (childNode);
			}
			this.Nodes.Add (n);
			this.Nodes[0].Expand ();
		}

		private void AddVirtualTreeNode (TreeNode node) {
			TreeNode v = new TreeNode ();
			v.Text = "Loading...";
			v.Name = "VIRT";
			v.ForeColor = Color.Blue;
			v.NodeFont = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
			node.Nodes.Add (v);
		}

		protected override void OnAfterExpand (TreeViewEventArgs e) {
			base.OnAfterExpand (e);
			if (e.Node.Nodes.ContainsKey ("VIRT")) {
				RefreshNode (e.Node);
			}
		}

		protected override void OnAfterSelect (TreeViewEventArgs e) {
			LocalFolderItem item = (LocalFolderItem)e.Node.Tag;
			if (!System.IO.Directory.Exists(item.FullPath) && !item.IsVirtualFolder ()) {
				e.Node.Remove ();
				return;
			}
			base.OnAfterSelect (e);
		}

		private void RefreshNode (TreeNode node) {
			LocalFolderItem item = (LocalFolderItem)node.Tag;
			node.Text = item.Name;
			node.Nodes.RemoveByKey ("VIRT");

			if (item.GetChildFolders() == null) {
				item.RefreshChildFolders ();
			}
			if (item.GetChildFolders () == null) {
				node.Remove ();
				return;
			}
			List<LocalFolderItem> children = new List<LocalFolderItem> (item.GetChildFolders ());
			List<TreeNode> toremove = new List<TreeNode> ();
			foreach (TreeNode dn in node.Nodes) {
				LocalFolderItem dni = (LocalFolderItem)dn.Tag;
				if (item.GetChildFolders ().Contains (dni)) {
					dn.Text = dni.Name;
					children.Remove (dni);
				} else {
					toremove.Add (dn);
				}
			}
			foreach (TreeNode rn in toremove) {
				node.Nodes.Remove (rn);
			}

			foreach (LocalFolderItem newitem in children) {
				TreeNode nn = new TreeNode (newitem.Name);
				nn.ContextMenuStrip = this.contextMenu;
				nn.Tag = newitem;
				nn.ImageIndex = nn.SelectedImageIndex = imageManager.GetImageIndex (newitem);
				AddVirtualTreeNode (nn);
				node.Nodes.Add (nn);
			}
		}

		private TreeNode FindNodeForItem(LocalFolderItem item, TreeNode node){
			LocalFolderItem node_item = (LocalFolderItem)node.Tag;
			if ((object)item == (object)node_item) {
				return node;
			}
			if (node.Nodes.ContainsKey ("VIRT") && item.FullPath.Contains (node_item.FullPath)) {
				RefreshNode (node);
			}
			if (!node.Nodes.ContainsKey ("VIRT")) {
				foreach (TreeNode sn in node.Nodes) {
					TreeNode foundnode = FindNodeForItem (item, sn);
					if (foundnode != null) {
						return foundnode;
					}
				}
			}
			return null;
		}

		private TreeNode FindSelectedNode(LocalFolderItem item){
			TreeNode foundnode = null;
			foreach (TreeNode n in this.Nodes) {
				foundnode = FindNodeForItem (item, n);
				if (foundnode != null) {
					return foundnode;
				}
			}
			return null;
		}

		private TreeNode FindNodeForPath(string path, TreeNode node){
			LocalFolderItem node_item = (LocalFolderItem)node.Tag;
			if (path == node_item.FullPath) {
				return node;
			}
			if (node.Nodes.ContainsKey ("VIRT") && path.Contains (node_item.FullPath)) {
				RefreshNode (node);
			}
			if (!node.Nodes.ContainsKey ("VIRT")) {
				foreach (TreeNode sn in node.Nodes) {
					TreeNode foundnode = FindNodeForPath (path, sn);
					if (foundnode != null) {
						return foundnode;
					}
				}
			}
			return null;
		}

		private TreeNode FindNodeForPath(String path){
			TreeNode foundnode = null;
			foreach (TreeNode n in this.Nodes) {
				foundnode = FindNodeForPath (path, n);
				if (foundnode != null) {
					return foundnode;
				}
			}
			return null;
		}

		internal void SelectNewFolder (LocalFolderItem item) {
			TreeNode new_node = FindSelectedNode (item);
			if (new_node != null) {
				this.SelectedNode = new_node;
			} else {
				if (item.GetParentFolder () != null) {
					// Didnt find a node, lets update the hierachy if the parent exists
					RefreshForItem (item.GetParentFolder ());
					new_node = FindSelectedNode (item);
					if (new_node != null) {
						this.SelectedNode = new_node;
					}
				}
			}
		}

		protected override void OnBeforeLabelEdit (NodeLabelEditEventArgs e) {
			LocalFolderItem item = (LocalFolderItem)e.Node.Tag;
			if (item.IsVirtualFolder ()) {
				e.CancelEdit = true;
			}
		}

		protected override void OnAfterLabelEdit (NodeLabelEditEventArgs e) {
			if (e.Label != null && e.Label != e.Node.Text) {
				LocalFolderItem item = (LocalFolderItem)e.Node.Tag;
				if (!item.Rename (e.Label)) {
					e.CancelEdit = true;
				}
			} else {
				//No text changed, cancel edit
				e.CancelEdit = true;
			}
			base.OnAfterLabelEdit (e);
		}

		internal void RefreshForItem (LocalFolderItem item) {
			if (this.InvokeRequired) {
				this.Invoke (new MethodInvoker (delegate { RefreshForItem (item); }));
				return;
			}
			TreeNode rec_node = FindSelectedNode (item);
			if (rec_node != null) {
				RefreshNode (rec_node);
			}
		}

		private void DragNodeSelect (TreeNode item) {
			if (item == m_dragNode) {
				return;
			}

			if (m_dragNode != null) {
				m_dragNode.BackColor = Color.FromKnownColor (KnownColor.Window);
			}
			m_dragNode = item;
			if (m_dragNode != null) {
				m_dragNode.BackColor = Color.FromKnownColor (KnownColor.LightGray);
			}
		}

		protected override void OnItemDrag (ItemDragEventArgs e) {

			List<string> items = new List<string> ();

			var item = ((TreeNode)e.Item).Tag as LocalFolderItem;
			if (!item.IsVirtualFolder ()) {
				items.Add (item.FullPath);
			}
			if (items.Count > 0) {
                this.DoDragDrop(new DataObject(DataFormats.FileDrop, items.ToArray()), DragDropEffects.Move | DragDropEffects.Copy);
			}
			base.OnItemDrag (e);
		}

		protected override void OnDragOver (DragEventArgs e) {

			Point formPoint;
			formPoint = new Point ();
			formPoint.X = e.X;
			formPoint.Y = e.Y;
			formPoint = this.PointToClient (formPoint);

			TreeNode n = this.GetNodeAt (formPoint.X, formPoint.Y);
			if (n == null) {
				e.Effect = DragDropEffects.None;
				DragNodeSelect (null);
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;
			if (item.FullPath.Length == 0) {
				e.Effect = DragDropEffects.None;
				DragNodeSelect (null);
				return;
			}
			
            //Handle drag from App
            if (e.Data.GetDataPresent (typeof (List<CloudClient.Model.ICloudItem>))) {
                e.Effect = DragDropEffects.Copy;
            } else
                
            //Handle drag from explorer
            if (e.Data.GetDataPresent (DataFormats.FileDrop)) {
                string path = System.IO.Path.GetPathRoot(item.FullPath);
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                bool domove = true;
                foreach (string f in files)
                {
                    string fr = System.IO.Path.GetPathRoot(f);
                    if (fr != path)
                    {
                        domove = false;
                        break;
                    }
                }
                if (domove)
                {
                    if ((e.KeyState & 8) == 8)
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.Copy;
                }
            } else {
                e.Effect = DragDropEffects.None;
                DragNodeSelect (null);
            }

			if (e.Effect != DragDropEffects.None && n != null && n.Tag is LocalFolderItem) {
				DragNodeSelect (n);
			} else {
				DragNodeSelect (null);
			}

			base.OnDragOver (e);
		}

		protected override void OnDragDrop (DragEventArgs e) {

			DragNodeSelect (null);

			Point formPoint;
			formPoint = new Point ();
			formPoint.X = e.X;
			formPoint.Y = e.Y;
			formPoint = this.PointToClient (formPoint);

			TreeNode n = this.GetNodeAt (formPoint.X, formPoint.Y);
			if (n == null) {
				e.Effect = DragDropEffects.None;
				DragNodeSelect (null);
				return;
			}

			LocalFolderItem item = (LocalFolderItem)n.Tag;

			//Handle App
            if (e.Data.GetDataPresent (typeof (List<CloudClient.Model.ICloudItem>))) {
                List<CloudClient.Model.ICloudItem> items = (e.Data.GetData (typeof (List<CloudClient.Model.ICloudItem>)) as List<CloudClient.Model.ICloudItem>);
                DropHandler.HandleCloudItemDrop (items, item.FullPath, e.Effect == DragDropEffects.Move);
                return;
            }

            //Handle Explorer
            if (e.Data.GetDataPresent (DataFormats.FileDrop)) {
                string path = System.IO.Path.GetPathRoot(item.FullPath);
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                ShellFileInfo sfo = new ShellFileInfo();
                sfo.FromFiles = files;
                sfo.ToFiles = new string[] { item.FullPath };
                if (e.Effect == DragDropEffects.Copy)
                {
                    sfo.OperationType = ShellFileInfo.ShellFileOperationType.FO_COPY;
                }
                else
                {
                    sfo.OperationType = ShellFileInfo.ShellFileOperationType.FO_MOVE;
                }
                sfo.Handle = this.Handle;
                sfo.ExecuteOperation();
                if (item as LocalFolderItem != null) {
                    (item as LocalFolderItem).RefreshChildFolders ();
                    RefreshForItem (item as LocalFolderItem);
                }

                TreeNode parent = FindNodeForPath (files[0]);
                parent = parent != null ? parent.Parent : null;
                if (parent != null) {
                    (parent.Tag as LocalFolderItem).RefreshChildFolders ();
                    RefreshForItem (parent.Tag as LocalFolderItem);
                }
            }
		}


		protected override void OnDragLeave (EventArgs e) {
			DragNodeSelect (null);
		}

	    private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
	    {
            if(Clipboard.ContainsFileDropList() || Clipboard.ContainsData("cloudfiles")){
	            toolStripMenuItemPaste.Enabled = true;
	        }else{
	            toolStripMenuItemPaste.Enabled = false;
	        }
	    }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose (bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose (disposing);
        }

        #region Windows Form Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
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
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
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
            this.toolStripMenuItemCut.Image = global::CloudClient.Properties.Resources.cut;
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
            this.toolStripMenuItemPaste.Image = global::CloudClient.Properties.Resources.paste_plain;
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
            this.toolStripMenuItemDelete.Image = global::CloudClient.Properties.Resources.page_delete;
            this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
            this.toolStripMenuItemDelete.Size = new System.Drawing.Size(134, 22);
            this.toolStripMenuItemDelete.Text = "Delete";
            // 
            // toolStripMenuItemRename
            // 
            this.toolStripMenuItemRename.Image = global::CloudClient.Properties.Resources.textfield_rename;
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
            // LocalFolderTree
            // 
            this.LineColor = System.Drawing.Color.Black;
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

    }
}
