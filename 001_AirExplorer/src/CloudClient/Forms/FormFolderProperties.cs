namespace CloudClient.Forms
{
  using CloudClient.Export;
  using CloudClient.Model;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Threading;
  using System.Windows.Forms;

  /// <summary>
  ///  A folder properties window.
  ///  Implements the <see cref="System.Windows.Forms.Form" />
  /// </summary>
  /// <seealso cref="System.Windows.Forms.Form" />
  public class FormFolderProperties : Form
  {
    /// <summary>
    ///  The cloud folder.
    /// </summary>
    private ICloudFolder cloudFolder;

    /// <summary>
    ///  The number of files in all folders owned by the cloud folder.
    /// </summary>
    private int fileCount;

    /// <summary>
    ///  The number of folders including all subdirectories.
    /// </summary>
    private int directoryCount;

    /// <summary>
    ///  The size.
    /// </summary>
    private long size;

    /// <summary>
    ///  The worker count.
    /// </summary>
    private int workerCount;

    /// <summary>
    ///  The canceled.
    /// </summary>
    private bool canceled;

    /// <summary>
    ///  The Components.
    /// </summary>
    private IContainer components;

    /// <summary>
    ///  The button ok.
    /// </summary>
    private Button buttonOK;

    /// <summary>
    ///  The tab page1.
    /// </summary>
    private TabPage tabPage1;

    /// <summary>
    ///  The flow layout panel1.
    /// </summary>
    private FlowLayoutPanel flowLayoutPanel1;

    /// <summary>
    ///  The table layout panel1.
    /// </summary>
    private TableLayoutPanel tableLayoutPanel1;

    /// <summary>
    ///  The picture box icon.
    /// </summary>
    private PictureBox pictureBoxIcon;

    /// <summary>
    ///  The text box file name.
    /// </summary>
    private TextBox textBoxFileName;

    /// <summary>
    ///  The label1.
    /// </summary>
    private Label label1;

    /// <summary>
    ///  The table layout panel3.
    /// </summary>
    private TableLayoutPanel tableLayoutPanel3;

    /// <summary>
    ///  The text box type.
    /// </summary>
    private TextBox textBoxType;

    /// <summary>
    ///  The label contains.
    /// </summary>
    private Label labelContains;

    /// <summary>
    ///  The label type.
    /// </summary>
    private Label labelType;

    /// <summary>
    ///  The label size.
    /// </summary>
    private Label labelSize;

    /// <summary>
    ///  The text box contains.
    /// </summary>
    private TextBox textBoxContains;

    /// <summary>
    ///  The picture box2.
    /// </summary>
    private PictureBox pictureBox2;

    /// <summary>
    ///  The picture box1.
    /// </summary>
    private PictureBox pictureBox1;

    /// <summary>
    ///  The text box location.
    /// </summary>
    private TextBox textBoxLocation;

    /// <summary>
    ///  The label location.
    /// </summary>
    private Label labelLocation;

    /// <summary>
    ///  The text box size.
    /// </summary>
    private TextBox textBoxSize;

    /// <summary>
    ///  The label3.
    /// </summary>
    private Label label3;

    /// <summary>
    ///  The table layout panel4.
    /// </summary>
    private TableLayoutPanel tableLayoutPanel4;

    /// <summary>
    ///  The text box created.
    /// </summary>
    private TextBox textBoxCreated;

    /// <summary>
    ///  The label created.
    /// </summary>
    private Label labelCreated;

    /// <summary>
    ///  The tab control1.
    /// </summary>
    private TabControl tabControl1;

    /// <summary>
    ///  The background worker1.
    /// </summary>
    private BackgroundWorker backgroundWorker1;

    /// <summary>
    ///  The button cancel.
    /// </summary>
    private Button buttonCancel;

    /// <summary>
    ///  The label cloud.
    /// </summary>
    private Label labelCloud;

    /// <summary>
    ///  The text box cloud.
    /// </summary>
    private TextBox textBoxCloud;

    /// <summary>
    ///  The label account.
    /// </summary>
    private Label labelAccount;

    /// <summary>
    ///  The text box account.
    /// </summary>
    private TextBox textBoxAccount;

    /// <summary>
    ///  Initializes a new instance of the <see cref="FormFolderProperties" /> class.
    /// </summary>
    /// <param name="cloudFolder">The cloud folder.</param>
    public FormFolderProperties(ICloudFolder cloudFolder)
    {
      this.InitializeComponent();
      this.cloudFolder = cloudFolder;
      Utils.FormatReadOnlyTextBox(this.textBoxCreated);
      Utils.FormatReadOnlyTextBox(this.textBoxContains);
      Utils.FormatReadOnlyTextBox(this.textBoxLocation);
      Utils.FormatReadOnlyTextBox(this.textBoxSize);
      Utils.FormatReadOnlyTextBox(this.textBoxType);
      Utils.FormatReadOnlyTextBox(this.textBoxCloud);
      Utils.FormatReadOnlyTextBox(this.textBoxAccount);
      // The lookup uses the folder name with ".FOLDER" appended, rather than the bare name.
      this.Icon = IconProvider.GetInstance().GetIcon(this.cloudFolder.Name + ".FOLDER", IconSize.Small);
      this.InitializeStrings();
      this.InitializeForm();
    }

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">
    ///  True if managed resources should be disposed; otherwise, false.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes the strings for localization.
    /// </summary>
    private void InitializeStrings()
    {
      this.buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
      this.labelCreated.Text = Localization2.Localizer.GetInstance().Translate("CREATED") + ":";
      this.labelContains.Text = Localization2.Localizer.GetInstance().Translate("CONTAINS") + ":";
      this.labelLocation.Text = Localization2.Localizer.GetInstance().Translate("PATH") + ":";
      this.labelSize.Text = Localization2.Localizer.GetInstance().Translate("SIZE") + ":";
      this.labelType.Text = Localization2.Localizer.GetInstance().Translate("TYPE") + ":";
      this.tabPage1.Text = Localization2.Localizer.GetInstance().Translate("GENERAL");
      this.buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
      this.labelAccount.Text = Localization2.Localizer.GetInstance().Translate("ACCOUNT") + ":";
      this.labelCloud.Text = Localization2.Localizer.GetInstance().Translate("CLOUD") + ":";
    }

    /// <summary>
    ///  Initializes the form.
    /// </summary>
    private void InitializeForm()
    {
      // The window title includes the folder name as it was when the form opened. Editing the name
      // does not change the title.
      this.Text = Localization2.Localizer.GetInstance().Translate("PROPERTIES") + ": " + this.cloudFolder.Name;
      this.buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
      this.textBoxFileName.Text = this.cloudFolder.Name;
      this.pictureBoxIcon.Image = IconProvider.GetInstance().GetIcon(this.cloudFolder.Name + ".FOLDER", IconSize.Large).ToBitmap();
      // The stored time is converted to local time and shown with the full date and long time
      // pattern.
      this.textBoxCreated.Text = this.cloudFolder.CreatedTime.ToLocalTime().ToString("F");
      this.textBoxContains.Text = string.Empty;
      this.textBoxLocation.Text = this.cloudFolder.FullPath;
      // Shows the folder's own size until the first progress report replaces it with the running
      // total of its files.
      this.textBoxSize.Text = AppInfo.FormatSize(this.cloudFolder.Size) + " (" + this.cloudFolder.Size.ToString() + " bytes)";
      this.textBoxType.Text = IconProvider.GetInstance().GetAssociatedType(this.cloudFolder.Name);
      this.textBoxCloud.Text = this.cloudFolder.CloudProvider.Name;
      // The account box stays empty when no parent folder is found.
      var parentFolder = AirExplorer.Core.Kernel.Instance.GetManager(this.cloudFolder);
      if (parentFolder != null)
      {
        this.textBoxAccount.Text = parentFolder.Account.DisplayName;
      }
      // The pages the plug-in hands out for the folder (collaborators …), a tab each, as the file properties window holds them.
      foreach (PropertiesPage page in this.cloudFolder.GetPropertiesPages() ?? new List<PropertiesPage>())
      {
        TabPage tabPage = new TabPage(page.PageName) { Tag = page, BackColor = Color.Transparent, UseVisualStyleBackColor = true };
        tabPage.Controls.Add(page.UserControl);
        page.UserControl.Dock = DockStyle.Fill;
        this.tabControl1.TabPages.Add(tabPage);
      }
      // The walk starts last, after every field it reads and every box it updates has been set up.
      this.backgroundWorker1.RunWorkerAsync();
    }

    /// <summary>
    ///  Handles the DoWork event of the backgroundWorker1 control by counting the files,
    ///  folders and size of the cloud folder.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    ///  The <see cref="DoWorkEventArgs"/> instance containing the event data.
    /// </param>
    private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
    {
      Stack<ICloudFolder> pending = new Stack<ICloudFolder>();

      pending.Push(this.cloudFolder);

      this.fileCount = 0;
      // Starts at -1 because the root folder is popped and counted like any other folder, so the
      // total covers subfolders only. For example, a root with two subfolders is popped three
      // times and shows 2.
      this.directoryCount = -1;
      this.size = 0L;
      this.workerCount = 0;

      // The first call runs on the DoWork thread. It counts folders that are already loaded and
      // starts workers for the rest.
      this.ProcessQueue(pending);

      int queueCount;
      lock (pending)
      {
        queueCount = pending.Count + this.workerCount;
      }

      // The walk is finished only when the stack is empty and no worker is still running. A worker
      // may push new subfolders after the stack was seen empty. The state is polled every 300 ms.
      while (queueCount > 0 || this.workerCount > 0)
      {
        lock (pending)
        {
          queueCount = pending.Count + this.workerCount;

          // Cancellation leaves the result null. Running workers are not stopped; they check the
          // flag themselves.
          if (this.canceled)
          {
            e.Result = null;
            return;
          }
        }

        Thread.Sleep(300);
      }
    }

    /// <summary>
    ///  Launches a refresh thread on this cloud folder.
    /// </summary>
    /// <param name="cloudFolder">The cloud folder.</param>
    /// <param name="pending">The pending.</param>
    private void RefreshCloudFolder(ICloudFolder cloudFolder, Stack<ICloudFolder> pending)
    {
      // The count goes up before the work item is queued, so the polling loop in DoWork sees a
      // worker outstanding and doesn't finish early.
      ++this.workerCount;
      ThreadPool.QueueUserWorkItem(state =>
      {
        bool success = false;
        // 6 is the fallback passed in if no MaxRetries setting is present. A value below 1 means
        // no refresh is attempted.
        int maxRetries = AppConfiguration.AppSettings.GetInstance().configStore.GetInt("MaxRetries", 6);
        int retryCount = 1;

        while (!success)
        {
          if (retryCount > maxRetries)
          {
            break;
          }

          if (!(success = cloudFolder.Refresh()))
          {
            // The wait triples with each failed attempt: 900 ms after the first, 2700 ms after the
            // second, 8100 ms after the third. With the default of 6 retries, the sixth wait is
            // 218700 ms.
            Thread.Sleep((int)Math.Pow(3, retryCount) * 300);
          }

          retryCount++;
        }

        // A folder that still fails after all retries is dropped. Its files and subfolders are
        // left out of the totals.
        lock (pending)
        {
          if (success)
          {
            // After cancellation the refreshed contents are not counted, and no progress is reported
            // to a form that is closing.
            if (this.canceled)
            {
              --this.workerCount;
              return;
            }

            foreach (ICloudFile file in cloudFolder.Files)
            {
              fileCount++;
              size += file.Size;
            }

            foreach (var directory in cloudFolder.SubDirectories)
            {
              pending.Push(directory);
            }

            if (!canceled)
            {
              // The value -1 carries no meaning. The handler only reads the shared counters and
              // refreshes the text boxes.
              this.backgroundWorker1.ReportProgress(-1);
            }
          }
          --this.workerCount;
          // A finishing worker pulls more folders itself, because ProcessQueue stops once it reaches
          // 8 workers or the stack is empty. This keeps the walk going without help from the DoWork
          // thread. After cancellation no more workers are started.
          if (!this.canceled)
            this.ProcessQueue(pending);
        }
      });
    }

    /// <summary>
    ///  Fills all folders engaged in these queue maintained by a cloud folder.
    /// </summary>
    /// <param name="pending">
    ///  The pending cloud folders.
    /// </param>
    private void ProcessQueue(Stack<ICloudFolder> pending)
    {
      lock (pending)
      {
        // No more than 8 refresh workers are started at once. Folders whose files are already
        // loaded are counted inline and don't use a worker slot, so this loop can drain many of
        // them in one pass.
        while (this.workerCount < 8)
        {
          if (pending.Count <= 0)
          {
            break;
          }

          ICloudFolder currentFolder = pending.Pop();

          //Get how many folders we found just for the show
          ++directoryCount;
          //Count the files in the folder and add up their sizes (a folder a transfer has marked stale is read again)
          if (!currentFolder.RefreshNeeded())
          {
            foreach (ICloudFile file in currentFolder.Files)
            {
              ++fileCount;
              size += file.Size;
            }

            //Retrieve all subdirectories in the folder and
            //add them to the stack.
            foreach (var folder in currentFolder.SubDirectories)
            {
              // This re-enters the lock the thread already holds, which Monitor allows on the same
              // thread.
              lock (pending)
              {
                pending.Push(folder);
              }
            }

            if (!canceled)
            {
              this.backgroundWorker1.ReportProgress(-1);
            }
          }
          else
          {
            RefreshCloudFolder(currentFolder, pending);
          }
        }
      }
    }

    /// <summary>
    ///  Handles the ProgressChanged event of the backgroundWorker1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    ///  The <see cref="ProgressChangedEventArgs"/> instance containing the event data.
    /// </param>
    private void BackgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // ProgressChanged is raised on the UI thread. Reports can still arrive after cancel, so the
      // flag keeps the text from changing while the form closes.
      if (!this.canceled)
      {
        this.textBoxSize.Text = AppInfo.FormatSize(this.size) + " (" + this.size.ToString() + " bytes)";
        // The counts are read as they stand at this moment, so they keep growing until the walk
        // ends.
        this.textBoxContains.Text = this.fileCount.ToString() + " " + Localization2.Localizer.GetInstance().Translate("FILES") + ", " + this.directoryCount.ToString() + " " + Localization2.Localizer.GetInstance().Translate("FOLDERS");
      }
    }

    /// <summary>
    ///  Handles the Click event of the buttonOK control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ButtonOK_Click(object sender, EventArgs e)
    {
      // The flag is set first so that workers and pending progress reports stop touching the form
      // before it closes.
      this.canceled = true;
      this.backgroundWorker1.CancelAsync();

      // An empty name or an unchanged name skips the rename. The rename happens only when a parent
      // folder is found.
      if (this.textBoxFileName.Text.Length > 0 && this.textBoxFileName.Text != this.cloudFolder.Name)
      {
        var accountFolder = AirExplorer.Core.Kernel.Instance.GetManager(this.cloudFolder);
        if (accountFolder != null)
        {
          this.cloudFolder.Rename(this.textBoxFileName.Text);
        }
      }
      this.Close();
    }

    /// <summary>
    ///  Handles the RunWorkerCompleted event of the backgroundWorker1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    ///  The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.
    /// </param>
    private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Hides both loading images once the walk ends. This also runs after cancellation, so they
      // are not a sign that the totals are complete.
      this.pictureBox1.Visible = false;
      this.pictureBox2.Visible = false;
    }

    /// <summary>
    ///  Handles the FormClosing event of the FormFolderProperties control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    ///  The <see cref="FormClosingEventArgs"/> instance containing the event data.
    /// </param>
    private void FormFolderProperties_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Closing by any route, including the title bar, stops the walk. Without this, workers would
      // keep running and reporting to a disposed form.
      this.canceled = true;
      this.backgroundWorker1.CancelAsync();
    }

    /// <summary>
    ///  Handles the Click event of the buttonCancel control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ButtonCancel_Click(object sender, EventArgs e)
    {
      this.canceled = true;
      this.backgroundWorker1.CancelAsync();
      Close();
    }

    /// <summary>
    ///  Creates and lays out the controls of the form.
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonOK = new Button();
      this.tabPage1 = new TabPage();
      this.flowLayoutPanel1 = new FlowLayoutPanel();
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.pictureBoxIcon = new PictureBox();
      this.textBoxFileName = new TextBox();
      this.label1 = new Label();
      this.tableLayoutPanel3 = new TableLayoutPanel();
      this.textBoxType = new TextBox();
      this.labelContains = new Label();
      this.labelType = new Label();
      this.labelSize = new Label();
      this.textBoxContains = new TextBox();
      this.pictureBox2 = new PictureBox();
      this.pictureBox1 = new PictureBox();
      this.textBoxLocation = new TextBox();
      this.labelLocation = new Label();
      this.textBoxSize = new TextBox();
      this.label3 = new Label();
      this.tableLayoutPanel4 = new TableLayoutPanel();
      this.textBoxCreated = new TextBox();
      this.labelCreated = new Label();
      this.tabControl1 = new TabControl();
      this.backgroundWorker1 = new BackgroundWorker();
      this.buttonCancel = new Button();
      this.labelCloud = new Label();
      this.textBoxCloud = new TextBox();
      this.labelAccount = new Label();
      this.textBoxAccount = new TextBox();
      this.tabPage1.SuspendLayout();
      this.flowLayoutPanel1.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      ((ISupportInitialize)this.pictureBoxIcon).BeginInit();
      this.tableLayoutPanel3.SuspendLayout();
      ((ISupportInitialize)this.pictureBox2).BeginInit();
      ((ISupportInitialize)this.pictureBox1).BeginInit();
      this.tableLayoutPanel4.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.SuspendLayout();

      // buttonOK
      this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonOK.Location = new Point(211, 446);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new Size(75, 23);
      this.buttonOK.TabIndex = 2;
      this.buttonOK.Text = "button1";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new EventHandler(this.ButtonOK_Click);

      // tabPage1
      this.tabPage1.Controls.Add(this.flowLayoutPanel1);
      this.tabPage1.Location = new Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new Padding(3);
      this.tabPage1.Size = new Size(360, 411);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "General";
      this.tabPage1.UseVisualStyleBackColor = true;

      // flowLayoutPanel1
      this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel1);
      this.flowLayoutPanel1.Controls.Add(this.label1);
      this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel3);
      this.flowLayoutPanel1.Controls.Add(this.label3);
      this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel4);
      this.flowLayoutPanel1.Dock = DockStyle.Fill;
      this.flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
      this.flowLayoutPanel1.Location = new Point(3, 3);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new Size(354, 405);
      this.flowLayoutPanel1.TabIndex = 0;

      // tableLayoutPanel1
      this.tableLayoutPanel1.AutoSize = true;
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
      this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel1.Controls.Add(this.pictureBoxIcon, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.textBoxFileName, 1, 0);
      this.tableLayoutPanel1.Location = new Point(3, 3);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 1;
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      this.tableLayoutPanel1.Size = new Size(348, 54);
      this.tableLayoutPanel1.TabIndex = 0;

      // pictureBoxIcon
      this.pictureBoxIcon.Location = new Point(3, 3);
      this.pictureBoxIcon.Name = "pictureBoxIcon";
      this.pictureBoxIcon.Size = new Size(48, 48);
      this.pictureBoxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
      this.pictureBoxIcon.TabIndex = 0;
      this.pictureBoxIcon.TabStop = false;

      // textBoxFileName
      this.textBoxFileName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.textBoxFileName.Location = new Point(57, 15);
      this.textBoxFileName.Margin = new Padding(3, 15, 3, 3);
      this.textBoxFileName.Name = "textBoxFileName";
      this.textBoxFileName.Size = new Size(288, 20);
      this.textBoxFileName.TabIndex = 1;

      // label1
      this.label1.BorderStyle = BorderStyle.Fixed3D;
      this.label1.Location = new Point(7, 70);
      this.label1.Margin = new Padding(7, 10, 3, 10);
      this.label1.Name = "label1";
      this.label1.Size = new Size(343, 1);
      this.label1.TabIndex = 4;

      // tableLayoutPanel3
      this.tableLayoutPanel3.AutoSize = true;
      this.tableLayoutPanel3.ColumnCount = 3;
      this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
      this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
      this.tableLayoutPanel3.Controls.Add(this.labelAccount, 0, 5);
      this.tableLayoutPanel3.Controls.Add(this.textBoxType, 1, 0);
      this.tableLayoutPanel3.Controls.Add(this.labelContains, 0, 3);
      this.tableLayoutPanel3.Controls.Add(this.labelType, 0, 0);
      this.tableLayoutPanel3.Controls.Add(this.labelSize, 0, 2);
      this.tableLayoutPanel3.Controls.Add(this.textBoxContains, 1, 3);
      this.tableLayoutPanel3.Controls.Add(this.pictureBox2, 2, 2);
      this.tableLayoutPanel3.Controls.Add(this.pictureBox1, 2, 3);
      this.tableLayoutPanel3.Controls.Add(this.textBoxLocation, 1, 1);
      this.tableLayoutPanel3.Controls.Add(this.labelLocation, 0, 1);
      this.tableLayoutPanel3.Controls.Add(this.textBoxSize, 1, 2);
      this.tableLayoutPanel3.Controls.Add(this.labelCloud, 0, 4);
      this.tableLayoutPanel3.Controls.Add(this.textBoxCloud, 1, 4);
      this.tableLayoutPanel3.Controls.Add(this.textBoxAccount, 1, 5);
      this.tableLayoutPanel3.Location = new Point(3, 84);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      this.tableLayoutPanel3.RowCount = 6;
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      this.tableLayoutPanel3.Size = new Size(348, 119);
      this.tableLayoutPanel3.TabIndex = 2;

      // textBoxType
      this.textBoxType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.textBoxType.BorderStyle = BorderStyle.None;
      this.tableLayoutPanel3.SetColumnSpan(this.textBoxType, 2);
      this.textBoxType.Location = new Point(71, 3);
      this.textBoxType.Name = "textBoxType";
      this.textBoxType.ReadOnly = true;
      this.textBoxType.Size = new Size(273, 13);
      this.textBoxType.TabIndex = 1;

      // labelContains
      this.labelContains.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelContains.AutoSize = true;
      this.labelContains.Location = new Point(3, 59);
      this.labelContains.Name = "labelContains";
      this.labelContains.Size = new Size(51, 20);
      this.labelContains.TabIndex = 3;
      this.labelContains.Text = "Contains:";
      this.labelContains.TextAlign = ContentAlignment.MiddleLeft;

      // labelType
      this.labelType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelType.AutoSize = true;
      this.labelType.Location = new Point(3, 0);
      this.labelType.Name = "labelType";
      this.labelType.Size = new Size(62, 20);
      this.labelType.TabIndex = 2;
      this.labelType.Text = "Type of file:";
      this.labelType.TextAlign = ContentAlignment.MiddleLeft;

      // labelSize
      this.labelSize.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelSize.AutoSize = true;
      this.labelSize.Location = new Point(3, 39);
      this.labelSize.Name = "labelSize";
      this.labelSize.Size = new Size(30, 20);
      this.labelSize.TabIndex = 3;
      this.labelSize.Text = "Size:";
      this.labelSize.TextAlign = ContentAlignment.MiddleLeft;

      // textBoxContains
      this.textBoxContains.BorderStyle = BorderStyle.None;
      this.textBoxContains.Location = new Point(71, 62);
      this.textBoxContains.Name = "textBoxContains";
      this.textBoxContains.ReadOnly = true;
      this.textBoxContains.Size = new Size(249, 13);
      this.textBoxContains.TabIndex = 4;

      // pictureBox2
      this.pictureBox2.Image = CloudClient.Properties.Resources.Loading;
      this.pictureBox2.Location = new Point(323, 39);
      this.pictureBox2.Margin = new Padding(0);
      this.pictureBox2.Name = "pictureBox2";
      this.pictureBox2.Size = new Size(16, 16);
      this.pictureBox2.SizeMode = PictureBoxSizeMode.AutoSize;
      this.pictureBox2.TabIndex = 8;
      this.pictureBox2.TabStop = false;

      // pictureBox1
      this.pictureBox1.Image = CloudClient.Properties.Resources.Loading;
      this.pictureBox1.Location = new Point(323, 59);
      this.pictureBox1.Margin = new Padding(0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new Size(16, 16);
      this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
      this.pictureBox1.TabIndex = 7;
      this.pictureBox1.TabStop = false;

      // textBoxLocation
      this.textBoxLocation.BorderStyle = BorderStyle.None;
      this.tableLayoutPanel3.SetColumnSpan(this.textBoxLocation, 2);
      this.textBoxLocation.Location = new Point(71, 23);
      this.textBoxLocation.Name = "textBoxLocation";
      this.textBoxLocation.ReadOnly = true;
      this.textBoxLocation.Size = new Size(273, 13);
      this.textBoxLocation.TabIndex = 1;

      // labelLocation
      this.labelLocation.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelLocation.AutoSize = true;
      this.labelLocation.Location = new Point(3, 20);
      this.labelLocation.Name = "labelLocation";
      this.labelLocation.Size = new Size(51, 19);
      this.labelLocation.TabIndex = 2;
      this.labelLocation.Text = "Location:";
      this.labelLocation.TextAlign = ContentAlignment.MiddleLeft;

      // textBoxSize
      this.textBoxSize.BorderStyle = BorderStyle.None;
      this.textBoxSize.Location = new Point(71, 42);
      this.textBoxSize.Name = "textBoxSize";
      this.textBoxSize.ReadOnly = true;
      this.textBoxSize.Size = new Size(249, 13);
      this.textBoxSize.TabIndex = 4;

      // label3
      this.label3.BorderStyle = BorderStyle.Fixed3D;
      this.label3.Location = new Point(7, 216);
      this.label3.Margin = new Padding(7, 10, 3, 10);
      this.label3.Name = "label3";
      this.label3.Size = new Size(343, 1);
      this.label3.TabIndex = 6;

      // tableLayoutPanel4
      this.tableLayoutPanel4.AutoSize = true;
      this.tableLayoutPanel4.ColumnCount = 2;
      this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
      this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel4.Controls.Add(this.textBoxCreated, 1, 0);
      this.tableLayoutPanel4.Controls.Add(this.labelCreated, 0, 0);
      this.tableLayoutPanel4.Location = new Point(3, 230);
      this.tableLayoutPanel4.Name = "tableLayoutPanel4";
      this.tableLayoutPanel4.RowCount = 1;
      this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      this.tableLayoutPanel4.Size = new Size(332, 19);
      this.tableLayoutPanel4.TabIndex = 3;

      // textBoxCreated
      this.textBoxCreated.BorderStyle = BorderStyle.None;
      this.textBoxCreated.Location = new Point(56, 3);
      this.textBoxCreated.Name = "textBoxCreated";
      this.textBoxCreated.ReadOnly = true;
      this.textBoxCreated.Size = new Size(273, 13);
      this.textBoxCreated.TabIndex = 1;

      // labelCreated
      this.labelCreated.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelCreated.AutoSize = true;
      this.labelCreated.Location = new Point(3, 0);
      this.labelCreated.Name = "labelCreated";
      this.labelCreated.Size = new Size(47, 19);
      this.labelCreated.TabIndex = 2;
      this.labelCreated.Text = "Created:";
      this.labelCreated.TextAlign = ContentAlignment.MiddleLeft;

      // tabControl1
      this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Location = new Point(3, 3);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new Size(368, 437);
      this.tabControl1.TabIndex = 3;

      // backgroundWorker1
      this.backgroundWorker1.WorkerReportsProgress = true;
      this.backgroundWorker1.WorkerSupportsCancellation = true;
      this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.BackgroundWorker1_DoWork);
      this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.BackgroundWorker1_ProgressChanged);
      this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker1_RunWorkerCompleted);

      // buttonCancel
      this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonCancel.Location = new Point(292, 446);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new Size(75, 23);
      this.buttonCancel.TabIndex = 4;
      this.buttonCancel.Text = "button1";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);

      // labelCloud
      this.labelCloud.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelCloud.AutoSize = true;
      this.labelCloud.Location = new Point(3, 79);
      this.labelCloud.Name = "labelCloud";
      this.labelCloud.Size = new Size(37, 20);
      this.labelCloud.TabIndex = 9;
      this.labelCloud.Text = "Cloud:";
      this.labelCloud.TextAlign = ContentAlignment.MiddleLeft;

      // textBoxCloud
      this.textBoxCloud.BorderStyle = BorderStyle.None;
      this.tableLayoutPanel3.SetColumnSpan(this.textBoxCloud, 2);
      this.textBoxCloud.Location = new Point(71, 82);
      this.textBoxCloud.Name = "textBoxCloud";
      this.textBoxCloud.ReadOnly = true;
      this.textBoxCloud.Size = new Size(273, 13);
      this.textBoxCloud.TabIndex = 10;

      // labelAccount
      this.labelAccount.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.labelAccount.AutoSize = true;
      this.labelAccount.Location = new Point(3, 99);
      this.labelAccount.Name = "labelAccount";
      this.labelAccount.Size = new Size(50, 20);
      this.labelAccount.TabIndex = 11;
      this.labelAccount.Text = "Account:";
      this.labelAccount.TextAlign = ContentAlignment.MiddleLeft;

      // textBoxAccount
      this.textBoxAccount.BorderStyle = BorderStyle.None;
      this.tableLayoutPanel3.SetColumnSpan(this.textBoxAccount, 2);
      this.textBoxAccount.Location = new Point(71, 102);
      this.textBoxAccount.Name = "textBoxAccount";
      this.textBoxAccount.ReadOnly = true;
      this.textBoxAccount.Size = new Size(273, 13);
      this.textBoxAccount.TabIndex = 12;

      // FormFolderProperties
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(374, 473);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.tabControl1);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormFolderProperties";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Properties";
      this.FormClosing += new FormClosingEventHandler(this.FormFolderProperties_FormClosing);
      this.tabPage1.ResumeLayout(false);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      ((ISupportInitialize)this.pictureBoxIcon).EndInit();
      this.tableLayoutPanel3.ResumeLayout(false);
      this.tableLayoutPanel3.PerformLayout();
      ((ISupportInitialize)this.pictureBox2).EndInit();
      ((ISupportInitialize)this.pictureBox1).EndInit();
      this.tableLayoutPanel4.ResumeLayout(false);
      this.tableLayoutPanel4.PerformLayout();
      this.tabControl1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
