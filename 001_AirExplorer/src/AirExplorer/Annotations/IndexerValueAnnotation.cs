/*
 * Shows a fixed dialog that tracks a transfer into a local file and finishes that file when the
 * transfer ends. LoginState picks the target path, either the one given or a name under a temp
 * subfolder. It registers RestartState for progress and QueryState for completion on the
 * StatusPredicate, then starts the work writing into a fresh '.part' stream. RestartState drives
 * the bar and label on the UI thread. QueryState closes the stream, then moves the '.part' file
 * over the target on success or deletes it otherwise.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Renci.Instances;
using AirExplorer.Roles;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Composer;
using AirExplorer.Filter;

namespace AirExplorer.Annotations
{

    internal class IndexerValueAnnotation : Form
    {
        private StatusPredicate collectionSystem;
        /// <summary>
        /// Final target path; the data being received is kept beside it under the same name with a
        /// '.part' suffix.
        /// </summary>
        private string _SchemaSystem;
        /// <summary>
        /// Stream over the '.part' file, open from LoginState until QueryState closes it;
        /// FileShare.Read lets other readers open the file meanwhile.
        /// </summary>
        FileStream _StrategySystem;
        /// <summary>
        /// True when LoginState got no path, so the file sits in the temp folder and is passed to
        /// CheckParser once complete.
        /// </summary>
        private bool m_PredicateSystem;
        private ClassClassComp m_CodeSystem;
        private IContainer components = null;
        private Label m_SystemSystem;
        private ProgressBar m_RequestSystem;
        private Label clientSystem;
        private Button m_ImporterSystem;

        public IndexerValueAnnotation()
        {
            InitializeComponent();
            this.Text = RuleListenerFilter.MoveTest().InterruptTest("OPEN");
            m_ImporterSystem.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");

        }

        /// <summary>
        /// Returns false if the '.part' file cannot be opened, after queuing an error box, or if
        /// ViewBatchCreator throws; otherwise it returns ViewBatchCreator's own result.
        /// </summary>
        public bool LoginState(StatusPredicate first, ClassClassComp cust,string res = null)
        {
            m_CodeSystem = cust;
            m_PredicateSystem = res == null;
            collectionSystem = first;
            m_SystemSystem.Text = m_CodeSystem.Name + " version: " + m_CodeSystem.Date.ToLocalTime().ToString();
            if (res != null) _SchemaSystem = res;
            else
            {
                // With no path given, builds a subfolder of the system temp path named from
                // CreateStub plus "Temp", and names the file after m_CodeSystem.Name.
                string tem = Path.Combine(Path.GetTempPath(), FacadeIdentifier.CreateStub() + "Temp");
                if (!Directory.Exists(tem)) Directory.CreateDirectory(tem);
                _SchemaSystem = Path.Combine(tem, m_CodeSystem.Name);
            }
            collectionSystem.GetMock(new DecoratorObject(RestartState));
            collectionSystem.DeleteMock(new AsyncCompletedEventHandler(QueryState));
            try
            {
                // A leftover '.part' file may be read-only, so the flag is cleared first to let
                // File.Delete succeed; OpenOrCreate would otherwise reopen the old bytes.
                if (File.Exists(_SchemaSystem + ".part"))
                {
                    FileInfo fi = new FileInfo(_SchemaSystem + ".part");
                    fi.IsReadOnly = false;
                    File.Delete(_SchemaSystem + ".part");
                }
                _StrategySystem = new FileStream(_SchemaSystem + ".part", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception ffs)
            {
                // BeginInvoke queues the message box so the method can return false at once; the
                // inner catch swallows failures such as the form having no handle yet.
                try { this.BeginInvoke((MethodInvoker) delegate { MessageBox.Show("Error opening file: " + ffs.Message); }); }
                catch
                {
                }
                return false;
            }
            try
            {
                return collectionSystem.ViewBatchCreator(_StrategySystem, 0);
            }
            catch { return false; }
        }
        /// <summary>
        /// Delegates built from the same target and method compare equal, so the ones passed to
        /// ForgotMock and MoveMock match those given in LoginState.
        /// </summary>
        void QueryState(object sender, AsyncCompletedEventArgs e)
        {
            collectionSystem.ForgotMock(new DecoratorObject(RestartState));
            collectionSystem.MoveMock(new AsyncCompletedEventHandler(QueryState));
            try
            {
                // The stream has to be closed before the '.part' file can be moved or deleted.
                if (_StrategySystem != null) _StrategySystem.Close();
                _StrategySystem = null;
            }
            catch
            {
            }
            if (e.Error == null && !e.Cancelled)
            {
                try
                {
                    // File.Move fails when the destination exists, so any earlier copy is deleted
                    // first.
                    if (File.Exists(_SchemaSystem)) File.Delete(_SchemaSystem);
                    File.Move(_SchemaSystem + ".part", _SchemaSystem);
                    if (m_PredicateSystem) BaseClassComp.ResolveParser().CheckParser(_SchemaSystem);
                }
                catch (Exception ffs)
                {
                    try { this.BeginInvoke((MethodInvoker) delegate { MessageBox.Show("Error saving file: " + ffs.Message); }); }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    File.Delete(_SchemaSystem + ".part");
                }
                catch
                {
                }
            }
            // A cancelled run does not close the dialog here, because the Cancel button and the
            // closing path already do it.
            if (!e.Cancelled) try { this.BeginInvoke((MethodInvoker)IncludeState); }
            catch
            {
            }
        }

        /// <summary>
        /// Called again on the UI thread when raised from another thread. If managerSchema is above
        /// zero, _MessageSchema is used directly as the percentage. Otherwise the percentage is
        /// m_DecoratorSchema*100/Size, so 250 of 1000 gives 25. A Size of 0 leaves the bar at 0.
        /// Any exception is swallowed, such as a value outside the bar's default 0–100 range.
        /// </summary>
        private void RestartState(object asset, CustomerSchema itemChangeProgress)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate { RestartState(asset, itemChangeProgress); });
                    return;
                }
                int valu = 0;
                if (itemChangeProgress.managerSchema > 0) valu = itemChangeProgress._MessageSchema;
                else if (m_CodeSystem.Size > 0)
                    valu = (int)((itemChangeProgress.m_DecoratorSchema * 100) / m_CodeSystem.Size);
                m_RequestSystem.Value = valu;
                clientSystem.Text = FacadeIdentifier.ViewIndexer(itemChangeProgress.m_DecoratorSchema, itemChangeProgress.managerSchema > 0 ?
                    itemChangeProgress.managerSchema : m_CodeSystem.Size);
            }
            catch
            {
            }
        }

        void FormOpenVersion_Load(object sender, EventArgs e)
        {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }

        void ButtonDialogClick(object sender, EventArgs e)
        {
            if (collectionSystem != null) collectionSystem.Cancel();
            Close();
        }
        

        private void IncludeState()
        {
            Close();
        }

        /// <summary>
        /// Repeats the Cancel call and the ForgotMock and MoveMock calls, so that closing the form
        /// by any route stops the transfer, not just the button.
        /// </summary>
        void FormOpenVersionFormClosing(object sender, FormClosingEventArgs e)
        {
            if (collectionSystem != null)
            {
                collectionSystem.Cancel();
                collectionSystem.ForgotMock(new DecoratorObject(RestartState));
                collectionSystem.MoveMock(new AsyncCompletedEventHandler(QueryState));
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IndexerValueAnnotation));
            m_SystemSystem = new Label();
            m_RequestSystem = new ProgressBar();
            clientSystem = new Label();
            m_ImporterSystem = new Button();
            this.SuspendLayout();
            // 
            // labelOpening
            // 
            m_SystemSystem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_SystemSystem.Location = new Point(12, 9);
            m_SystemSystem.Name = "labelOpening";
            m_SystemSystem.Size = new Size(366, 28);
            m_SystemSystem.TabIndex = 0;
            m_SystemSystem.Text = "Opening ";
            // 
            // progressBar1
            // 
            m_RequestSystem.Location = new Point(12, 40);
            m_RequestSystem.Name = "progressBar1";
            m_RequestSystem.Size = new Size(366, 19);
            m_RequestSystem.TabIndex = 1;
            // 
            // labelProgress
            // 
            clientSystem.AutoSize = true;
            clientSystem.Location = new Point(12, 62);
            clientSystem.Name = "labelProgress";
            clientSystem.Size = new Size(21, 13);
            clientSystem.TabIndex = 2;
            clientSystem.Text = "0%";
            // 
            // buttonCancel
            // 
            m_ImporterSystem.DialogResult = DialogResult.Cancel;
            m_ImporterSystem.Location = new Point(303, 76);
            m_ImporterSystem.Name = "buttonCancel";
            m_ImporterSystem.Size = new Size(75, 23);
            m_ImporterSystem.TabIndex = 3;
            m_ImporterSystem.Text = "Cancel";
            m_ImporterSystem.UseVisualStyleBackColor = true;
            m_ImporterSystem.Click += new EventHandler(ButtonDialogClick);
            // 
            // FormOpenVersion
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = m_ImporterSystem;
            this.ClientSize = new Size(390, 107);
            this.Controls.Add(m_ImporterSystem);
            this.Controls.Add(clientSystem);
            this.Controls.Add(m_RequestSystem);
            this.Controls.Add(m_SystemSystem);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOpenVersion";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Opening file";
            this.FormClosing += new FormClosingEventHandler(FormOpenVersionFormClosing);
            this.Load += new EventHandler(FormOpenVersion_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
