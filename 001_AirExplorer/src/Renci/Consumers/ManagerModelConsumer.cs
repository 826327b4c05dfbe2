#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Services;
using Microsoft.Win32.TaskScheduler;
using Renci.Common;
using Renci.Writers;

#endregion

namespace Renci.Consumers
{
    /// <summary>
    /// Lists the scheduled tasks in the app's own Task Scheduler folder and lets the user add,
    /// edit, run, stop or delete them.
    /// </summary>
    public class ManagerModelConsumer : Form
    {
        private IContainer components;
        private ToolStrip toolStrip;
        private CollectionDatabase listViewTasks;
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

        public ManagerModelConsumer()
        {
            InitializeComponent();
            // The toolbar is set up before the list is placed, because the list's Top is taken
            // from toolStrip.Bottom.
            FacadeIdentifier.PopStub(toolStrip, 32);
            RuleStrategy.IncludeStatus(toolStrip);

            listViewTasks.Top = toolStrip.Bottom + 5;
            buttonAdd.Image = RuleStrategy.InsertStatus("addschedule16x16.png", 16, this, buttonAdd.Image);
            buttonRefresh.Image = RuleStrategy.InsertStatus("again16x16.png", 16, this, buttonRefresh.Image);
            RuleStrategy.PrintStatus(contextMenuTasks);

            menuRunNow.Image = RuleStrategy.InsertStatus("continuar16x16.png", 16, this, menuRunNow.Image);
            menuEdit.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, menuEdit.Image);
            menuDelete.Image = RuleStrategy.InsertStatus("borrar16x16.png", 16, this, menuDelete.Image);
            menuStop.Image = RuleStrategy.InsertStatus("cancel16x16.png", 16, this, menuStop.Image);
            RuleStrategy.InitStatus(imageListTasks, this);
            RuleStrategy.PopStatus(listViewTasks);
            // The three images are added only if InitStatus left the list empty. Their order must
            // match the ImageIndex values in CreateTaskItem: 0 sync, 1 transfer, 2 zip upload.
            if (imageListTasks.Images.Count == 0)
            {
                imageListTasks.Images.Add(RuleStrategy.InsertStatus("sinchronize16x16.png", 16, this, null));
                imageListTasks.Images.Add(RuleStrategy.InsertStatus("transfer16x16.png", 16, this, null));
                imageListTasks.Images.Add(RuleStrategy.InsertStatus("upzip16x16.png", 16, this, null));
            }

            toolStrip.BackColor = Color.Transparent;
            BackColor = Color.White;
            listViewTasks.MoveParser("ScheduledTasksList");
            ApplyTranslations();
        }

        public void CompareException()
        {
            listViewTasks.ViewParser("ScheduledTasksList");
        }
        private void ApplyTranslations()
        {
            columnName.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
            columnStatus.Text = RuleListenerFilter.MoveTest().InterruptTest("STATUS");
            columnNextRun.Text = RuleListenerFilter.MoveTest().InterruptTest("NEXTEXECUTION");
            columnLastRun.Text = RuleListenerFilter.MoveTest().InterruptTest("LASTEXECUTION");
            columnSchedule.Text = RuleListenerFilter.MoveTest().InterruptTest("SCHEDULE");
            buttonRefresh.Text = RuleListenerFilter.MoveTest().InterruptTest("REFRESH");
            buttonAdd.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWTASK");
            menuDelete.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETE");
            menuEdit.Text = RuleListenerFilter.MoveTest().InterruptTest("EDIT");
            menuRunNow.Text = RuleListenerFilter.MoveTest().InterruptTest("RUNNOW");
            menuStop.Text = RuleListenerFilter.MoveTest().InterruptTest("STOP");
        }

        /// <summary>
        /// Builds one row per task, with the task kept in Tag so later menu actions can reach it.
        /// Triggers[0] throws when a task has no trigger; RefreshTasks catches that and leaves the
        /// row out.
        /// </summary>
        private ListViewItem CreateTaskItem(PrinterAttributeService task)
        {
            var columns = new[]
            {
                task.Name, FacadeIdentifier.SelectStub(task.CloneProc),
                task.ConcatModel().Triggers[0]?.ToString(), TestsModelConsumer.FindCreator(task.PrintModel()), TestsModelConsumer.FindCreator(task.LogoutModel())
            };
            var item = new ListViewItem(columns);
            item.Tag = task;
            var definition = new TestsModelConsumer(task);

            switch (definition.Operation)
            {
                case TestsModelConsumer.OperationTypes.Sync:
                    item.ImageIndex = 0;
                    break;
                case TestsModelConsumer.OperationTypes.ZipUpload:
                    item.ImageIndex = 2;
                    break;
                // Any operation that is neither Sync nor ZipUpload gets the transfer icon.
                default:
                    item.ImageIndex = 1;
                    break;
            }

            return item;
        }

