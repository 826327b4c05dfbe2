using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AirExplorer.Core;
using CloudClient;
using Localization2;

namespace FileTransfer
{
    /// <summary>
    /// The transfer queue under the panes, written from what the explorer window calls on it and
    /// the menu of the fuller queue view (Renci/Common/SetterObject, which stands on hubs no file
    /// holds): one row a task, in the queue's order; stop, resume, cancel (Delete), retry, clear
    /// completed or failed, move up (Ctrl +) and down (Ctrl -), schedule this task. (The other queue view,
    /// JMNPFMDJMBBKDNADFNMEAEAJDBDKDNKGFOMI, is a virtual list on obfuscated hubs no file holds.)
    /// </summary>
    internal class TasksPanel : UserControl
    {
        private readonly ListView listView;

        private bool stopped;

        public TasksPanel()
        {
            listView = new ListView();
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add(Localizer.GetInstance().Translate("NAME"), 260);
            listView.Columns.Add(Localizer.GetInstance().Translate("OPERATION"), 90);
            listView.Columns.Add(Localizer.GetInstance().Translate("STATE"), 90);
            listView.Columns.Add(Localizer.GetInstance().Translate("PROGRESS"), 70);
            listView.Columns.Add(Localizer.GetInstance().Translate("SIZE"), 90);
            listView.KeyDown += new KeyEventHandler(OnKeyDown);
            listView.ContextMenuStrip = new ContextMenuStrip();
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("STOP"), null, delegate { ForSelected(task => task.Stop()); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("RESUME"), null, delegate { ForSelected(task => task.Resume()); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("CANCEL"), null, delegate { ForSelected(Kernel.Instance.Tasks.Cancel); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("RETRY"), null, delegate { ForSelected(Kernel.Instance.Tasks.Retry); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("CLEARCOMPLETED"), null, delegate { Kernel.Instance.Tasks.ClearCompleted(); RefreshTasks(true); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("CLEARFAILED"), null, delegate { Kernel.Instance.Tasks.ClearFailed(); RefreshTasks(true); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("MOVEUP"), null, delegate { MoveSelected(MoveDirection.Up); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("MOVEDOWN"), null, delegate { MoveSelected(MoveDirection.Down); });
            // The window this queue is in opens the task editor on the one selected transfer.
            ToolStripItem schedule = listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("SCHEDULETHISTASK"), null, delegate { ((AppForms.MainForm)TopLevelControl).OnTaskScheduleChanged(Renci.Consumers.ScheduledTask.From(GetSelectedTasks()[0])); });
            listView.ContextMenuStrip.Opening += delegate { schedule.Enabled = listView.SelectedItems.Count == 1; };
            Controls.Add(listView);
        }

        public List<CloudTask> GetSelectedTasks()
        {
            List<CloudTask> tasks = new List<CloudTask>();
            foreach (ListViewItem item in listView.SelectedItems)
            {
                tasks.Add((CloudTask)item.Tag);
            }
            return tasks;
        }

        /// <summary>
        /// Shows the queue again; the rows keep their selection.
        /// </summary>
        public void RefreshTasks(bool full)
        {
            if (stopped)
            {
                return;
            }
            List<CloudTask> selected = GetSelectedTasks();
            List<CloudTask> tasks = Kernel.Instance.Tasks.GetList();
            listView.BeginUpdate();
            listView.Items.Clear();
            lock (tasks)
            {
                foreach (CloudTask task in tasks)
                {
                    listView.Items.Add(new ListViewItem(new string[] { Path.GetFileName((task.Source ?? "").TrimEnd('/', '\\')), task.Operation.ToString(), task.State.ToString(), task.Progress + "%", AppInfo.FormatSize(task.Size) }) { Tag = task, Selected = selected.Contains(task) });
                }
            }
            listView.EndUpdate();
            // The lower pane of the window's split shows while the queue holds tasks (as the
            // queue view JMNPFMDJMBBKDNADFNMEAEAJDBDKDNKGFOMI does).
            ((SplitContainer)Parent.Parent).Panel2Collapsed = listView.Items.Count <= 0;
        }

        /// <summary>The window closes: the list is no longer shown again.</summary>
        public void StopTasks()
        {
            stopped = true;
        }

        /// <summary>
        /// Moving up goes top to bottom and moving down bottom to top, so neighbouring selected
        /// tasks keep their order.
        /// </summary>
        public void MoveSelected(MoveDirection direction)
        {
            List<CloudTask> tasks = GetSelectedTasks();
            if (direction == MoveDirection.Down)
            {
                tasks.Reverse();
            }
            foreach (CloudTask task in tasks)
            {
                Kernel.Instance.Tasks.Move(task, direction);
            }
            RefreshTasks(true);
        }

        private void ForSelected(Action<CloudTask> action)
        {
            foreach (CloudTask task in GetSelectedTasks())
            {
                action(task);
            }
            RefreshTasks(true);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Delete)
            {
                ForSelected(Kernel.Instance.Tasks.Cancel);
            }
            else if (e.KeyData == (Keys.Control | Keys.Add))
            {
                MoveSelected(MoveDirection.Up);
                e.Handled = true;
            }
            else if (e.KeyData == (Keys.Control | Keys.Subtract))
            {
                MoveSelected(MoveDirection.Down);
                e.Handled = true;
            }
        }
    }
}
