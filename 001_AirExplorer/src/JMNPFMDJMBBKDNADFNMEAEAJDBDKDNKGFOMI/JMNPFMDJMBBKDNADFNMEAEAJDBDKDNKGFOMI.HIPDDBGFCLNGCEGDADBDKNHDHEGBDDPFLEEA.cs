/*
 * Shows the shared task collection in a virtual-mode, owner-drawn list view, with one row per task
 * and a context menu that acts on the selected tasks. The collection reports its size through an
 * event that can fire off the UI thread; rows are then built on demand in RetrieveVirtualItem and
 * cached per task in taskItems. A periodic refresh method, run by the host, rewrites the changed
 * rows under a lock on the collection. The same refresh also mirrors overall progress onto the
 * Windows taskbar. The constructor subscribes to the size event, so the host must call the
 * teardown method before it drops the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ZALRIZO;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace JMNPFMDJMBBKDNADFNMEAEAJDBDKDNKGFOMI
{
  /// <summary>
  /// The user control is expected to sit inside a panel of a SplitContainer, because the size
  /// handler reaches Parent.Parent to collapse Panel2.
  /// </summary>
  internal class HIPDDBGFCLNGCEGDADBDKNHDHEGBDDPFLEEA : UserControl
  {
    /// <summary>
    /// Cache of built rows, keyed by task object rather than by row index. It is cleared whenever
    /// the virtual size changes, so rows are rebuilt from the current model.
    /// </summary>
    private Dictionary<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, ListViewItem> taskItems;
    /// <summary>
    /// Last percentage pushed to the taskbar, or -1 once the taskbar has been set to no progress.
    /// It starts at 0, so the first refresh with nothing to report still clears the taskbar once.
    /// </summary>
    private int lastProgress;
    /// <summary>
    /// Starts at -1, which no real count can equal, so the first refresh always runs the taskbar
    /// logic.
    /// </summary>
    private int lastTaskCount;

    private IContainer components;
    private DKEHBOFLHJIDKMNHFMJPOKOEMHPKAOJPCHAA listViewTasks;
    private ColumnHeader columnOperation;
    private ColumnHeader columnSource;
    private ColumnHeader columnDestination;
    private ColumnHeader columnStatus;
    private ColumnHeader columnSize;
    private ColumnHeader columnProgress;
    private ColumnHeader columnSpeed;
    private ColumnHeader columnEstimated;
    private ImageList imageListTasks;
    private ImageList imageListExpand;
    private ContextMenuStrip contextMenuStripTask;
    private ToolStripMenuItem cancelToolStripMenuItem;
    private ToolStripMenuItem runAgainToolStripMenuItem;
    private ToolStripMenuItem stopToolStripMenuItem;
    private ToolStripMenuItem resumeToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem clearCompletedToolStripMenuItem;
    private ToolStripMenuItem clearFailedToolStripMenuItem;

    public HIPDDBGFCLNGCEGDADBDKNHDHEGBDDPFLEEA()
    {
      lastProgress = 0;
      lastTaskCount = -1;
      // Must run before the lines below, which use controls created in InitializeComponent.
      this.InitializeComponent();
      LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.IKMAPIACODKOCDHHBOGCMKJIOIMDEBPHKAAH(this.contextMenuStripTask);
      this.listViewTasks.FullRowSelect = true;
      this.taskItems = new Dictionary<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB, ListViewItem>();
      // The event source holds this handler, and so this control, until
      // PBCBPLGGHLJDFPHAPOCGHIEJIICKCACLGMHD removes it.
      KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL += (PCNANFPGFKJBLBPLEKAEBHGKAGOMHNELKJDE)this.UpdateVirtualListSize;
      // Replaces the designer's fixed English header and menu texts with looked-up ones.
      this.LBPMBGFLANPJLOJFGEAHDEOLCAPIPJEFDLPM();
      // Paired with the KDGEJCFOBOGFOIDLGCKKACAAHHALNPOEBPAE call on the same "TasksList" key in
      // the teardown method below.
      this.listViewTasks.POEGPKLGEMGNOOHLFCEPANIBPHIIPFKDKOCI("TasksList");
    }

    /// <summary>
    /// Teardown: undoes the constructor's event subscription and the "TasksList" call on the list
    /// view. Call it before disposing the control.
    /// </summary>
    public void PBCBPLGGHLJDFPHAPOCGHIEJIICKCACLGMHD()
    {
      KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.FNAJKIPEDJMCEEAJKGNKGNKOHCOLONOLGFAL -= (PCNANFPGFKJBLBPLEKAEBHGKAGOMHNELKJDE)this.UpdateVirtualListSize;
      this.listViewTasks.KDGEJCFOBOGFOIDLGCKKACAAHHALNPOEBPAE("TasksList");
    }

    /// <summary>
    /// Every header and menu text is fetched by key from the EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO
    /// instance. The method is public, so it can be run again to refresh the texts.
    /// </summary>
    public void LBPMBGFLANPJLOJFGEAHDEOLCAPIPJEFDLPM()
    {
      columnDestination.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("DESTINATION");
      columnEstimated.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ESTIMATED");
      columnOperation.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("OPERATION");
      columnProgress.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("PROGRESS");
      columnSize.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("SIZE");
      columnSource.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("SOURCE");
      columnSpeed.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("SPEED");
      columnStatus.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("STATUS");
      stopToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("STOP");
      resumeToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("RESUME");
      cancelToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CANCEL");
      runAgainToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("RUNAGAIN");
      clearCompletedToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CLEARCOMPLETED");
      clearFailedToolStripMenuItem.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CLEARFAILED");
    }

    // These are called from non-UI threads
    private void UpdateVirtualListSize(int newSize)
    {
      // Checked on the UI thread only: a size still queued there may differ from the current one.
      if (!this.InvokeRequired && this.listViewTasks.VirtualListSize == newSize)
        return;

      // A call from a worker thread is queued with BeginInvoke and returns at once. The queued
      // call re-enters this method on the UI thread, where the size check above applies.
      if (this.InvokeRequired)
      {
          MethodInvoker action = () => this.UpdateVirtualListSize(newSize);
        this.BeginInvoke(action);
        return;
      }

      // Cached rows are dropped before the resize, so RetrieveVirtualItem rebuilds them for the
      // new layout.
      this.taskItems.Clear();
      this.listViewTasks.VirtualListSize = newSize;
      // An empty list (size 0 or less) hides the second split panel, and any positive size shows
      // it again.
      var split = this.Parent.Parent as SplitContainer;
      split.Panel2Collapsed = newSize <= 0;
    }

    /// <summary>
    /// Virtual mode asks for each visible index here. The task is looked up by index in the shared
    /// collection, and its row is reused from taskItems or built once and stored.
    /// </summary>
    private void listViewTasks_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
      var task = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.KGCNDNPFPGGJCCFCENHHMJBCHJOJMNPJPGIH(e.ItemIndex);
      // A missing task still has to yield a row. Eight empty strings match the eight columns, and
      // the null Tag makes the draw handlers fall back to default painting.
      if (task == null)
      {
        e.Item = new ListViewItem(new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
        return;
      }

      ListViewItem item;
      if (this.taskItems.ContainsKey(task))
      {
        item = this.taskItems[task];
      }
      else
      {
        item = this.CreateListViewItem(task);
        this.taskItems[task] = item;
      }

      e.Item = item;
    }

    /// <summary>
    /// Maps the task's runtime type to an index in imageListTasks, whose keys are set in
    /// InitializeComponent. For example, 1 selects "uploadfolder16x16.png". For two types a method
    /// call picks the alternate icon: 10 instead of 0, or 11 instead of 3. The order of the checks
    /// matters only if one of these types derives from another.
    /// </summary>
    private static int GetTaskImageIndex(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
    {
      if (task is CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM)
      {
        if ((task as CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM).JIEGHMJDILPOMHFOEFJHFDDLKABALONFPEJC())
        {
          return 10;
        }

        return 0;
      }

      if (task is ALBKLDIJMOGONFHDIAHHLDHJJKHENHHKBBND)
        return 1;

      if (task is CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA)
      {
        if ((task as CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA).JIEGHMJDILPOMHFOEFJHFDDLKABALONFPEJC())
        {
          return 11;
        }

        return 3;
      }

      if (task is IFPCOAHGFHIFBBGGEOOPKNGEFHJEJBGLCANN)
        return 4;

      if (task is POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL)
        return 2;

      if (task is MBJNIAALLPFPGDOHOGIKICEIMAFBLPANEGHM)
        return 5;

      if (task is CPELLJBFDHMODGPPBCCOMJEIGBODGGBOPPCB)
        return 6;

      if (task is LKIIIBBHAJMJEGBPADNBEPPJIDJMEFEGFNON)
        return 7;

      if (task is PGJJDFFHKLAKCBGINDKLIOJHLMCPHKCHMLBC)
        return 8;

      if (task is JFGGMNIOJJGELNHBGFGJDNKEMGIJJCPKMEDN)
        return 9;

      // -1 means no icon for a type not listed above.
      return -1;
    }

    /// <summary>
    /// Chooses the icon drawn beside the status text in column 3. Several states share a resource
    /// image, and any state not listed returns null.
    /// </summary>
    private static Image GetStateImage(HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA state)
    {
      switch (state)
      {
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running:
                return CloudClient.Properties.Resources.OJNOMFFEKNNCEHEAPFHDHCOPLBMFHEDPLNBJ();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused:
                return CloudClient.Properties.Resources.OEHHEICKNPKLJHOCGGGHGBJHCFLHIOGMABNP();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error:
                return CloudClient.Properties.Resources.NCHHDCGMINPMOEJLANJIGNLENJPJEIHOCDEE();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed:
                return CloudClient.Properties.Resources.NHBFCJELBFCCMBGJLPOOLHIDCMAMLJKAKFGK();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued:
                return CloudClient.Properties.Resources.OEHHEICKNPKLJHOCGGGHGBJHCFLHIOGMABNP();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink:
                return CloudClient.Properties.Resources.OJNOMFFEKNNCEHEAPFHDHCOPLBMFHEDPLNBJ();
        case HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled:
                return CloudClient.Properties.Resources.NCHHDCGMINPMOEJLANJIGNLENJPJEIHOCDEE();
      }

      return null;
    }

    /// <summary>
    /// Builds the row for a task. Columns 0 to 5 hold operation, source, destination, status, size
    /// and progress text. Speed and estimate start empty until UpdateListViewItem fills them.
    /// </summary>
    private ListViewItem CreateListViewItem(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task)
    {
      var item = new ListViewItem(new string[] {
        LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.IGEGDIIGFCCKNALCKFNAPCKCPJKLOEMEOAOB(task.Operation),
        task.Source,
        task.Destination,
        LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JNBEGHGFFIAEFNHDMPCPKCFEOHKHGBKNMIGL(task.State),
        LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.BPJFLCDGPHLEECAAKLCEOJMDALPNCINKDJDK(task.AJOKCBFBIKPJNKKMJMACBBJEOICPHCGDPKIO(), task.Size),
        task.Progress.ToString(),
        string.Empty, string.Empty
      });

      item.Tag = task;
      // Turned off so that each subitem keeps its own style instead of inheriting the row's.
      item.UseItemStyleForSubItems = false;
      item.ImageIndex = GetTaskImageIndex(task);
      // Picks from imageListExpand: 0 ("expanded.png") when both calls are true, 1
      // ("collapsed.png") when only the first is true, otherwise 2 ("lines.png").
      // UpdateListViewItem repeats this rule, so change both together.
      if (task.IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF() && task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
      {
        item.StateImageIndex = 0;
      }
      else if (task.IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF() && !task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
      {
        item.StateImageIndex = 1;
      }
      else
      {
        item.StateImageIndex = 2;
      }

      // Tasks held directly in this collection sit at indent 0, and all others are indented one
      // level. ToggleTaskExpand uses the indent to find the glyph's hit area.
      if (KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Contains(task))
      {
        item.IndentCount = 0;
      }
      else
      {
        item.IndentCount = 1;
      }
      task.BDAJOEKJJCJGDFDFLHBKCEKKEKMGLOPFHBAD();
      return item;
    }

    /// <summary>
    /// Periodic refresh, run on the UI thread because it touches the list view. It repaints the
    /// flagged tasks, then their distinct related tasks, then updates the taskbar progress if
    /// anything changed or the task count moved.
    /// </summary>
    public void GDDPINLHLFKDJAKHFJLJCPKOOOBHEODCDJFO()
    {
      List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB> oldTasks = null;
      int virtualIndex = 0;
      bool isModified = false;

      int modelCount;
      int modelIndex = 0;

      // The collection also serves as the lock object, so the enumeration below does not race with
      // threads that take the same lock.
      lock (KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID)
      {
        var removedTasks = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.MMGFOKFKGHCGCDFAHMGBELBMNELJCKKPDAJB();
        // Only tasks matching the DGNKMELFDFCPPKLGCDKMKPHLDONCBDIEIJIJ predicate are refreshed. A
        // row is built for a task even when its index turns out to be off-screen or out of range.
        foreach (var task in removedTasks.Where(_ => _.DGNKMELFDFCPPKLGCDKMKPHLDONCBDIEIJIJ()))
        {
          ListViewItem item;
          if (this.taskItems.ContainsKey(task))
          {
            item = this.taskItems[task];
          }
          else
          {
            item = this.CreateListViewItem(task);
            this.taskItems[task] = item;
          }

          virtualIndex = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.DLJKAGEIFPGAHLLCHHGNLFKAKNMIFFDMKKAN(task);
          // The index is checked against VirtualListSize because a queued size change may not have
          // been applied yet. Redrawing past the size would throw.
          if (virtualIndex >= 0 && this.listViewTasks.VirtualListSize > virtualIndex)
          {
            UpdateListViewItem(task, item);
            this.listViewTasks.RedrawItems(virtualIndex, virtualIndex, false);
          }

          // The related task from INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG is collected once per
          // distinct object. Several children sharing one related task cause it to be repainted
          // only once, after the loop.
          MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB oldTask = task.INOPKEECJLEBJAOFOAALLGDDOOGLJCJJJJNG();
          if (oldTask != null)
          {
            if (oldTasks == null)
              oldTasks = new List<MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB>();

            if (!oldTasks.Contains(oldTask))
            {
              oldTasks.Add(oldTask);
            }
          }

          isModified = true;
          modelIndex++;
          // This caps the work per call. modelIndex reaches 1001 after the 1001st task, so at most
          // 1001 tasks are handled, and the rest wait for later calls.
          if (modelIndex > 1000)
            break;
        }

        // Related tasks are refreshed after the main loop, so they reflect every child change made
        // in this pass.
        if (oldTasks != null)
        {
          foreach (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task in oldTasks)
          {
            ListViewItem item;
            if (this.taskItems.ContainsKey(task))
            {
              item = this.taskItems[task];
            }
            else
            {
              item = this.CreateListViewItem(task);
              this.taskItems[task] = item;
            }

            UpdateListViewItem(task, item);
            virtualIndex = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.DLJKAGEIFPGAHLLCHHGNLFKAKNMIFFDMKKAN(task);
            if (virtualIndex >= 0 && this.listViewTasks.VirtualListSize > virtualIndex)
            {
              this.listViewTasks.RedrawItems(virtualIndex, virtualIndex, false);
            }
          }
        }

        modelCount = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.MMGFOKFKGHCGCDFAHMGBELBMNELJCKKPDAJB().Count;
      }


      // isModified is true when at least one task was processed. A count change alone also
      // triggers the taskbar update, for example after tasks are removed.
      if ((isModified || modelCount != this.lastTaskCount))
      {
        this.lastTaskCount = modelCount;

        KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.AMPMGDCNCAAFGOKEIAIFNDHMPECBCHCGDICP();
        // bar stays null when the platform lacks taskbar support or Instance throws. Every taskbar
        // call below is skipped in that case.
        TaskbarManager bar = null;
        try
        {
          if (TaskbarManager.IsPlatformSupported)
          {
            bar = TaskbarManager.Instance;
          }
        }
        catch (Exception)
        {
          // Ignore 
        }


        // Progress is shown only while the total is nonzero and differs from the done amount. An
        // empty or finished set falls to the else branch.
        if (KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.FHMEIDMAPJNLGGGKAFNBHAEPDMDEABIKIICL() != 0
          && KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.FHMEIDMAPJNLGGGKAFNBHAEPDMDEABIKIICL() != KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.ANKOCNBFKKOKLCNHAKKPKEHKOOMCFMLOIKJN())
        {
          // For example, done 3 of total 4 gives 3 / 4 * 100 = 75.0. The cast to double avoids
          // integer division, which would give 0.
          double percentage = (double)(KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.ANKOCNBFKKOKLCNHAKKPKEHKOOMCFMLOIKJN() / (double)KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.FHMEIDMAPJNLGGGKAFNBHAEPDMDEABIKIICL() * 100);
          // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
          // neighbour, so 62.5 becomes 62.
          int convert = System.Convert.ToInt32(percentage);
          // The taskbar is touched only when the whole-number percentage changes, so identical
          // values are not pushed again.
          if (convert != this.lastProgress)
          {
            try
            {
              if (bar != null)
              {
                try
                {
                  if (TaskbarManager.IsPlatformSupported)
                  {
                    bar.SetProgressState(TaskbarProgressBarState.Normal);
                  }
                }
                catch (Exception)
                {
                  // Ignore 
                }
              }
              this.lastProgress = convert;
              if (bar != null)
              {
                bar.SetProgressValue(System.Convert.ToInt32(percentage), 100);
              }
            }
            catch (Exception)
            {
            }
          }
        }
        else
        {
          // NoProgress is set once. After that, lastProgress = -1 blocks repeats until a
          // percentage is shown again.
          if (this.lastProgress != -1)
          {
            if (bar != null)
            {
              try
              {
                if (TaskbarManager.IsPlatformSupported)
                {
                  bar.SetProgressState(TaskbarProgressBarState.NoProgress);
                }
              }
              catch (Exception)
              {
                // Ignore 
              }
            }
            this.lastProgress = -1;
          }
        }
      }
    }

    /// <summary>
    /// Writes the task's current values into an existing row. Each subitem is assigned only when
    /// its text differs, and column indices 0 to 7 follow the column order in InitializeComponent.
    /// </summary>
    private static void UpdateListViewItem(MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB task, ListViewItem item)
    {
      if (task == null)
        return;

      task.BDAJOEKJJCJGDFDFLHBKCEKKEKMGLOPFHBAD();
      var operation = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.IGEGDIIGFCCKNALCKFNAPCKCPJKLOEMEOAOB(task.Operation);
      if (item.Text != operation)
        item.Text = operation;

      if (item.SubItems[1].Text != task.Source)
        item.SubItems[1].Text = task.Source;

      if (item.SubItems[2].Text != task.Destination)
        item.SubItems[2].Text = task.Destination;

      var itemText = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JNBEGHGFFIAEFNHDMPCPKCFEOHKHGBKNMIGL(task.State);
      // This always replaces an error suffix added on the previous refresh. The text with ":
      // message" never equals the bare state text, so the suffix is reset and added again instead
      // of piling up.
      if (item.SubItems[3].Text != itemText)
        item.SubItems[3].Text = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JNBEGHGFFIAEFNHDMPCPKCFEOHKHGBKNMIGL(task.State);

      var itemSize = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.BPJFLCDGPHLEECAAKLCEOJMDALPNCINKDJDK(task.AJOKCBFBIKPJNKKMJMACBBJEOICPHCGDPKIO(), task.Size);
      if (item.SubItems[4].Text != itemSize)
        item.SubItems[4].Text = itemSize;

      // These defaults stay for tasks that are not Running, so stopped tasks show "-" and "?".
      string estimatedTime = "?";
      string speed = "-";
      if (task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running)
      {
        // Called before Speed is read.
        task.ALJLLKIMJGKNOKHHLNIFJHEHFGBDLEBIBKEI();
        speed = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.ALADHLKAFEPHGLKCAFELLEPOLHFNDLBKMJDC(task.Speed);
        // The 0.3 floor keeps the division below away from zero and near-zero speeds. The Size
        // check skips tasks of unknown or empty size.
        if (task.Speed > 0.3F && task.Size > 0)
        {
          try
          {
            // The remaining amount is integer-divided by 1024 and then divided by Speed. For
            // example, 10,485,760 total with 5,242,880 done leaves 5120, and at Speed 512 that
            // gives 10 seconds.
            var ts = TimeSpan.FromSeconds((task.Size - task.AJOKCBFBIKPJNKKMJMACBBJEOICPHCGDPKIO()) / 1024L / task.Speed);
            // Estimates over 99 days leave "?". An overflowing or invalid seconds value makes
            // FromSeconds throw, and the empty catch swallows it.
            if (ts.Days <= 99)
            {
              estimatedTime = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.IJPFGBAIFBCFKODIGGNKEPACJJGLKKKDNLJJ(ts);
            }
          }
          catch { }
        }
      }

      string itemProgress = task.Progress.ToString();
      if (item.SubItems[5].Text != itemProgress)
        item.SubItems[5].Text = itemProgress;

      if (item.SubItems[6].Text != speed)
        item.SubItems[6].Text = speed;

      if (item.SubItems[7].Text != estimatedTime)
        item.SubItems[7].Text = estimatedTime;

      if (task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error && task.OBIPEEJJMDGAEAAKMOPCFNOBPJFJDHPIAAHI() != null && task.OBIPEEJJMDGAEAAKMOPCFNOBPJFJDHPIAAHI().Length > 0)
      {
        item.SubItems[3].Text += ": " + task.OBIPEEJJMDGAEAAKMOPCFNOBPJFJDHPIAAHI();
      }

      if (task.IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF() && task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
      {
        item.StateImageIndex = 0;
      }
      else if (task.IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF() && !task.MPEDDOBODEJJALOFMOCNPFKMJJLBIHMGBBKH())
      {
        item.StateImageIndex = 1;
      }
      else
      {
        item.StateImageIndex = 2;
      }

      if (KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.OOOMLEMFKGJJHHKPNBBOOKMMOGKPPBBCDFID.Contains(task))
      {
        item.IndentCount = 0;
      }
      else
      {
        item.IndentCount = 1;
      }
    }

    /// <summary>
    /// Runs on a left click. A click inside the 16-pixel glyph cell or any double-click passes the
    /// task to the collection's JNOPBNCDBACIFHBNHMEHEGEPLDCIHOOCMLJE, but only when the task's
    /// IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF is true.
    /// </summary>
    private void ToggleTaskExpand(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        var lv = (ListView)sender;
        var item = lv.GetItemAt(e.X, e.Y);
        if (item != null)
        {
          // The glyph cell moves with the indent. For example, IndentCount 1 gives x from 16 to 32
          // inclusive.
          int min = item.IndentCount * 16;
          int max = min + 16;
          if ((e.X >= min && e.X <= max) || e.Clicks > 1)
          {
            if (item.Tag is MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)
            {
              var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
              if (task.IFHGPEDPJKOPHOBBJEDOHEOGPIJMALLNNOGF())
              {
                KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.JNOPBNCDBACIFHBNHMEHEGEPLDCIHOOCMLJE(task);
              }
            }
          }
        }
      }
    }

    private void listViewTasks_MouseClick(object sender, MouseEventArgs e)
    {
      ToggleTaskExpand(sender, e);
    }

    /// <summary>
    /// The whole row is painted column by column in DrawSubItem.
    /// </summary>
    private void listViewTasks_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
      e.DrawDefault = false;
    }

    /// <summary>
    /// Columns 1 and 2 draw an optional icon before ellipsized text, column 5 draws a progress bar,
    /// and column 3 draws a state icon. Other columns, and rows without a task, use default
    /// drawing.
    /// </summary>
    private void listViewTasks_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
      if (e.ColumnIndex == 1 || e.ColumnIndex == 2)
      {
        var item = e.Item;
        var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
        Image img = null;
        if (task != null)
        {
          if (e.ColumnIndex == 1)
            img = task.IPPANHBJFBJKPIEFOFOGMBPLELAJMIBEBIBK();
          else
            img = task.LFNDHINIEANALPOBDJAONMAHAKPLDLLIEHHL();
        }

        if (img == null)
        {
          TextRenderer.DrawText(e.Graphics, e.SubItem.Text,
            e.SubItem.Font, e.Bounds, Color.Black, TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter);
        }
        else
        {
          // Only 16-pixel-wide images are passed through FPIACKNOGFOBLJMOCGDEIMNDBFOJJGGLGHNB.
          // Other sizes are drawn as returned.
          if (img.Width == 16)
          {
            img = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.FPIAKCNOGFOBLJMOCGDEIMNDBFOJJGGLGHNB(img, this);
          }

          e.Graphics.DrawImage(img, new Rectangle(e.SubItem.Bounds.Location.X,
            e.SubItem.Bounds.Location.Y, img.Width, img.Height));
          // The text starts 2 pixels past the icon, and its width shrinks by the same amount.
          int newX = e.SubItem.Bounds.Location.X + img.Width + 2;
          int newW = e.Bounds.Width - img.Width - 2;

          TextRenderer.DrawText(e.Graphics, e.SubItem.Text,
            e.SubItem.Font, new Rectangle(newX, e.SubItem.Bounds.Location.Y, newW, e.SubItem.Bounds.Height),
            Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }

        e.DrawDefault = false;
      }
      else if (e.ColumnIndex == 5)
      {
        var item = e.Item;
        var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
        if (task == null)
        {
          e.DrawDefault = true;
          return;
        }

        int percentage = task.Progress;
        // The frame is inset 2 pixels from the cell. For example, a 105-pixel cell gives a
        // 100-pixel frame.
        var rect = new Rectangle(e.Bounds.Left + 2, e.Bounds.Top + 2, e.Bounds.Width - 5, e.Bounds.Height - 4);
        e.Graphics.DrawRectangle(Pens.Gray, rect);

        // The fill width is the frame width less 4, scaled by percent. For example, (100 - 4) * 50
        // / 100 = 48. The multiplication comes first so that integer division does not zero small
        // values.
        int totalCompleted = rect.Width - 4;
        totalCompleted = totalCompleted * percentage / 100;
        var rect2 = new Rectangle(rect.Left + 2, rect.Top + 2, totalCompleted, rect.Height - 3);
        // Completed tasks fill light green, and every other state fills light steel blue.
        if (task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
        {
          e.Graphics.FillRectangle(Brushes.LightGreen, rect2);
        }
        else
        {
          e.Graphics.FillRectangle(Brushes.LightSteelBlue, rect2);
        }

        TextRenderer.DrawText(e.Graphics, percentage.ToString() + "%",
            this.listViewTasks.Font, rect, Color.Black, TextFormatFlags.HorizontalCenter);

        e.DrawDefault = false;
      }
      else if (e.ColumnIndex == 3)
      {
        // Placeholder rows have a null Tag and get default drawing.
        if (e.Item.Tag != null)
        {
          var img = GetStateImage(((MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)e.Item.Tag).State);
          img = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.FPIAKCNOGFOBLJMOCGDEIMNDBFOJJGGLGHNB(img, this);
          e.Graphics.DrawImage(img, new Rectangle(e.SubItem.Bounds.Location.X,
              e.SubItem.Bounds.Location.Y, img.Width, img.Height));
          int newX = e.SubItem.Bounds.Location.X + img.Width + 2;
          int newW = e.Bounds.Width - img.Width - 2;

          TextRenderer.DrawText(e.Graphics, e.SubItem.Text,
            e.SubItem.Font, new Rectangle(newX, e.SubItem.Bounds.Location.Y, newW, e.SubItem.Bounds.Height),
            Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);

          e.DrawDefault = false;
        }
        else
        {
          e.DrawDefault = true;
        }
      }
      else
      {
        e.DrawDefault = true;
      }
    }

    private void listViewTasks_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
      e.DrawDefault = true;
    }

    /// <summary>
    /// Cancel starts disabled and is enabled if any selected task allows it. The menu is refused
    /// when nothing is selected. runAgain's Visible and the stop/resume settings are overwritten on
    /// each pass, so the last selected row decides them.
    /// </summary>
    private void contextMenuStripTask_Opening(object sender, CancelEventArgs e)
    {
      cancelToolStripMenuItem.Enabled = false;

      if (this.listViewTasks.SelectedIndices.Count == 0)
      {
        e.Cancel = true;
        return;
      }

      for (int i = 0; i < this.listViewTasks.SelectedIndices.Count; i++)
      {
        var item = this.listViewTasks.Items[this.listViewTasks.SelectedIndices[i]];
        if (item != null)
        {
          var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
          if (task != null)
          {
            if (task.LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP())
            {
              this.cancelToolStripMenuItem.Enabled = true;
            }
            if (task.HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI())
            {
              this.runAgainToolStripMenuItem.Enabled = true;
            }

            // Run again is hidden for three task types and shown for all others.
            if (!(task is IFPCOAHGFHIFBBGGEOOPKNGEFHJEJBGLCANN) && 
            !(task is ALBKLDIJMOGONFHDIAHHLDHJJKHENHHKBBND) &&
            !(task is JFGGMNIOJJGELNHBGFGJDNKEMGIJJCPKMEDN))
            {
              this.runAgainToolStripMenuItem.Visible = true;
            }
            else
            {
              this.runAgainToolStripMenuItem.Visible = false;
            }

            // Stop and Resume are shown only for the six listed task types. Their enabled state
            // comes from the task's own checks.
            if (!(task is CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA)
              && !(task is IFPCOAHGFHIFBBGGEOOPKNGEFHJEJBGLCANN)
              && !(task is CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM)
              && !(task is ALBKLDIJMOGONFHDIAHHLDHJJKHENHHKBBND)
              && !(task is POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL)
              && !(task is JFGGMNIOJJGELNHBGFGJDNKEMGIJJCPKMEDN))
            {
              stopToolStripMenuItem.Visible = false;
              resumeToolStripMenuItem.Visible = false;
            }
            else
            {
              stopToolStripMenuItem.Visible = true;
              resumeToolStripMenuItem.Visible = true;
              if (task.OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI())
              {
                stopToolStripMenuItem.Enabled = true;
              }
              else
              {
                stopToolStripMenuItem.Enabled = false;
              }
              if (task.LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF())
              {
                resumeToolStripMenuItem.Enabled = true;
              }
              else
              {
                resumeToolStripMenuItem.Enabled = false;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Cancels every selected task that allows it. Completed tasks are handed to the collection's
    /// NKAOFLPJCJOADNLNBGOOMAIDBLEAGMFGMGGF instead. Any exception ends the loop silently, so the
    /// remaining selected rows are skipped.
    /// </summary>
    private void cancelToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        for (int i = 0; i < this.listViewTasks.SelectedIndices.Count; i++)
        {
          var item = this.listViewTasks.Items[this.listViewTasks.SelectedIndices[i]];
          var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
          if (task.LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP())
          {
            task.Cancel();
          }
          else if (task.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
          {
            KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.NKAOFLPJCJOADNLNBGOOMAIDBLEAGMFGMGGF(task);
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Each selected task is re-run only when its HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI check allows
    /// it. The same guard-then-act pattern is used by Stop and Resume below.
    /// </summary>
    private void runAgainToolStripMenuItem_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < this.listViewTasks.SelectedIndices.Count; i++)
      {
        var item = this.listViewTasks.Items[this.listViewTasks.SelectedIndices[i]];
        var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
        if (task != null && task.HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI())
        {
          task.NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP();
        }
      }
    }

    private void stopToolStripMenuItem_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < this.listViewTasks.SelectedIndices.Count; i++)
      {
        var item = this.listViewTasks.Items[this.listViewTasks.SelectedIndices[i]];
        if (item != null)
        {
          var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
          if (task != null && task.OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI())
          {
            task.PEEOOAKCNFFFPOOGLLGEIHAPFGDBMAMBHHPE();
          }
        }
      }
    }

    private void resumeToolStripMenuItem_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < this.listViewTasks.SelectedIndices.Count; i++)
      {
        var item = this.listViewTasks.Items[this.listViewTasks.SelectedIndices[i]];
        var task = (MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB)item.Tag;
        if (task != null && task.LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF())
        {
          task.IGBHJBCGJCNPEDOHIEPGKFDIMPPMOLGHALAL();
        }
      }
    }

    /// <summary>
    /// The clearing itself is done by the task collection, and the view then follows through the
    /// size event.
    /// </summary>
    private void clearCompletedToolStripMenuItem_Click(object sender, EventArgs e)
    {
      KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.GDBJAJEALGLDBADBOPPGBGCCKFCMAFAMAGEI();
    }

    private void clearFailedToolStripMenuItem_Click(object sender, EventArgs e)
    {
      KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Tasks.PPIBIAAKHFBOGOKFGDMBIKFIJOAEODBCPPJD();
    }

    /// <summary>
    /// Ctrl+E passes the list view to AOMMFKOBIKLAOHMCGDMAFOBGEGMGDBHDAMKB. Delete works like the
    /// Cancel menu item.
    /// </summary>
    private void listViewTasks_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == (Keys.Control | Keys.E))
      {
        AOMMFKOBIKLAOHMCGDMAFOBGEGMGDBHDAMKB.PEKIOGNPLENLEMFDJDHDDDECGACFMKKKNICD(this.listViewTasks);
      }
      else if (e.KeyData == Keys.Delete)
      {
        // The null EventArgs is fine because the click handler never reads its arguments.
        cancelToolStripMenuItem_Click(sender, null);
      }

      // Also raises this control's own KeyDown for the same key.
      base.OnKeyDown(e);
    }

    /// <summary>
    /// Disposes the components container, which owns the image lists, the context menu and the list
    /// view created with it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The order of the column headers fixes the subitem indices 0 to 7 used throughout.
    /// VirtualMode makes RetrieveVirtualItem the only source of rows, and OwnerDraw sends painting
    /// to the Draw handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(HIPDDBGFCLNGCEGDADBDKNHDHEGBDDPFLEEA));
      this.imageListTasks = new ImageList(this.components);
      this.imageListExpand = new ImageList(this.components);
      this.contextMenuStripTask = new ContextMenuStrip(this.components);
      this.stopToolStripMenuItem = new ToolStripMenuItem();
      this.resumeToolStripMenuItem = new ToolStripMenuItem();
      this.cancelToolStripMenuItem = new ToolStripMenuItem();
      this.runAgainToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripMenuItem1 = new ToolStripSeparator();
      this.clearCompletedToolStripMenuItem = new ToolStripMenuItem();
      this.clearFailedToolStripMenuItem = new ToolStripMenuItem();
      this.listViewTasks = new DKEHBOFLHJIDKMNHFMJPOKOEMHPKAOJPCHAA(this.components);
      this.columnOperation = new ColumnHeader();
      this.columnSource = new ColumnHeader();
      this.columnDestination = new ColumnHeader();
      this.columnStatus = new ColumnHeader();
      this.columnSize = new ColumnHeader();
      this.columnProgress = new ColumnHeader();
      this.columnSpeed = new ColumnHeader();
      this.columnEstimated = new ColumnHeader();
      this.contextMenuStripTask.SuspendLayout();
      this.SuspendLayout();
      // 
      // imageListTasks
      // 
      this.imageListTasks.ImageStream = (ImageListStreamer)resources.GetObject("imageListTasks.ImageStream");
      this.imageListTasks.TransparentColor = Color.Transparent;
      this.imageListTasks.Images.SetKeyName(0, "uploadfile16x16.png");
      this.imageListTasks.Images.SetKeyName(1, "uploadfolder16x16.png");
      this.imageListTasks.Images.SetKeyName(2, "transfer16x16.png");
      this.imageListTasks.Images.SetKeyName(3, "downloadfile16x16.png");
      this.imageListTasks.Images.SetKeyName(4, "download16x16.png");
      this.imageListTasks.Images.SetKeyName(5, "borrar16x16.png");
      this.imageListTasks.Images.SetKeyName(6, "rename16x16.png");
      this.imageListTasks.Images.SetKeyName(7, "copiar16x16.png");
      this.imageListTasks.Images.SetKeyName(8, "mover16x16.png");
      this.imageListTasks.Images.SetKeyName(9, "transferfolder16x16.png");
      this.imageListTasks.Images.SetKeyName(10, "uploadfile_endripted16x16.png");
      this.imageListTasks.Images.SetKeyName(11, "downloadfile_endripted16x16.png");
      // 
      // imageListExpand
      // 
      this.imageListExpand.ImageStream = (ImageListStreamer)resources.GetObject("imageListExpand.ImageStream");
      this.imageListExpand.TransparentColor = Color.Transparent;
      this.imageListExpand.Images.SetKeyName(0, "expanded.png");
      this.imageListExpand.Images.SetKeyName(1, "collapsed.png");
      this.imageListExpand.Images.SetKeyName(2, "lines.png");
      // 
      // contextMenuStripTask
      // 
      this.contextMenuStripTask.Items.AddRange(new ToolStripItem[] {
        this.stopToolStripMenuItem,
        this.resumeToolStripMenuItem,
        this.cancelToolStripMenuItem,
        this.runAgainToolStripMenuItem,
        this.toolStripMenuItem1,
        this.clearCompletedToolStripMenuItem,
        this.clearFailedToolStripMenuItem});
      this.contextMenuStripTask.Name = "contextMenuStripTask";
      this.contextMenuStripTask.Size = new Size(162, 142);
      this.contextMenuStripTask.Opening += new CancelEventHandler(this.contextMenuStripTask_Opening);
      // 
      // stopToolStripMenuItem
      // 
      this.stopToolStripMenuItem.Image = CloudClient.Properties.Resources.LOPELEADDOPBPHCPNNBFAEOKMCEHHPIMDDKH();
      this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
      this.stopToolStripMenuItem.Size = new Size(161, 22);
      this.stopToolStripMenuItem.Text = "Stop";
      this.stopToolStripMenuItem.Click += new EventHandler(this.stopToolStripMenuItem_Click);
      // 
      // resumeToolStripMenuItem
      // 
      this.resumeToolStripMenuItem.Image = CloudClient.Properties.Resources.OGBEEFKMFHMMFAJLEOEOJJIJKLLMEKLCDLGA();
      this.resumeToolStripMenuItem.Name = "resumeToolStripMenuItem";
      this.resumeToolStripMenuItem.Size = new Size(161, 22);
      this.resumeToolStripMenuItem.Text = "Resume";
      this.resumeToolStripMenuItem.Click += new EventHandler(this.resumeToolStripMenuItem_Click);
      // 
      // cancelToolStripMenuItem
      // 
      this.cancelToolStripMenuItem.Image = CloudClient.Properties.Resources.FGLBKMEFECOCHMOOOHAKLCDMMGILOODLNBPO();
      this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
      this.cancelToolStripMenuItem.Size = new Size(161, 22);
      this.cancelToolStripMenuItem.Text = "Cancel";
      this.cancelToolStripMenuItem.Click += new EventHandler(this.cancelToolStripMenuItem_Click);
      // 
      // runAgainToolStripMenuItem
      // 
      this.runAgainToolStripMenuItem.Image = CloudClient.Properties.Resources.ODOMNICIJMKPNIJBAPOAMHFOOOOCELOJIGJP();
      this.runAgainToolStripMenuItem.Name = "runAgainToolStripMenuItem";
      this.runAgainToolStripMenuItem.Size = new Size(161, 22);
      this.runAgainToolStripMenuItem.Text = "Run again";
      this.runAgainToolStripMenuItem.Click += new EventHandler(this.runAgainToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new Size(158, 6);
      // 
      // clearCompletedToolStripMenuItem
      // 
      this.clearCompletedToolStripMenuItem.Image = CloudClient.Properties.Resources.OICDDLKBGFBAGIBIAFBCFANPMCFOPGLBFECF();
      this.clearCompletedToolStripMenuItem.Name = "clearCompletedToolStripMenuItem";
      this.clearCompletedToolStripMenuItem.Size = new Size(161, 22);
      this.clearCompletedToolStripMenuItem.Text = "Clear completed";
      this.clearCompletedToolStripMenuItem.Click += new EventHandler(this.clearCompletedToolStripMenuItem_Click);
      // 
      // clearFailedToolStripMenuItem
      // 
      this.clearFailedToolStripMenuItem.Image = CloudClient.Properties.Resources.GIKEJNPMJBDFAELOOJFFJJOKEKGPLMJIKIAF();
      this.clearFailedToolStripMenuItem.Name = "clearFailedToolStripMenuItem";
      this.clearFailedToolStripMenuItem.Size = new Size(161, 22);
      this.clearFailedToolStripMenuItem.Text = "Clear failed";
      this.clearFailedToolStripMenuItem.Click += new EventHandler(this.clearFailedToolStripMenuItem_Click);
      // 
      // listViewTasks
      // 
      this.listViewTasks.Columns.AddRange(new ColumnHeader[] {
        this.columnOperation,
        this.columnSource,
        this.columnDestination,
        this.columnStatus,
        this.columnSize,
        this.columnProgress,
        this.columnSpeed,
        this.columnEstimated});
      this.listViewTasks.ContextMenuStrip = this.contextMenuStripTask;
      this.listViewTasks.Dock = DockStyle.Fill;
      this.listViewTasks.Location = new Point(0, 0);
      this.listViewTasks.Name = "listViewTasks";
      this.listViewTasks.OwnerDraw = true;
      this.listViewTasks.ShowItemToolTips = true;
      this.listViewTasks.Size = new Size(855, 282);
      this.listViewTasks.SmallImageList = this.imageListTasks;
      this.listViewTasks.StateImageList = this.imageListExpand;
      this.listViewTasks.TabIndex = 0;
      this.listViewTasks.UseCompatibleStateImageBehavior = false;
      this.listViewTasks.View = View.Details;
      this.listViewTasks.VirtualMode = true;
      this.listViewTasks.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(this.listViewTasks_DrawColumnHeader);
      this.listViewTasks.DrawItem += new DrawListViewItemEventHandler(this.listViewTasks_DrawItem);
      this.listViewTasks.DrawSubItem += new DrawListViewSubItemEventHandler(this.listViewTasks_DrawSubItem);
      this.listViewTasks.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.listViewTasks_RetrieveVirtualItem);
      this.listViewTasks.KeyDown += new KeyEventHandler(this.listViewTasks_KeyDown);
      this.listViewTasks.MouseClick += new MouseEventHandler(this.listViewTasks_MouseClick);
      // 
      // columnOperation
      // 
      this.columnOperation.Text = "Operation";
      this.columnOperation.Width = 98;
      // 
      // columnSource
      // 
      this.columnSource.Text = "Source";
      this.columnSource.Width = 174;
      // 
      // columnDestination
      // 
      this.columnDestination.Text = "Destination";
      this.columnDestination.Width = 173;
      // 
      // columnStatus
      // 
      this.columnStatus.Text = "Status";
      this.columnStatus.Width = 83;
      // 
      // columnSize
      // 
      this.columnSize.Text = "Size";
      this.columnSize.Width = 81;
      // 
      // columnProgress
      // 
      this.columnProgress.Text = "Progress";
      this.columnProgress.Width = 105;
      // 
      // columnSpeed
      // 
      this.columnSpeed.Text = "Speed";
      this.columnSpeed.Width = 75;
      // 
      // columnEstimated
      // 
      this.columnEstimated.Text = "Estimated";
      this.columnEstimated.Width = 78;
      // 
      // PanelTasks
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.listViewTasks);
      this.Name = "PanelTasks";
      this.Size = new Size(855, 282);
      this.contextMenuStripTask.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