        /// <summary>
        /// Reloads the list from the scheduler. A task that fails to load is skipped, and a failure
        /// to enumerate leaves the list empty.
        /// </summary>
        private void RefreshTasks()
        {
            listViewTasks.BeginUpdate();
            listViewTasks.Items.Clear();
            try
            {
                // Only tasks whose folder name matches the app's folder name are listed.
                var tasks = InfoCandidateComp.CollectListener().AwakeListener(t => t.Folder.Name == FacadeIdentifier.CreateStub(), true);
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

            // EndUpdate sits outside the try, so it runs even when loading throws and the list is
            // always repainted.
            listViewTasks.EndUpdate();
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            RefreshTasks();
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            using (var form = new ProcessModelConsumer(new TestsModelConsumer()))
            {
                form.ShowDialog();
            }

            RefreshTasks();
        }

        private void OnTasksMouseDoubleClick(object sender, MouseEventArgs e)
        {
            var hit = listViewTasks.HitTest(e.Location);
            if (hit.Item != null)
            {
                var task = hit.Item.Tag as PrinterAttributeService;
                EditTask(task);
            }
        }

        private void EditTask(PrinterAttributeService task)
        {
            try
            {
                using (var form = new ProcessModelConsumer(new TestsModelConsumer(task)))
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
                EditTask(listViewTasks.SelectedItems[0].Tag as PrinterAttributeService);
            }
        }

        /// <summary>
        /// Each selected task is deleted by its folder-qualified path. A failure on one task is
        /// ignored and the loop moves on.
        /// </summary>
        private void OnDeleteClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewTasks.SelectedItems)
            {
                try
                {
                    var task = item.Tag as PrinterAttributeService;
                    // The path has to be built the same way as the folder filter in RefreshTasks,
                    // or the task will not be found.
                    InfoCandidateComp.CollectListener().ConcatError.FlushExpression(FacadeIdentifier.CreateStub() + "\\" + task.Name, true);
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
                try
                {
                    (item.Tag as PrinterAttributeService).InterruptObserver(new string[0]);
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
        /// Opens the task editor for a definition built from key. It returns true only when the
        /// user confirms with OK; a null definition or any error shows the scheduling error message
        /// and returns false.
        /// </summary>
        internal bool UpdateException(InitializerBaseExpression key)
        {
            var flag = false;
            try
            {
                var taskDialog = TestsModelConsumer.From(key);
                if (taskDialog != null)
                {
                    using (var form = new ProcessModelConsumer(taskDialog))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            flag = true;
                        }
                    }

                    RefreshTasks();
                }
            }
            catch
            {
            }

            if (!flag)
            {
                MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ERRORSCHEDULED"));
            }

            return flag;
        }

        /// <summary>
        /// Stop is enabled only if at least one selected task is running. Run now is enabled only
        /// if at least one selected task is neither running nor disabled.
        /// </summary>
        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With nothing selected the menu is cancelled; the loop then finds no items, so both
            // entries end up disabled.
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
                    var task = item.Tag as PrinterAttributeService;
                    if (task.CloneProc == TaskState.Running)
                    {
                        flag = true;
                    }
                    else if (task.CloneProc != TaskState.Disabled)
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
                    var task = item.Tag as PrinterAttributeService;
                    // Only running tasks are stopped, so selecting a mix of tasks is allowed.
                    if (task.CloneProc == TaskState.Running)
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

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ManagerModelConsumer));
            toolStrip = new ToolStrip();
            buttonAdd = new ToolStripButton();
            buttonRefresh = new ToolStripButton();
            contextMenuTasks = new ContextMenuStrip(this.components);
            menuRunNow = new ToolStripMenuItem();
            menuEdit = new ToolStripMenuItem();
            menuDelete = new ToolStripMenuItem();
            imageListTasks = new ImageList(this.components);
            listViewTasks = new CollectionDatabase(components);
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
            menuDelete.Image = (Image)resources.GetObject("deleteToolStripMenuItem.Image");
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
