/*
 * Lists the Windows Task Scheduler tasks found under the application's task folder and lets the
 * user add, edit, delete, run and stop them. Every action ends with RefreshTasks, which rebuilds
 * the whole list from TaskService and stores each Task in its item's Tag. The handlers read the
 * tasks back from the selected items' Tags. Creating and editing go through FormTaskEditor wrapped
 * around a ScheduledTask, and SelectTask lets other code open the editor on a prepared task.
 * Scheduler errors are swallowed per task, so one failing task does not stop the others.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Renci.Common;
using Localization2;
using Controls;

#endregion

namespace Renci.Consumers
{
    public class FormSchedule : Form
    {
        private IContainer components;
        private ToolStrip toolStrip;
        private ExplorerListView listViewTasks;
        private ColumnHeader columnName;
        private ColumnHeader columnStatus;
        private ColumnHeader columnSchedule;
        private ColumnHeader columnNextRun;
        private ColumnHeader columnLastRun;
        private ToolStripButton buttonAdd;
        private ToolStripButton buttonRefresh;
        private ContextMenuStrip contextMenuTasks;
        private ToolStripMenuItem menuRunNow;
        private ToolStripMenuItem menuEdit;
        private ToolStripMenuItem menuDelete;
        private ImageList imageListTasks;
        private ToolStripMenuItem menuStop;

        public FormSchedule()
        {
            InitializeComponent();
            ImageLoader.PrepareToolStrip(toolStrip);

            // Placed after PrepareToolStrip, so the list starts 5 pixels below the toolstrip at
            // whatever height it ends up.
            listViewTasks.Top = toolStrip.Bottom + 5;
            buttonAdd.Image = ImageLoader.LoadIcon("addschedule16x16.png", 16, this, buttonAdd.Image);
            buttonRefresh.Image = ImageLoader.LoadIcon("again16x16.png", 16, this, buttonRefresh.Image);
            ImageLoader.ScaleContextMenu(contextMenuTasks);

            menuRunNow.Image = ImageLoader.LoadIcon("continuar16x16.png", 16, this, menuRunNow.Image);
            menuEdit.Image = ImageLoader.LoadIcon("rename16x16.png", 16, this, menuEdit.Image);
            menuDelete.Image = ImageLoader.LoadIcon("borrar16x16.png", 16, this, menuDelete.Image);
            menuStop.Image = ImageLoader.LoadIcon("cancel16x16.png", 16, this, menuStop.Image);
            ImageLoader.ScaleImageList(imageListTasks, this);
            // The three images are added in a fixed order that CreateTaskItem relies on: index 0
            // for sync, 1 for transfer and 2 for zip upload.
            if (imageListTasks.Images.Count == 0)
            {
                imageListTasks.Images.Add(ImageLoader.LoadIcon("sinchronize16x16.png", 16, this, null));
                imageListTasks.Images.Add(ImageLoader.LoadIcon("transfer16x16.png", 16, this, null));
                imageListTasks.Images.Add(ImageLoader.LoadIcon("upzip16x16.png", 16, this, null));
            }

            toolStrip.BackColor = Color.Transparent;
            BackColor = Color.White;
            // Uses the same key as Disconnect, which saves the layout; the two must stay equal for
            // the column order to come back.
            listViewTasks.RestoreColumnOrder("ScheduledTasksList");
            ApplyTranslations();
            // The images above created the handle as a top-level window, which Mono keeps shown
            // once the main window embeds this view; it is made again when the view is placed.
            DestroyHandle();
        }

        public void Disconnect()
        {
            listViewTasks.SaveColumnLayout("ScheduledTasksList");
        }
        private void ApplyTranslations()
        {
            columnName.Text = Localizer.GetInstance().Translate("NAME");
            columnStatus.Text = Localizer.GetInstance().Translate("STATUS");
            columnNextRun.Text = Localizer.GetInstance().Translate("NEXTEXECUTION");
            columnLastRun.Text = Localizer.GetInstance().Translate("LASTEXECUTION");
            columnSchedule.Text = Localizer.GetInstance().Translate("SCHEDULE");
            buttonRefresh.Text = Localizer.GetInstance().Translate("REFRESH");
            buttonAdd.Text = Localizer.GetInstance().Translate("NEWTASK");
            menuDelete.Text = Localizer.GetInstance().Translate("DELETE");
            menuEdit.Text = Localizer.GetInstance().Translate("EDIT");
            menuRunNow.Text = Localizer.GetInstance().Translate("RUNNOW");
            menuStop.Text = Localizer.GetInstance().Translate("STOP");
        }

        private ListViewItem CreateTaskItem(Task task)
        {
            // Values follow the column order from InitializeComponent: name, state, first trigger,
            // next run, last run. An exception while building the item is caught in RefreshTasks
            // and skips just this task.
            var columns = new[]
            {
                task.Name, task.State.ToString(),
                task.Definition.Triggers[0]?.ToString(), ScheduledTask.FormatRunTime(task.NextRunTime), ScheduledTask.FormatRunTime(task.LastRunTime)
            };
            var item = new ListViewItem(columns);
            // The Task is kept in Tag, and every menu and double-click handler reads it back from
            // there.
            item.Tag = task;
            var definition = new ScheduledTask(task);

            // Sync maps to image 0, ZipUpload to 2, and every other operation to 1, the transfer
            // image.
            switch (definition.Operation)
            {
                case ScheduledTask.OperationTypes.Sync:
                    item.ImageIndex = 0;
                    break;
                case ScheduledTask.OperationTypes.ZipUpload:
                    item.ImageIndex = 2;
                    break;
                default:
                    item.ImageIndex = 1;
                    break;
            }

            return item;
        }

        private void RefreshTasks()
        {
            // BeginUpdate pairs with EndUpdate below, which sits outside the try so it runs even
            // when the query fails.
            listViewTasks.BeginUpdate();
            listViewTasks.Items.Clear();
            try
            {
                // Searches recursively (second argument true) and keeps only tasks whose folder
                // name equals the application's folder name. If the query throws, the list stays
                // empty.
                var tasks = TaskService.Instance.FindAllTasks(t => t.Folder.Name == AppInfo.GetAppFolderName(), true);
                foreach (var task in tasks)
                {
                    try
                    {
                        listViewTasks.Items.Add(CreateTaskItem(task));
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            listViewTasks.EndUpdate();
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            RefreshTasks();
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            // The dialog result is not checked; the list is rebuilt in any case to show whatever
            // was saved.
            using (var form = new FormTaskEditor(new ScheduledTask()))
            {
                form.ShowDialog();
            }

            RefreshTasks();
        }

        private void OnTasksMouseDoubleClick(object sender, MouseEventArgs e)
        {
            var hit = listViewTasks.HitTest(e.Location);
            // Only a double-click that lands on an item opens the editor; a click on empty space
            // is ignored.
            if (hit.Item != null)
            {
                var task = hit.Item.Tag as Task;
                EditTask(task);
            }
        }

        private void EditTask(Task task)
        {
            // Any exception from wrapping the task or from the editor shows the fixed English
            // message, and the list is refreshed either way.
            try
            {
                using (var form = new FormTaskEditor(new ScheduledTask(task)))
                {
                    form.ShowDialog();
                }
            }
            catch
            {
                MessageBox.Show("Error loading task: invalid definition");
            }

            RefreshTasks();
        }

        private void OnEditClick(object sender, EventArgs e)
        {
            if (listViewTasks.SelectedItems.Count > 0)
            {
                EditTask(listViewTasks.SelectedItems[0].Tag as Task);
            }
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewTasks.SelectedItems)
            {
                try
                {
                    var task = item.Tag as Task;
                    // The task is deleted by path below the root folder: with folder name F and
                    // task name T, the path is F\T. A failure skips only that item.
                    TaskService.Instance.RootFolder.DeleteTask(AppInfo.GetAppFolderName() + "\\" + task.Name, true);
                }
                catch
                {
                }
            }

            RefreshTasks();
        }

        private void OnRunNowClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewTasks.SelectedItems)
            {
                // Each selected task is started with no arguments, and an error on one does not
                // stop the rest.
                try
                {
                    (item.Tag as Task).Run(new string[0]);
                }
                catch
                {

                }
            }

            RefreshTasks();
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            RefreshTasks();
        }

        /// <summary>
        /// Opens the task editor on the given task (built from a transfer with ScheduledTask.From).
        /// It returns true only when the user confirms with OK; a null task or any error shows the
        /// scheduling error message and returns false.
        /// </summary>
        internal bool SelectTask(ScheduledTask taskDialog)
        {
            var flag = false;
            try
            {
                if (taskDialog != null)
                {
                    using (var form = new FormTaskEditor(taskDialog))
                    {
                        // Any result other than OK, including the user cancelling, leaves flag
                        // false and leads to the error message below.
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            flag = true;
                        }
                    }

                    // Refreshes only when a task was given, whatever the dialog result.
                    RefreshTasks();
                }
            }
            catch
            {
            }

            if (!flag)
            {
                MessageBox.Show(Localizer.GetInstance().Translate("ERRORSCHEDULED"));
            }

            return flag;
        }

        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With nothing selected the menu is cancelled; the loop below then finds no items, and
            // both entries end up disabled.
            if (listViewTasks.SelectedItems.Count == 0)
            {
                e.Cancel = true;
            }

            var flag = false;
            var flag2 = false;
            foreach (ListViewItem item in listViewTasks.SelectedItems)
            {
                try
                {
                    var task = item.Tag as Task;
                    // Stop is enabled if any selected task is running, and Run now if any is
                    // neither running nor disabled. For one running and one disabled task, Stop is
                    // on and Run now is off.
                    if (task.State == TaskState.Running)
                    {
                        flag = true;
                    }
                    else if (task.State != TaskState.Disabled)
                    {
                        flag2 = true;
                    }
                }
                catch
                {
                }
            }

            menuStop.Enabled = flag;
            menuRunNow.Enabled = flag2;
        }

        private void OnStopClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewTasks.SelectedItems)
            {
                try
                {
                    var task = item.Tag as Task;
                    // Tasks that are not running are skipped, so a mixed selection stops only the
                    // running ones.
                    if (task.State == TaskState.Running)
                    {
                        task.Stop();
                    }
                }
                catch
                {
                }
            }

            RefreshTasks();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The dark backgrounds and resource images set here are designer defaults. The constructor
        /// replaces the images through ImageLoader and sets the toolstrip and form colors again.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolStrip = new ToolStrip();
            buttonAdd = new ToolStripButton();
            buttonRefresh = new ToolStripButton();
            contextMenuTasks = new ContextMenuStrip(this.components);
            menuRunNow = new ToolStripMenuItem();
            menuEdit = new ToolStripMenuItem();
            menuDelete = new ToolStripMenuItem();
            imageListTasks = new ImageList(this.components);
            listViewTasks = new ExplorerListView(components);
            columnName = new ColumnHeader();
            columnStatus = new ColumnHeader();
            columnSchedule = new ColumnHeader();
            columnNextRun = new ColumnHeader();
            columnLastRun = new ColumnHeader();
            menuStop = new ToolStripMenuItem();
            toolStrip.SuspendLayout();
            contextMenuTasks.SuspendLayout();
            SuspendLayout();
            toolStrip.BackColor = Color.FromArgb(32, 32, 32);
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                buttonAdd, buttonRefresh
            });
            toolStrip.Location = new Point(0, 0);
            toolStrip.Name = "toolStrip1";
            toolStrip.Size = new Size(840, 25);
            toolStrip.TabIndex = 0;
            toolStrip.Text = "toolStrip1";
            buttonAdd.Image = CloudClient.Properties.Resources.addschedule16x16;
            buttonAdd.ImageTransparentColor = Color.Magenta;
            buttonAdd.Margin = new Padding(10, 1, 0, 2);
            buttonAdd.Name = "toolStripButtonAdd";
            buttonAdd.Size = new Size(74, 22);
            buttonAdd.Text = "Add Task";
            buttonAdd.Click += OnAddClick;
            buttonRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
            buttonRefresh.Image = CloudClient.Properties.Resources.again16x16;
            buttonRefresh.ImageTransparentColor = Color.Magenta;
            buttonRefresh.Name = "toolStripButtonRefresh";
            buttonRefresh.Size = new Size(23, 22);
            buttonRefresh.Text = "Refresh";
            buttonRefresh.Click += OnRefreshClick;
            contextMenuTasks.BackColor = Color.FromArgb(32, 32, 32);
            contextMenuTasks.Items.AddRange(new ToolStripItem[]
            {
                menuRunNow, menuStop, menuEdit, menuDelete
            });
            contextMenuTasks.Name = "contextMenuStripTasks";
            contextMenuTasks.Size = new Size(181, 114);
            contextMenuTasks.Opening += OnContextMenuOpening;
            menuRunNow.Image = CloudClient.Properties.Resources.continuar16x16;
            menuRunNow.Name = "runNowToolStripMenuItem";
            menuRunNow.Size = new Size(121, 22);
            menuRunNow.Text = "Run now";
            menuRunNow.Click += OnRunNowClick;
            menuEdit.Image = CloudClient.Properties.Resources.rename16x16;
            menuEdit.Name = "editToolStripMenuItem";
            menuEdit.Size = new Size(121, 22);
            menuEdit.Text = "Edit...";
            menuEdit.Click += OnEditClick;
            menuDelete.Image = CloudClient.Properties.Resources.borrar16x16;
            menuDelete.Name = "deleteToolStripMenuItem";
            menuDelete.Size = new Size(180, 22);
            menuDelete.Text = "Delete";
            menuDelete.Click += OnDeleteClick;
            imageListTasks.ColorDepth = ColorDepth.Depth32Bit;
            imageListTasks.ImageSize = new Size(16, 16);
            imageListTasks.TransparentColor = Color.Transparent;
            listViewTasks.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            listViewTasks.BorderStyle = BorderStyle.None;
            listViewTasks.Columns.AddRange(new[]
            {
                columnName, columnStatus, columnSchedule, columnNextRun, columnLastRun
            });
            listViewTasks.ContextMenuStrip = contextMenuTasks;
            listViewTasks.FullRowSelect = true;
            listViewTasks.HideSelection = false;
            listViewTasks.Location = new Point(12, 28);
            listViewTasks.Name = "listViewTasks";
            listViewTasks.Size = new Size(816, 435);
            listViewTasks.SmallImageList = imageListTasks;
            listViewTasks.TabIndex = 1;
            listViewTasks.UseCompatibleStateImageBehavior = false;
            listViewTasks.View = System.Windows.Forms.View.Details;
            listViewTasks.MouseDoubleClick += OnTasksMouseDoubleClick;
            columnName.Text = "Name";
            columnName.Width = 163;
            columnStatus.Text = "Status";
            columnStatus.Width = 82;
            columnSchedule.Text = "Schedule";
            columnSchedule.Width = 327;
            columnNextRun.Text = "Next run";
            columnNextRun.Width = 126;
            columnLastRun.Text = "Last Run";
            columnLastRun.Width = 127;
            menuStop.Image = CloudClient.Properties.Resources.cancel16x16;
            menuStop.Name = "stopToolStripMenuItem";
            menuStop.Size = new Size(180, 22);
            menuStop.Text = "Stop";
            menuStop.Click += OnStopClick;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(840, 464);
            Controls.Add(this.listViewTasks);
            Controls.Add(this.toolStrip);
            FormBorderStyle = FormBorderStyle.None;
            Name = "FormSchedule";
            Text = "FormSchedule";
            Load += OnFormLoad;
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            contextMenuTasks.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
