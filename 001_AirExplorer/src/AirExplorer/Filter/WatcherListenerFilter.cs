/*
 * A virtual-mode ListView that lists the subfolders and files of one current folder
 * (listenerSchema) and offers file commands through a context menu, keyboard shortcuts, in-place
 * renaming and drag and drop. OrderInitializer sets the folder, and VerifyInitializer rebuilds
 * errorSchema, a sorted list that pairs each entry with a ListViewItem; OnRetrieveVirtualItem
 * builds each ListViewItem only when the row is first shown. Icons come from a
 * ServiceExpressionContainer, which is recreated when the view mode or folder changes and reports
 * finished icons back through InitInitializer, marshalled to the UI thread. Clipboard and drop
 * data become ConfigValueAnnotation shell file operations, or DefinitionTokenizer.ComputeGetter
 * transfers for cloud entries. Column widths and display order are saved and restored under the
 * key prefix "FilesList".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Annotations;
using AirExplorer.Containers;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using AirExplorer.Services;
using CloudClient;
using Renci.Common;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using ListView = System.Windows.Forms.ListView;
using MemoryStream = System.IO.MemoryStream;
using View = System.Windows.Forms.View;

namespace AirExplorer.Filter
{
  /// <summary>
  /// The code below uses ListView members directly (Columns, VirtualListSize, SelectedIndices and
  /// the virtual-item overrides), so ExceptionInterpreterListener is a ListView subclass.
  /// </summary>
  internal class WatcherListenerFilter : ExceptionInterpreterListener
  {
    private ColumnHeader _ModelSchema;
    private ColumnHeader _TokenSchema;
    private ColumnHeader m_AttributeSchema;
    private ColumnHeader expressionSchema;
    /// <summary>
    /// The folder whose contents are listed. When it is null the list is empty, and the handlers
    /// that read its path do not check for null.
    /// </summary>
    private InitializerAttributeService listenerSchema;
    /// <summary>
    /// Holds one entry per subfolder followed by one per file, then sorted by _BaseSchema. Each
    /// Value stays null until OnRetrieveVirtualItem first builds that row, so list index i here is
    /// virtual row i.
    /// </summary>
    private List<KeyValuePair<IssuerCollection, ListViewItem>> errorSchema;
    /// <summary>
    /// This is the index of the column used for sorting. _AnnotationSchema below holds the
    /// direction: ascending when true.
    /// </summary>
    private int m_DispatcherSchema;
    private bool _AnnotationSchema;
    /// <summary>
    /// This is the comparer used to sort errorSchema. OnColumnClick copies the sort column and
    /// direction into it before each re-sort.
    /// </summary>
    private ParamsSchema _BaseSchema;
    /// <summary>
    /// This is the folder row currently highlighted as a drop target. SetInitializer restores its
    /// colour before highlighting another row.
    /// </summary>
    private ListViewItem _InterpreterSchema;
    private ToolStripMenuItem candidateSchema;
    private ToolStripMenuItem m_ClassSchema;
    private ToolStripMenuItem valueSchema;
    private ToolStripMenuItem wrapperSchema;
    private ToolStripMenuItem definitionSchema;
    private ToolStripMenuItem roleSchema;
    private ToolStripMenuItem m_RecordSchema;
    private ToolStripMenuItem bridgeSchema;
    private ToolStripMenuItem m_RuleSchema;
    private ToolStripMenuItem m_InterceptorSchema;
    private ToolStripSeparator _ParameterSchema;
    private ToolStripSeparator registrySchema;
    private ToolStripSeparator m_WatcherSchema;
    private ToolStripSeparator instanceSchema;
    /// <summary>
    /// This is the icon provider for rows. Its proxyIdentifier image list is assigned to
    /// SmallImageList or LargeImageList, depending on the view.
    /// </summary>
    private ServiceExpressionContainer databaseSchema;
    private ListViewMode m_SingletonSchema;
    /// <summary>
    /// Set in OnDragOver when KeyState bit 2 (the right mouse button in WinForms) is held.
    /// OnDragDrop reads it and shows a copy or move menu instead of dropping at once.
    /// </summary>
    private bool _TokenizerSchema;
    /// <summary>
    /// Backing delegate of listenerDescriptor. FindInitializer invokes it with the new row count.
    /// </summary>
    private TestInterpreterListener _AdvisorSchema;
    /// <summary>
    /// Owns the context menu strip so that Dispose can release it.
    /// </summary>
    private IContainer identifierSchema;
    private global::System.Windows.Forms.ContextMenuStrip objectSchema;

    /// <summary>
    /// Subscribers receive the row count each time FindInitializer changes VirtualListSize.
    /// </summary>
    internal event TestInterpreterListener listenerDescriptor
    {
      add
      {
        TestInterpreterListener initializerDescriptor = this._AdvisorSchema;
        TestInterpreterListener comparison;
        do
        {
          comparison = initializerDescriptor;
          TestInterpreterListener testInterpreterListener = (TestInterpreterListener) Delegate.Combine((Delegate) comparison, (Delegate) value);
          // CompareExchange stores the combined delegate only if the field still holds comparison,
          // and it returns what it found. A mismatch means another thread changed the field in
          // between, so the loop retries from that newer value and no subscription is lost.
          initializerDescriptor = Interlocked.CompareExchange<TestInterpreterListener>(ref this._AdvisorSchema, testInterpreterListener, comparison);
        }
        while (initializerDescriptor != comparison);
      }
      remove
      {
        TestInterpreterListener initializerDescriptor = this._AdvisorSchema;
        TestInterpreterListener comparison;
        do
        {
          comparison = initializerDescriptor;
          TestInterpreterListener testInterpreterListener = (TestInterpreterListener) Delegate.Remove((Delegate) comparison, (Delegate) value);
          // Same lock-free retry as in add, with Delegate.Remove in place of Combine.
          initializerDescriptor = Interlocked.CompareExchange<TestInterpreterListener>(ref this._AdvisorSchema, testInterpreterListener, comparison);
        }
        while (initializerDescriptor != comparison);
      }
    }

        public WatcherListenerFilter()
        {
            // StopInitializer must run first because it creates objectSchema, which every menu
            // item below is added to.
            this.StopInitializer();
            this.DoubleBuffered = true;
            this._ModelSchema = new ColumnHeader();
            this._TokenSchema = new ColumnHeader();
            this.m_AttributeSchema = new ColumnHeader();
            this.expressionSchema = new ColumnHeader();
            // The column order is name, size, date and type. This matches the order of the four
            // subitem strings that DestroyInitializer builds for each row.
            this.Columns.AddRange(new ColumnHeader[4]
            {
        this._ModelSchema,
        this._TokenSchema,
        this.m_AttributeSchema,
        this.expressionSchema
            });
            // Header texts are looked up by key through
            // RuleListenerFilter.MoveTest().InterruptTest. PrintInitializer reads the same keys
            // again to refresh them later.
            this._ModelSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
            this._ModelSchema.Width = 150;
            this._TokenSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            this._TokenSchema.Width = 110;
            this.m_AttributeSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
            this.m_AttributeSchema.Width = 116;
            this.expressionSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");
            this.expressionSchema.Width = 116;
            Renci.Common.RuleStrategy.PrintStatus(objectSchema);
            // Each menu item is bound to a handler. OnKeyDown calls the same handlers directly for
            // the keyboard shortcuts.
            this.candidateSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("OPEN"), null, new EventHandler(this.NewInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.candidateSchema);
            this.m_ClassSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("OPENWITH"), Renci.Common.RuleStrategy.InsertStatus("openwith16x16.png", 16, this, null), new EventHandler(this.RegisterInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.m_ClassSchema);
            this._ParameterSchema = new ToolStripSeparator();
            this.objectSchema.Items.Add((ToolStripItem)this._ParameterSchema);
            this.valueSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("CUT"), Renci.Common.RuleStrategy.InsertStatus("cortar16x16.png", 16, this, null), new EventHandler(this.UpdateInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.valueSchema);
            this.wrapperSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("COPY"), Renci.Common.RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null), new EventHandler(this.DefineInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.wrapperSchema);
            this.definitionSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("PASTE"), Renci.Common.RuleStrategy.InsertStatus("paste16x16.png", 16, this, null), new EventHandler(this.InsertInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.definitionSchema);
            this.registrySchema = new ToolStripSeparator();
            this.objectSchema.Items.Add((ToolStripItem)this.registrySchema);
            this.roleSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("DELETE"), Renci.Common.RuleStrategy.InsertStatus("borrar16x16.png", 16, this, null), new EventHandler(this.SelectInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.roleSchema);
            this.m_RecordSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("RENAME"), Renci.Common.RuleStrategy.InsertStatus("rename16x16.png", 16, this, null), new EventHandler(this.PopInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.m_RecordSchema);
            // This item starts in the menu, but CustomizeInitializer hides it unless the first
            // selected file has a .cloudencoded or .cloudencoded2 name.
            this.m_InterceptorSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("DECRYPT"), Renci.Common.RuleStrategy.InsertStatus("encriptado16x16.png", 16, this, null), new EventHandler(this.PatchInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.m_InterceptorSchema);
            this.m_WatcherSchema = new ToolStripSeparator();
            this.objectSchema.Items.Add((ToolStripItem)this.m_WatcherSchema);
            this.bridgeSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER"), Renci.Common.RuleStrategy.InsertStatus("crearcarpeta16x16.png", 16, this, null), new EventHandler(this.CreateInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.bridgeSchema);
            this.instanceSchema = new ToolStripSeparator();
            this.objectSchema.Items.Add((ToolStripItem)this.instanceSchema);
            this.m_RuleSchema = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES"), Renci.Common.RuleStrategy.InsertStatus("propierties16x16.png", 16, this, null), new EventHandler(this.CalcInitializer));
            this.objectSchema.Items.Add((ToolStripItem)this.m_RuleSchema);
            // The menu's Opening event, hooked in StopInitializer, adjusts visibility and paste
            // state each time the menu opens.
            this.ContextMenuStrip = this.objectSchema;
            this.View = View.Details;
            // Notset matches no case in ResetInitializer's switch, so View stays Details as set
            // above. If m_SingletonSchema already equals Notset, that call returns before creating
            // databaseSchema.
            this.ResetInitializer(ListViewMode.Notset);
            // In virtual mode, rows come only from OnRetrieveVirtualItem, and reading Items[i]
            // triggers that callback for row i.
            this.VirtualMode = true;
            this.LabelEdit = true;
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.AllowDrop = true;
            this.ShowItemToolTips = true;
            this.AllowColumnReorder = true;
            // The comparer and list are created after ResetInitializer has run. That is still safe
            // because its VerifyInitializer call returns at once while listenerSchema is null.
            _BaseSchema = new ParamsSchema();
            errorSchema = new List<KeyValuePair<IssuerCollection, ListViewItem>>();
            // Sorting starts on column 0, ascending.
            m_DispatcherSchema = 0;
            _AnnotationSchema = true;
            this.Font = SystemFonts.IconTitleFont;
            Renci.Common.RuleStrategy.PopStatus(this);
            // Restores saved widths and column order under the same "FilesList" prefix that
            // VisitInitializer writes when columns change.
            this.CalculateInitializer("FilesList");
            // Reading Handle here forces the native window to exist before the call. The same call
            // is repeated in OnEnter and OnSelectedIndexChanged.
            StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs ident)
        {
            // Hands drawing of each item back to the default renderer.
            ident.DrawDefault = true;
            base.OnDrawItem(ident);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs value)
        {
            // Column headers are likewise drawn by the default renderer.
            value.DrawDefault = true;
            base.OnDrawColumnHeader(value);
        }

    /// <summary>
    /// Re-reads the display texts of the column headers and menu items, so they follow a change in
    /// what RuleListenerFilter returns.
    /// </summary>
    public void PrintInitializer()
    {
      this._ModelSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
      this._TokenSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
      this.m_AttributeSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("DATE");
      this.expressionSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("TYPE");
      this.candidateSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("OPEN");
      this.m_ClassSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("OPENWITH");
      this.valueSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("CUT");
      this.wrapperSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("COPY");
      this.definitionSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("PASTE");
      this.roleSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
      this.m_RecordSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("RENAME");
      this.bridgeSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER");
      this.m_RuleSchema.Text = RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES");
    }

    internal ListViewMode PostInitializer()
    {
      return this.m_SingletonSchema;
    }

    /// <summary>
    /// Switches the view mode, rebuilds the icon provider for it and re-lists the rows. Calling it
    /// with the current mode does nothing. Medium, Large and VeryLarge all use LargeIcon and differ
    /// only in the value FacadeIdentifier.PublishIndexer(value) passes to the new container.
    /// </summary>
    internal void ResetInitializer(ListViewMode value)
    {
      if (this.m_SingletonSchema == value)
        return;
      switch (value)
      {
        case ListViewMode.Details:
          this.View = View.Details;
          break;
        case ListViewMode.List:
          this.View = View.List;
          break;
        case ListViewMode.Small:
          this.View = View.SmallIcon;
          break;
        case ListViewMode.Medium:
        case ListViewMode.Large:
        case ListViewMode.VeryLarge:
          this.View = View.LargeIcon;
          break;
      }
      FacadeIdentifier.PublishIndexer(this.m_SingletonSchema);
      FacadeIdentifier.PublishIndexer(value);
      // The old provider is disposed before it is replaced. The new one is registered through
      // RuleStrategy.InitStatus, and its completion callback is set to InitInitializer.
      if (this.databaseSchema != null)
        this.databaseSchema.Dispose();
      this.databaseSchema = new ServiceExpressionContainer(FacadeIdentifier.PublishIndexer(value));
      Renci.Common.RuleStrategy.InitStatus(this.databaseSchema.proxyIdentifier, this);
      this.databaseSchema.FlushIndexer(new ReponseIdentifier(this.InitInitializer));
      // Details, List and SmallIcon draw from SmallImageList, while LargeIcon draws from
      // LargeImageList, so the new images go to whichever list the current view uses.
      if (this.View == View.Details || this.View == View.List || this.View == View.SmallIcon)
        this.SmallImageList = this.databaseSchema.proxyIdentifier;
      else
        this.LargeImageList = this.databaseSchema.proxyIdentifier;
      // The mode is stored before VerifyInitializer runs. That call resets every cached row to
      // null, so rows are rebuilt with icon indices from the new provider.
      this.m_SingletonSchema = value;
      this.VerifyInitializer();
    }

    /// <summary>
    /// Callback from the icon provider when the icon for asset is ready at index visitoroffset. It
    /// may arrive on a worker thread, so it re-posts itself with BeginInvoke. It then finds the
    /// matching entry by reference with a linear scan.
    /// </summary>
    private void InitInitializer(IssuerCollection asset, int visitoroffset)
    {
      if (this.InvokeRequired)
      {
        this.BeginInvoke((Delegate) new MethodInvoker(() => this.InitInitializer(asset, visitoroffset)));
      }
      else
      {
        foreach (KeyValuePair<IssuerCollection, ListViewItem> keyValuePair in this.errorSchema)
        {
          if (keyValuePair.Key == asset)
          {
            // If the row has not been built yet, nothing is updated here. DestroyInitializer will
            // ask the provider for the index when the row is first shown.
            if (keyValuePair.Value != null)
            {
              keyValuePair.Value.ImageIndex = visitoroffset;
              int num;
              // Redraws this row and the one before it, clamped at 0. For row 5 that is
              // RedrawItems(4, 5); for row 0 it is RedrawItems(0, 0).
              if ((num = keyValuePair.Value.Index - 1) < 0)
                num = 0;
              int initindex = keyValuePair.Value.Index;
              this.RedrawItems(num, initindex, true);
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Opens the first selected item by passing its path string, from OrderBatchCreator, to
    /// Process.Start. Any failure is ignored silently.
    /// </summary>
    private void NewInitializer(object v, EventArgs map)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      IssuerCollection tag = (IssuerCollection) this.Items[this.SelectedIndices[0]].Tag;
      try
      {
        Process.Start(tag.OrderBatchCreator());
      }
      catch
      {
      }
    }

    /// <summary>
    /// Hands the owner window from RoleObserverWriter.VerifyStruct().UpdateStruct() and the first
    /// selected path to PoolObserverSchema.CollectFilter. Errors are ignored.
    /// </summary>
    private void RegisterInitializer(object param, EventArgs pol)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      IssuerCollection tag = (IssuerCollection) this.Items[this.SelectedIndices[0]].Tag;
      try
      {
        PoolObserverSchema.CollectFilter(RoleObserverWriter.VerifyStruct().UpdateStruct().Handle, tag.OrderBatchCreator());
      }
      catch
      {
      }
    }

    /// <summary>
    /// Deletes the selection after a Yes/No confirmation whose text names the item, or gives the
    /// count when several are selected.
    /// </summary>
    private void SelectInitializer(object setup, EventArgs ord)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      string message;
      if (this.SelectedIndices.Count == 1)
        message = RuleListenerFilter.MoveTest().ViewTest("DELETESURE", (object) this.Items[this.SelectedIndices[0]].Text);
      else
        message = RuleListenerFilter.MoveTest().ViewTest("DELETESUREITEMS", (object) this.SelectedIndices.Count.ToString());
      global::System.Windows.Forms.MessageBoxIcon icon = MessageBoxIcon.Exclamation;
      if (MessageBox.Show(message, RuleListenerFilter.MoveTest().InterruptTest("DELETE"), MessageBoxButtons.YesNo, icon) == DialogResult.No)
        return;
      // A single item is removed through its own Delete method. Several items are removed in one
      // FO_DELETE operation over all their paths, and the current folder is refreshed only when
      // LoginReader returns true.
      if (this.SelectedIndices.Count == 1)
        ((IssuerCollection) this.Items[this.SelectedIndices[0]].Tag).Delete();
      else if (this.SelectedIndices.Count > 1)
      {
        List<string> boxDescriptor = new List<string>();
        foreach (int selectedIndex in this.SelectedIndices)
        {
          IssuerCollection tag = (IssuerCollection) this.Items[selectedIndex].Tag;
          boxDescriptor.Add(tag.OrderBatchCreator());
        }
        ConfigValueAnnotation fileOperation = new ConfigValueAnnotation();
        fileOperation.identifierAdvisor = boxDescriptor.ToArray();
        fileOperation._ObjectAdvisor = new string[1]{ "" };
        fileOperation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_DELETE;
        fileOperation.singletonAdvisor = IntPtr.Zero;
        if (fileOperation.LoginReader())
          this.EnableInitializer().Refresh(false);
      }
      // The selection is cleared once either delete path has run.
      this.SelectedIndices.Clear();
    }

    /// <summary>
    /// Copies the selected paths to the clipboard as a file drop list. No "Preferred DropEffect" is
    /// written, so InsertInitializer treats a later paste as a copy. Clipboard errors are
    /// swallowed, and nothing is copied when the selection is empty.
    /// </summary>
    private void DefineInitializer(object setup, EventArgs attr)
    {
      StringCollection stringCollection = new StringCollection();
      foreach (int selectedIndex in this.SelectedIndices)
      {
        IssuerCollection tag = (IssuerCollection) this.Items[selectedIndex].Tag;
        stringCollection.Add(tag.OrderBatchCreator());
      }
      if (stringCollection.Count <= 0)
        return;
      try
      {
        System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject();
        dataObject.SetFileDropList(stringCollection);
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetDataObject((object) dataObject, true);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Chooses the paste target. This is the current folder, or the first selected item if that
    /// item is a folder. If the first selected row has no Tag, it returns null. If that row is a
    /// file, the current folder is used.
    /// </summary>
    private InitializerAttributeService CloneInitializer()
    {
      InitializerAttributeService serviceSchema = this.listenerSchema;
      if (this.SelectedIndices.Count > 0)
      {
        ListViewItem selectedItem = this.Items[this.SelectedIndices[0]];
        if (selectedItem != null && selectedItem.Tag != null)
        {
          if (selectedItem.Tag is InitializerAttributeService selectedService)
            serviceSchema = selectedService;
        }
        else
          return (InitializerAttributeService) null;
      }
      return serviceSchema;
    }

    /// <summary>
    /// Pastes clipboard content. OnKeyDown passes this control, a ListView, as sender, so keyboard
    /// pastes always go into the current folder; menu pastes go to the target CloneInitializer
    /// picks.
    /// </summary>
    private void InsertInitializer(object value, EventArgs visitor)
    {
      InitializerAttributeService selectedService = value is ListView ? this.listenerSchema : this.CloneInitializer();
      System.Windows.Forms.DataObject dataObject1 = System.Windows.Forms.Clipboard.GetDataObject() as System.Windows.Forms.DataObject;
      bool isMoveOperation = false;
      // The first four bytes of "Preferred DropEffect" decide the mode. Only the exact sequence
      // 2,0,0,0, which UpdateInitializer writes for a cut, makes this a move.
      if (dataObject1.GetData("Preferred DropEffect") is MemoryStream data)
      {
        byte[] buffer = new byte[4];
        data.Read(buffer, 0, 4);
        isMoveOperation = buffer[0] == (byte) 2 && buffer[1] == (byte) 0 && buffer[2] == (byte) 0 && buffer[3] == (byte) 0;
      }
      // "cloudfiles" data is checked before a file drop list. Each entry is resolved to a
      // connection with ConnectConfig and then to an item with LoginAuthentication. Entries that
      // fail either step are skipped, and if none resolve, nothing is pasted.
      if (System.Windows.Forms.Clipboard.ContainsData("cloudfiles"))
      {
        ProductAnnotationRole dataObject2 = (ProductAnnotationRole) System.Windows.Forms.Clipboard.GetData("cloudfiles");
        List<PrototypeCode> boxDescriptor = new List<PrototypeCode>();
        foreach (ErrorDatabase interpreterDatabase in dataObject2.interpreterDatabase)
        {
          DefinitionTokenizer linguistConfig = PredicateCandidateProperty.PublishConfig().ConnectConfig( interpreterDatabase.Provider, interpreterDatabase._DispatcherDatabase, interpreterDatabase.m_BaseDatabase);
          if (linguistConfig != null)
          {
            PrototypeCode cloudStorageConfig = linguistConfig.LoginAuthentication(interpreterDatabase.m_AnnotationDatabase);
            if (cloudStorageConfig != null)
              boxDescriptor.Add(cloudStorageConfig);
          }
        }
        if (boxDescriptor.Count > 0)
        {
          // Transfers the resolved cloud items to the target path. They are moved or copied
          // according to the cut marker, with ConflictOptions.NotSelected.
          DefinitionTokenizer.ComputeGetter(boxDescriptor, selectedService.OrderBatchCreator(), isMoveOperation, ConflictOptions.NotSelected);
          return;
        }
      }
      else if (System.Windows.Forms.Clipboard.ContainsFileDropList())
      {
        StringCollection fileDropList = dataObject1.GetFileDropList();
        string[] elementsDescriptor = new string[fileDropList.Count];
        fileDropList.CopyTo(elementsDescriptor, 0);
        ConfigValueAnnotation fileOperation = new ConfigValueAnnotation();
        // If the first source's directory equals the current folder, the operation gets
        // FOF_RENAMEONCOLLISION. This way pasting C:\a\x.txt back into C:\a produces a renamed
        // copy instead of a clash. Only the first source is checked.
        if (this.SearchInitializer(elementsDescriptor[0], this.listenerSchema.OrderBatchCreator()))
          fileOperation.m_TokenizerAdvisor = ConfigValueAnnotation.ShellFileOperationFlags.FOF_RENAMEONCOLLISION;
        fileOperation.identifierAdvisor = elementsDescriptor;
        fileOperation._ObjectAdvisor = new string[1]
        {
          selectedService.OrderBatchCreator()
        };
        // Without the cut marker the paste copies; with it the files are moved.
        if (!isMoveOperation)
          fileOperation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_COPY;
        else
          fileOperation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_MOVE;
        // The control's window handle is passed as the owner of the operation.
        fileOperation.singletonAdvisor = this.Handle;
        fileOperation.LoginReader();
      }
    }

    /// <summary>
    /// Compares strings exactly. GetDirectoryName("C:\a\x.txt") gives "C:\a", which matches "C:\a"
    /// but not "C:\a\" or "c:\a".
    /// </summary>
    private bool SearchInitializer(string instance, string counter)
    {
      return Path.GetDirectoryName(instance) == counter;
    }

    /// <summary>
    /// Cuts the selection. Items whose ChangeTests() returns true are left out, as they are in
    /// OnItemDrag. The rest are greyed and placed on the clipboard with the move marker. The grey
    /// stays until VerifyInitializer rebuilds the rows.
    /// </summary>
    private void UpdateInitializer(object config, EventArgs token)
    {
      StringCollection stringCollection = new StringCollection();
      foreach (int selectedIndex in this.SelectedIndices)
      {
        ListViewItem item = this.Items[selectedIndex];
        IssuerCollection tag = (IssuerCollection) item.Tag;
        if (!tag.ChangeTests())
        {
          item.ForeColor = Color.Gray;
          stringCollection.Add(tag.OrderBatchCreator());
        }
      }
      if (stringCollection.Count <= 0)
        return;
      try
      {
        // These are the four bytes that InsertInitializer checks under "Preferred DropEffect" to
        // tell a cut from a copy.
        byte[] buffer = new byte[4]{ (byte) 2, (byte) 0, (byte) 0, (byte) 0 };
        MemoryStream memoryStream = new MemoryStream();
        memoryStream.Write(buffer, 0, buffer.Length);
        System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject();
        dataObject.SetFileDropList(stringCollection);
        dataObject.SetData("Preferred DropEffect", (object) memoryStream);
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetDataObject((object) dataObject, true);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Runs MoveAttr on each selected file (InfoObserverSchema) and skips folders. Each file gets
    /// its own progress form, fed through the Action callback.
    /// </summary>
    private void PatchInitializer(object param, EventArgs attr)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      // parent is passed by ref and shared by the whole loop, so whatever MoveAttr stores in it
      // for one file is handed to the next.
      string parent = "";
      foreach (int selectedIndex in this.SelectedIndices)
      {
        InfoObserverSchema tag = this.Items[selectedIndex].Tag as InfoObserverSchema;
        if (tag == null)
          continue;
        string str = RuleListenerFilter.MoveTest().InterruptTest("DECRYPT") + " - " + tag.Name;
        using (FormProgress progressForm = new FormProgress(str))
        {
          progressForm.Text = str;
          progressForm.Show();
          // A false result stops the loop. The using block still disposes the form that was left
          // open.
          if (!PrototypeExpressionContainer.MoveAttr(tag.OrderBatchCreator(), ref parent, new Action<int>(progress => progressForm.SetProgressValue(progress))))
            break;
          progressForm.Close();
        }
      }
    }

    /// <summary>
    /// Starts in-place editing of the first selected row. OnBeforeLabelEdit and OnAfterLabelEdit
    /// decide whether the rename happens.
    /// </summary>
    private void PopInitializer(object task, EventArgs ord)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      this.Items[this.SelectedIndices[0]].BeginEdit();
    }

    /// <summary>
    /// Shows properties for the current folder when nothing is selected, for the one item when one
    /// is selected, or for the whole list of paths when several are selected.
    /// </summary>
    private void CalcInitializer(object reference, EventArgs selection)
    {
      if (this.SelectedIndices.Count == 0)
        StatusBaseExpression.InitFilter(this.listenerSchema.OrderBatchCreator());
      else if (this.SelectedIndices.Count == 1)
      {
        IssuerCollection tag = (IssuerCollection) this.Items[this.SelectedIndices[0]].Tag;
        StatusBaseExpression.InitFilter(tag.OrderBatchCreator());
      }
      else
      {
        List<string> boxDescriptor = new List<string>();
        foreach (int selectedIndex in this.SelectedIndices)
        {
          IssuerCollection tag = (IssuerCollection) this.Items[selectedIndex].Tag;
          boxDescriptor.Add(tag.OrderBatchCreator());
        }
        StatusBaseExpression.CloneFilter(boxDescriptor);
      }
    }

    /// <summary>
    /// Lets other code run the new-folder command exactly as if its menu item were clicked.
    /// </summary>
    public void ReflectInitializer()
    {
      this.bridgeSchema.PerformClick();
    }

    /// <summary>
    /// Asks for a name and creates a subfolder in the current folder through StopTests. The prompt
    /// shows the current folder's name. Cancelling or entering an empty name stops here.
    /// </summary>
    private void CreateInitializer(object value, EventArgs ivk)
    {
      string text = "";
      if (ProcessorWrapperItem.InterruptSpecification(RuleListenerFilter.MoveTest().ViewTest("CREATESUBFOLDERFOR", (object) this.listenerSchema.Name), RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDERNAME"), ref text) != DialogResult.OK || text.Length <= 0)
        return;
      this.listenerSchema.StopTests(text);
    }

    internal InitializerAttributeService EnableInitializer()
    {
      return this.listenerSchema;
    }

    /// <summary>
    /// Shows a different folder. When the folder actually changes, the icon provider is rebuilt for
    /// the current mode and the selection is cleared. Passing the same folder only re-lists it.
    /// Passing null empties the list.
    /// </summary>
    internal void OrderInitializer(InitializerAttributeService asset)
    {
      if (this.listenerSchema != asset)
      {
        if (this.databaseSchema != null)
          this.databaseSchema.Dispose();
        this.databaseSchema = new ServiceExpressionContainer(FacadeIdentifier.PublishIndexer(this.m_SingletonSchema));
        Renci.Common.RuleStrategy.InitStatus(this.databaseSchema.proxyIdentifier, this);
        this.databaseSchema.FlushIndexer(new ReponseIdentifier(this.InitInitializer));
        if (this.View == View.Details || this.View == View.List || this.View == View.SmallIcon)
          this.SmallImageList = this.databaseSchema.proxyIdentifier;
        else
          this.LargeImageList = this.databaseSchema.proxyIdentifier;
        this.SelectedIndices.Clear();
      }
      this.listenerSchema = asset;
      if (asset != null)
        this.VerifyInitializer();
      else
        this.FindInitializer(0);
    }

    /// <summary>
    /// Sets the virtual row count and reports the same count to listenerDescriptor subscribers, if
    /// there are any.
    /// </summary>
    private void FindInitializer(int sum_info)
    {
      this.VirtualListSize = sum_info;
      if (this._AdvisorSchema == null)
        return;
      this._AdvisorSchema(sum_info);
    }

    /// <summary>
    /// Rebuilds errorSchema with folders first and then files, all with null rows, and sorts it
    /// with _BaseSchema. For example, 3 folders and 5 files give VirtualListSize 8. A sort that
    /// throws leaves that unsorted order in place.
    /// </summary>
    private void VerifyInitializer()
    {
      if (this.listenerSchema == null)
        return;
      this.FindInitializer(this.listenerSchema.ResetTests().Count + this.listenerSchema.Files.Count);
      this.errorSchema.Clear();
      foreach (IssuerCollection resetTest in this.EnableInitializer().ResetTests())
        this.errorSchema.Add(new KeyValuePair<IssuerCollection, ListViewItem>(resetTest, (ListViewItem) null));
      foreach (IssuerCollection file in this.EnableInitializer().Files)
        this.errorSchema.Add(new KeyValuePair<IssuerCollection, ListViewItem>(file, (ListViewItem) null));
      try
      {
        this.errorSchema.Sort((IComparer<KeyValuePair<IssuerCollection, ListViewItem>>) this._BaseSchema);
      }
      catch
      {
      }
      // The list is repainted only when it has rows.
      if (this.VirtualListSize <= 0)
        return;
      this.Invalidate();
    }

    /// <summary>
    /// Runs the window setup calls once the handle exists. An optional call is made depending on
    /// DicUtilsInstance, then the current sort column and direction are passed to
    /// MessageErrorDic.EnableStub, as OnColumnClick does. Any failure is ignored.
    /// </summary>
    protected override void InitLayout()
    {
      base.InitLayout();
      try
      {
        if (Renci.Instances.DicUtilsInstance.SearchIndexer().FindIndexer())
          StatusBaseExpression.FillStub(this.Handle, Renci.Instances.DicUtilsInstance.SearchIndexer().PatchIndexer());
        StatusBaseExpression.CancelStub(this.Handle, "explorer", (string) null);
        MessageErrorDic.EnableStub((Control) this, this.m_DispatcherSchema, this._AnnotationSchema ? SortOrder.Ascending : SortOrder.Descending);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Builds a row from an entry. Size is filled only for files. The date is left blank when it
    /// equals DateTime.MinValue. The type text is looked up by ".FOLDER" for folders or by the item
    /// name otherwise. The icon index comes from databaseSchema.
    /// </summary>
    private ListViewItem DestroyInitializer(IssuerCollection item)
    {
      ListViewItem listViewItem = new ListViewItem(new string[4]
      {
        item.Name,
        item is InfoObserverSchema ? FacadeIdentifier.FillIndexer(item.Size) : "",
        item.WriteMock() == DateTime.MinValue ? "" : item.WriteMock().ToString(),
        item is InitializerAttributeService ? HelperAdvisor.VisitReader().DestroyReader(".FOLDER") : HelperAdvisor.VisitReader().DestroyReader(item.Name)
      });
      listViewItem.Tag = (object) item;
      if (item is InitializerAttributeService)
        listViewItem.ImageIndex = this.databaseSchema.OrderIndexer(item as InitializerAttributeService);
      else
        listViewItem.ImageIndex = this.databaseSchema.InvokeIndexer(item);
      return listViewItem;
    }

    /// <summary>
    /// Supplies row item.ItemIndex on demand. If the index is past the end of errorSchema, the list
    /// is rebuilt first. A row built here is stored back into errorSchema, so later requests reuse
    /// it and InitInitializer can update its icon.
    /// </summary>
    protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs item)
    {
      if (this.errorSchema.Count <= item.ItemIndex)
        this.VerifyInitializer();
      KeyValuePair<IssuerCollection, ListViewItem> keyValuePair = this.errorSchema[item.ItemIndex];
      ListViewItem listViewItem = keyValuePair.Value;
      if (listViewItem == null)
      {
        IssuerCollection key = this.errorSchema[item.ItemIndex].Key;
        listViewItem = this.DestroyInitializer(key);
        // KeyValuePair is immutable, so the entry is replaced with a new pair that holds the built
        // row.
        this.errorSchema[item.ItemIndex] = new KeyValuePair<IssuerCollection, ListViewItem>(key, listViewItem);
      }
      item.Item = listViewItem;
    }

    /// <summary>
    /// Clicking the sort column again flips the direction, while a different column keeps the
    /// current one. For example, from column 0 ascending, clicking 0 gives descending; then
    /// clicking 2 sorts column 2 descending.
    /// </summary>
    protected override void OnColumnClick(ColumnClickEventArgs def)
    {
      if (this.m_DispatcherSchema == def.Column)
        this._AnnotationSchema = !this._AnnotationSchema;
      this.m_DispatcherSchema = def.Column;
      this._BaseSchema._RefSchema = this.m_DispatcherSchema;
      this._BaseSchema._MethodSchema = this._AnnotationSchema;
      // Dropping the cached rows forces every visible row to be rebuilt in the new sorted order.
      this.errorSchema.Clear();
      this.VerifyInitializer();
      MessageErrorDic.EnableStub((Control) this, this.m_DispatcherSchema, this._AnnotationSchema ? SortOrder.Ascending : SortOrder.Descending);
      base.OnColumnClick(def);
    }

    protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs spec)
    {
      // Ctrl+E is handed to MessageErrorDic.OrderStub. Ctrl+Insert and Shift+Insert work as
      // alternate copy and paste keys, as in Explorer.
      if (spec.KeyData == (Keys.E | Keys.Control))
        MessageErrorDic.OrderStub((Control) this);
      // Each shortcut calls the same handler as the matching menu item, with this control as
      // sender. Alt+Enter opens properties and F2 starts a rename.
      if (spec.KeyData == (Keys.C | Keys.Control) || spec.KeyData == (Keys.Insert | Keys.Control))
        this.DefineInitializer((object) this, (EventArgs) null);
      if (spec.KeyData == (Keys.X | Keys.Control))
        this.UpdateInitializer((object) this, (EventArgs) null);
      if (spec.KeyData == (Keys.V | Keys.Control) || spec.KeyData == (Keys.Insert | Keys.Shift))
        this.InsertInitializer((object) this, (EventArgs) null);
      if (spec.KeyData == Keys.Delete)
        this.SelectInitializer((object) this, (EventArgs) null);
      if (spec.KeyData == Keys.F2)
        this.PopInitializer((object) this, (EventArgs) null);
      if (spec.KeyData == (Keys.Return | Keys.Alt))
        this.CalcInitializer((object) this, (EventArgs) null);
      base.OnKeyDown(spec);
    }

    /// <summary>
    /// Refreshes the listing after the folder's contents change. A call from another thread goes
    /// synchronously through Invoke to StartInitializer, which calls this method again on the UI
    /// thread. Invoke errors are ignored.
    /// </summary>
    internal void DisableInitializer()
    {
      if (this.InvokeRequired)
      {
        try
        {
          this.Invoke((Delegate) new MethodInvoker(this.StartInitializer));
        }
        catch
        {
        }
      }
      else
      {
        if (this.listenerSchema == null)
          return;
        this.FindInitializer(this.listenerSchema.ResetTests().Count + this.listenerSchema.Files.Count);
        this.VerifyInitializer();
      }
    }

    protected override void OnEnter(EventArgs task)
    {
      // This is the same native call as in the constructor, repeated whenever the control gains
      // focus.
      StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
      base.OnEnter(task);
    }

    /// <summary>
    /// Folders whose ChangeTests() returns true cannot be renamed. For other items, it gets a
    /// handle from the list through QueryFilter and sends it the length of the name without its
    /// extension, which is 6 for "report.pdf".
    /// </summary>
    protected override void OnBeforeLabelEdit(LabelEditEventArgs item)
    {
      ListViewItem listViewItem = this.errorSchema[item.Item].Value;
      IssuerCollection key = (IssuerCollection) listViewItem.Tag;
      if (key is InitializerAttributeService && key.ChangeTests())
      {
        item.CancelEdit = true;
      }
      else
      {
        IntPtr handle = StatusBaseExpression.QueryFilter(this.Handle, 4120, 0, IntPtr.Zero);
        int length = Path.GetFileNameWithoutExtension(listViewItem.Text).Length;
        int num = (int) StatusBaseExpression.QueryFilter(handle, 177, 0, (IntPtr) length);
      }
      base.OnBeforeLabelEdit(item);
    }

    /// <summary>
    /// A null Label means the user cancelled. An unchanged name or a failed Rename also cancels, so
    /// the displayed text reverts; only a successful Rename keeps the new text.
    /// </summary>
    protected override void OnAfterLabelEdit(LabelEditEventArgs v)
    {
      if (v.Label != null)
      {
        ListViewItem listViewItem = this.errorSchema[v.Item].Value;
        if (v.Label == listViewItem.Text)
          v.CancelEdit = true;
        else if (!((IssuerCollection) listViewItem.Tag).Rename(v.Label))
          v.CancelEdit = true;
      }
      else
        v.CancelEdit = true;
      base.OnAfterLabelEdit(v);
    }

    protected override void OnSelectedIndexChanged(EventArgs reference)
    {
      base.OnSelectedIndexChanged(reference);
      // The constructor's native call is also repeated after each selection change.
      StatusBaseExpression.AssetFilter(this.Handle, 295, 65537, 0);
    }

    /// <summary>
    /// Moves the drop-target highlight. The previous row gets back the theme colour
    /// ConcatBatchProxy, and the new row gets MoveBatchProxy(). Passing the current row does
    /// nothing, and null just clears the highlight.
    /// </summary>
    private void SetInitializer(ListViewItem param)
    {
      if (param == this._InterpreterSchema)
        return;
      if (this._InterpreterSchema != null)
        this._InterpreterSchema.BackColor = Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
      this._InterpreterSchema = param;
      if (this._InterpreterSchema == null)
        return;
      this._InterpreterSchema.BackColor = Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
    }

    /// <summary>
    /// Starts dragging the selected paths as a FileDrop that allows copy or move. Items whose
    /// ChangeTests() returns true are left out, and no drag starts if none remain.
    /// </summary>
    protected override void OnItemDrag(ItemDragEventArgs init)
    {
      if (this.SelectedIndices.Count == 0)
        return;
      List<string> list = new List<string>();
      foreach (int selectedIndex in this.SelectedIndices)
      {
        ListViewItem obj = this.Items[selectedIndex];
        if (!(obj.Tag as IssuerCollection).ChangeTests())
          list.Add((obj.Tag as IssuerCollection).OrderBatchCreator());
      }
      if (list.Count > 0)
      {
        System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.FileDrop, (object) list.ToArray());
        this.DoDragDrop((object) dataObject, DragDropEffects.Copy | DragDropEffects.Move);
      }
      base.OnItemDrag(init);
    }

    protected override void OnDragEnter(System.Windows.Forms.DragEventArgs init)
    {
      // The effect starts as Move; OnDragOver refines it as the cursor moves.
      init.Effect = DragDropEffects.Move;
      base.OnDragEnter(init);
    }

    protected override void OnDragLeave(EventArgs instance)
    {
      this.SetInitializer((ListViewItem) null);
    }

    /// <summary>
    /// Picks the drop effect. DragEventArgs X and Y are screen coordinates, so they are converted
    /// to client coordinates before hit-testing. The target is the folder row under the cursor, or
    /// the current folder when the cursor is over a file or empty space.
    /// </summary>
    protected override void OnDragOver(System.Windows.Forms.DragEventArgs last)
    {
      System.Drawing.Point point = new System.Drawing.Point();
      point.X = last.X;
      point.Y = last.Y;
      System.Drawing.Point client = this.PointToClient(point);
      IssuerCollection issuerCollection;
      ListViewItem itemAt = this.GetItemAt(client.X, client.Y);
      if (itemAt != null)
      {
        if (itemAt.Tag is InitializerAttributeService tag)
          issuerCollection = (IssuerCollection) tag;
        else
          issuerCollection = (IssuerCollection) this.EnableInitializer();
      }
      else
      {
        issuerCollection = (IssuerCollection) this.EnableInitializer();
        this.SetInitializer((ListViewItem) null);
      }
      // A target with an empty path accepts nothing.
      if (issuerCollection.OrderBatchCreator().Length == 0)
      {
        last.Effect = DragDropEffects.None;
        this.SetInitializer((ListViewItem) null);
      }
      else
      {
        this._TokenizerSchema = (last.KeyState & 2) == 2;
        if (last.Data.GetDataPresent(typeof (List<PrototypeCode>)))
        {
          // Cloud items are copied by default and moved when KeyState bit 8, the Ctrl key, is
          // held.
          last.Effect = (last.KeyState & 8) != 8 ? DragDropEffects.Copy : DragDropEffects.Move;
        }
        else if (last.Data.GetDataPresent(DataFormats.FileDrop))
        {
          // Files on the same drive root as the target default to Move, and Ctrl makes them Copy.
          // Files from another root default to Copy, and Ctrl makes them Move. For example,
          // D:\x.txt dragged over C:\work copies.
          string pathRoot = Path.GetPathRoot(issuerCollection.OrderBatchCreator());
          bool flag = true;
          foreach (string file in (string[]) last.Data.GetData(DataFormats.FileDrop))
          {
            if (Path.GetPathRoot(file) != pathRoot)
            {
              flag = false;
              break;
            }
          }
          if (!flag)
          {
            if ((last.KeyState & 8) == 8)
              last.Effect = System.Windows.Forms.DragDropEffects.Move;
            else
              last.Effect = System.Windows.Forms.DragDropEffects.Copy;
          }
          else if ((last.KeyState & 8) == 8)
            last.Effect = System.Windows.Forms.DragDropEffects.Copy;
          else
            last.Effect = System.Windows.Forms.DragDropEffects.Move;
        }
        else
        {
          last.Effect = System.Windows.Forms.DragDropEffects.None;
          this.SetInitializer((ListViewItem) null);
        }
        // Only a folder row under the cursor is highlighted, and only while the drop is allowed.
        if (last.Effect != System.Windows.Forms.DragDropEffects.None && itemAt != null && itemAt.Tag is InitializerAttributeService)
          this.SetInitializer(itemAt);
        else
          this.SetInitializer((ListViewItem) null);
        base.OnDragOver(last);
      }
    }

        /// <summary>
        /// Works out the target the same way OnDragOver did. A left-button drop runs at once. A
        /// right-button drop shows a Copy/Move menu at the screen point of the drop, and closing it
        /// without a choice drops nothing.
        /// </summary>
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs spec)
        {
            this.SetInitializer((ListViewItem)null);
            System.Drawing.Point point = new System.Drawing.Point();
            point.X = spec.X;
            point.Y = spec.Y;
            System.Drawing.Point client = this.PointToClient(point);
            ListViewItem itemAt = this.GetItemAt(client.X, client.Y);
            IssuerCollection target;
            if (itemAt == null)
            {
                target = (IssuerCollection)this.EnableInitializer();
                this.SetInitializer((ListViewItem)null);
            }
            else if (!(itemAt.Tag is InitializerAttributeService))
                target = (IssuerCollection)this.EnableInitializer();
            else
                target = (IssuerCollection)itemAt.Tag;
            if (!this._TokenizerSchema)
            {
                this.ValidateInitializer(spec, target);
            }
            else
            {
                new global::System.Windows.Forms.ContextMenuStrip()
                {
                    Items =
          {
            {
              RuleListenerFilter.MoveTest().InterruptTest("COPY"),
              Renci.Common.RuleStrategy.InsertStatus("copiar16x16.png", 16, (Control) this, null),
              new EventHandler((sender, args) =>
              {
                // These handlers run after OnDragDrop has returned. They capture spec and target,
                // overwrite spec.Effect with the chosen mode and then perform the drop.
                spec.Effect = System.Windows.Forms.DragDropEffects.Copy;
                this.ValidateInitializer(spec, target);
              })
            },
            {
              RuleListenerFilter.MoveTest().InterruptTest("MOVE"),
              Renci.Common.RuleStrategy.InsertStatus("cortar16x16.png", 16, (Control) this, null),
              new EventHandler((sender, args) =>
              {
                spec.Effect = System.Windows.Forms.DragDropEffects.Move;
                this.ValidateInitializer(spec, target);
              })
            }
          }
                }.Show(spec.X, spec.Y);
            }
            base.OnDragDrop(spec);
        }

    /// <summary>
    /// Performs a drop into cfg's path. Cloud item lists are moved when the effect is Move and
    /// copied otherwise. File drops use the same rename-on-collision check as paste, against the
    /// current folder. Copy becomes FO_COPY, and any other effect becomes FO_MOVE.
    /// </summary>
    private void ValidateInitializer(System.Windows.Forms.DragEventArgs last, IssuerCollection cfg)
    {
      if (last.Data.GetDataPresent(typeof (List<PrototypeCode>)))
      {
        List<PrototypeCode> codes = last.Data.GetData(typeof (List<PrototypeCode>)) as List<PrototypeCode>;
        DefinitionTokenizer.ComputeGetter(codes, cfg.OrderBatchCreator(), last.Effect == System.Windows.Forms.DragDropEffects.Move, ConflictOptions.NotSelected);
      }
      else
      if (last.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
      {
        string pathRoot = Path.GetPathRoot(cfg.OrderBatchCreator());
        string[] data = (string[]) last.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
        ConfigValueAnnotation fileOperation = new ConfigValueAnnotation();
        if (this.SearchInitializer(data[0], this.listenerSchema.OrderBatchCreator()))
          fileOperation.m_TokenizerAdvisor = ConfigValueAnnotation.ShellFileOperationFlags.FOF_RENAMEONCOLLISION;
        fileOperation.identifierAdvisor = data;
        fileOperation._ObjectAdvisor = new string[1]{ cfg.OrderBatchCreator() };
        if (last.Effect == System.Windows.Forms.DragDropEffects.Copy)
          fileOperation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_COPY;
        else
          fileOperation._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_MOVE;
        fileOperation.singletonAdvisor = this.Handle;
        fileOperation.LoginReader();
      }
    }

    /// <summary>
    /// Runs as the context menu opens. With no selection, only paste, new folder, properties and
    /// their separators stay visible. With a selection, open-with is hidden for folders, and the
    /// Open item takes the first row's icon, or none if the icon lookup throws.
    /// </summary>
    private void CustomizeInitializer(object config, CancelEventArgs cust)
    {
      if (this.SelectedIndices.Count == 0)
      {
        this.candidateSchema.Visible = false;
        this.m_ClassSchema.Visible = false;
        this._ParameterSchema.Visible = false;
        this.wrapperSchema.Visible = false;
        this.valueSchema.Visible = false;
        this.roleSchema.Visible = false;
        this.m_WatcherSchema.Visible = false;
        this.m_RecordSchema.Visible = false;
        this.m_InterceptorSchema.Visible = false;
      }
      else
      {
        this.candidateSchema.Visible = true;
        this._ParameterSchema.Visible = true;
        this.wrapperSchema.Visible = true;
        this.valueSchema.Visible = true;
        this.roleSchema.Visible = true;
        this.m_WatcherSchema.Visible = true;
        this.m_RecordSchema.Visible = true;
        ListViewItem listViewItem = this.Items[this.SelectedIndices[0]];
        this.m_ClassSchema.Visible = !(listViewItem.Tag is InitializerAttributeService);
        try
        {
          if (this.View == View.Details || this.View == View.List || this.View == View.SmallIcon)
            this.candidateSchema.Image = this.SmallImageList.Images[listViewItem.ImageIndex];
          else
            this.candidateSchema.Image = this.LargeImageList.Images[listViewItem.ImageIndex];
        }
        catch
        {
          this.candidateSchema.Image = (Image) null;
        }
        // The decrypt command appears only when the first selected item is a file whose name ends
        // in .cloudencoded or .cloudencoded2.
        if (listViewItem.Tag is InfoObserverSchema tag && (tag.Name.EndsWith(".cloudencoded") || tag.Name.EndsWith(".cloudencoded2")))
          this.m_InterceptorSchema.Visible = true;
        else
          this.m_InterceptorSchema.Visible = false;
      }
      try
      {
        // Paste is enabled only when the clipboard holds a file drop list or "cloudfiles" data. A
        // clipboard error leaves Enabled as it was.
        this.definitionSchema.Enabled = System.Windows.Forms.Clipboard.ContainsFileDropList() || System.Windows.Forms.Clipboard.ContainsData("cloudfiles");
      }
      catch
      {
      }
    }

    /// <summary>
    /// Supports type-ahead search with a case-insensitive name-prefix match. The first match at or
    /// after StartIndex wins. Otherwise it falls back to a match recorded before StartIndex, so the
    /// search wraps around.
    /// </summary>
    protected override void OnSearchForVirtualItem(SearchForVirtualItemEventArgs spec)
    {
      int num = -1;
      int index = 0;
      foreach (KeyValuePair<IssuerCollection, ListViewItem> keyValuePair in this.errorSchema)
      {
        if (index >= spec.StartIndex)
        {
          if (keyValuePair.Key.Name.ToLower().StartsWith(spec.Text.ToLower()))
          {
            spec.Index = index;
            break;
          }
        }
        else if (num <= 0 && keyValuePair.Key.Name.ToLower().StartsWith(spec.Text.ToLower()))
          num = index;
        ++index;
      }
      if (num >= 0 && spec.Index < 0)
        spec.Index = num;
      base.OnSearchForVirtualItem(spec);
    }

    protected override void OnColumnReordered(ColumnReorderedEventArgs key)
    {
      base.OnColumnReordered(key);
      // The new DisplayIndex values apply only after this event, so saving is deferred with
      // BeginInvoke until the reorder has taken effect.
      this.BeginInvoke((Delegate) new System.Action(this.ManageInitializer));
    }

    protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs ident)
    {
      base.OnColumnWidthChanged(ident);
      // Widths are saved immediately under the "FilesList" prefix.
      this.VisitInitializer("FilesList");
    }

    /// <summary>
    /// Stores each column's width and display position under keys such as "FilesListColumnWidth-0"
    /// = 150 and "FilesListColumnPosition-0". FillAuthentication is then called once, after every
    /// value is set.
    /// </summary>
    public void VisitInitializer(string value)
    {
      for (int index = 0; index < this.Columns.Count; ++index)
      {
        StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(value + "ColumnWidth-" + (object) index, (object) this.Columns[index].Width);
        StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(value + "ColumnPosition-" + (object) index, (object) this.Columns[index].DisplayIndex);
      }
      StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
    }

    /// <summary>
    /// Restores saved widths. A missing value reads as -1 and is skipped, and only widths from 1 to
    /// 1999 are applied, so out-of-range values leave the current width.
    /// </summary>
    protected void AwakeInitializer(string config)
    {
      for (int index = 0; index < this.Columns.Count; ++index)
      {
        int authentication = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(config + "ColumnWidth-" + (object) index, -1);
        int num = authentication;
        if (authentication != -1 && num < 2000 && num > 0)
          this.Columns[index].Width = num;
      }
    }

    /// <summary>
    /// Restores column order. If any column has no saved position, it returns with the order
    /// unchanged. A duplicate position is moved up to the next free one, and the SortedList then
    /// applies DisplayIndex in ascending order.
    /// </summary>
    public void CalculateInitializer(string spec)
    {
      this.AwakeInitializer(spec);
      SortedList sortedList = new SortedList();
      for (int index1 = 0; index1 < this.Columns.Count; ++index1)
      {
        int num1;
        if ((num1 = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(spec + "ColumnPosition-" + (object) index1, -1)) < 0)
          return;
        // For example, saved positions 2, 0, 2, 1 for columns 0 to 3: column 2's duplicate 2
        // becomes 3, giving display order column 1, column 3, column 0, column 2.
        while (sortedList.Contains((object) num1))
          ++num1;
        sortedList.Add((object) num1, (object) index1);
      }
      foreach (int key in (IEnumerable) sortedList.Keys)
      {
        int num = key;
        int index = key;
        // A position past the last column is clamped, so with 4 columns a saved 5 becomes 3.
        if (key >= this.Columns.Count)
          index = this.Columns.Count - 1;
        this.Columns[(int) sortedList[(object) num]].DisplayIndex = index;
      }
    }

    protected override void Dispose(bool deletekey)
    {
      // The component container, which owns the context menu, is released only on an explicit
      // Dispose and not from the finalizer path.
      if (deletekey && this.identifierSchema != null)
        this.identifierSchema.Dispose();
      base.Dispose(deletekey);
    }

    /// <summary>
    /// Creates the component container and the context menu it owns, and hooks the menu's Opening
    /// event to CustomizeInitializer. The constructor adds the items afterwards.
    /// </summary>
    private void StopInitializer()
    {
      this.identifierSchema = (global::System.ComponentModel.IContainer) new global::System.ComponentModel.Container();
      this.objectSchema = new global::System.Windows.Forms.ContextMenuStrip(this.identifierSchema);
      this.SuspendLayout();
      this.objectSchema.Name = "contextMenuStrip1";
      this.objectSchema.Size = new Size(61, 4);
      this.objectSchema.Opening += new CancelEventHandler(this.CustomizeInitializer);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Target for the cross-thread Invoke in DisableInitializer; by the time it runs it is on the
    /// UI thread.
    /// </summary>
    private void StartInitializer()
    {
      this.DisableInitializer();
    }

    /// <summary>
    /// Deferred target posted by OnColumnReordered, so it saves positions after the new order has
    /// been applied.
    /// </summary>
    private void ManageInitializer()
    {
      this.VisitInitializer("FilesList");
    }
  }
}
