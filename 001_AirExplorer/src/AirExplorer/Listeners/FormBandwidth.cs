/*
 * A dialog that shows a bandwidth schedule in the embedded control and, in file mode, ties it to a
 * .taskbandwidth file path held in the read-only text box. The constructor, the Browse handler and
 * outside callers all route a schedule through LoadTables, which stores it for GetTables and hands
 * the same instance to the control. On OK in file mode, the path is resolved first, prompting with
 * a save dialog if it is empty. The control's schedule is then written to that path, and a failed
 * write keeps the form open.
 */
using System;
using System.Windows.Forms;
using Localization2;

namespace AirExplorer.Listeners
{
    internal partial class FormBandwidth : Form
    {
        #region Congtructors

        /// <summary>
        /// When movesetup is true the file row is shown and the schedule is loaded from the path in
        /// result; otherwise the row stays hidden and the caller is expected to supply a schedule
        /// through LoadTables.
        /// </summary>
        public FormBandwidth(bool movesetup, string result)
        {
            InitializeComponent();
            Text = Localizer.GetInstance().Translate("BANDWIDTHSCHEDULER");
            m_BroadcasterClient.Text = Localizer.GetInstance().Translate("OK");
            _ItemClient.Text = Localizer.GetInstance().Translate("CANCEL");
            poolClient.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            repositoryClient.Text = Localizer.GetInstance().Translate("BANDWIDTHCONFIGFILE") + ":";
            // Stored so the OK handler knows whether a file must be written; the same flag also
            // controls whether the file row is shown.
            taskClient = movesetup;
            m_ReponseClient.Visible = movesetup;
            // Set even when movesetup is false, so GetConfigFile still returns the given path in
            // that mode.
            m_ConnectionClient.Text = result;
            if (movesetup)
            {
                var init = Properties.BandwidthTables.PrintIssuer(result);
                LoadTables(init);
            }
        }

        #endregion

        #region Methods - Instance

        /// <summary>
        /// Keeps the schedule for GetTables and shows it in the control; both steps take the same
        /// instance.
        /// </summary>
        public void LoadTables(Properties.BandwidthTables init)
        {
            SetTables(init);
            specificationClient.AddBroadcaster(init);
        }

        private void DestroyIssuer(object sender, EventArgs attr)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void DisableIssuer(object def, EventArgs ord)
        {
            if (taskClient)
            {
                // An empty path, such as a null or empty result passed to the constructor with no
                // browsing since, asks for a save location instead.
                if (String.IsNullOrEmpty(m_ConnectionClient.Text))
                {
                    if (!ValidateIssuer())
                    {
                        // Cancelling the save dialog returns without setting DialogResult, so the
                        // form stays open.
                        return;
                    }
                }

                // A false result shows the error and leaves the form open, so the user can browse
                // to another path and retry.
                if (!specificationClient.ForgotBroadcaster().DefineIssuer(m_ConnectionClient.Text))
                {
                    MessageBox.Show(Localizer.GetInstance().Translate("BANDWIDTHFILEERROR"));
                    return;
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private bool SetIssuer()
        {
            using (var dMocker = new OpenFileDialog())
            {
                dMocker.CheckPathExists = false;
                // Only an existing file can be picked here, because the chosen file is loaded
                // immediately; the save dialog below drops this check to allow new files.
                dMocker.CheckFileExists = true;
                dMocker.Filter = "Bandwidth files (*.taskbandwidth)|*.taskbandwidth";
                dMocker.DefaultExt = ".taskbandwidth";
                dMocker.InitialDirectory =
                    AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder();
                dMocker.FileName = m_ConnectionClient.Text;
                var dresult = dMocker.ShowDialog();
                if (dresult == DialogResult.OK)
                {
                    m_ConnectionClient.Text = dMocker.FileName;
                    // The text box changes only on OK, so cancelling keeps the previous path.
                    return true;
                }
            }

            return false;
        }

        private bool ValidateIssuer()
        {
            using (var dMocker = new SaveFileDialog())
            {
                dMocker.CheckPathExists = false;
                dMocker.CheckFileExists = false;
                dMocker.Filter = "Bandwidth files (*.taskbandwidth)|*.taskbandwidth";
                dMocker.DefaultExt = ".taskbandwidth";
                dMocker.InitialDirectory =
                    AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder();
                dMocker.FileName = m_ConnectionClient.Text;
                var dresult = dMocker.ShowDialog();
                if (dresult == DialogResult.OK)
                {
                    m_ConnectionClient.Text = dMocker.FileName;
                    return true;
                }
            }

            return false;
        }

        private void CustomizeIssuer(object instance, EventArgs counter)
        {
            // If the dialog is cancelled, the current schedule and path stay as they were.
            if (SetIssuer())
            {
                var init = Properties.BandwidthTables.PrintIssuer(m_ConnectionClient.Text);
                LoadTables(init);
            }
        }

        #endregion

        #region Properties - Instance

        /// <summary>
        /// Returns null until LoadTables has run, such as when the form was built with movesetup
        /// false and no schedule was supplied.
        /// </summary>
        public Properties.BandwidthTables GetTables()
        {
            return m_CallbackClient;
        }

        private void SetTables(Properties.BandwidthTables task)
        {
            m_CallbackClient = task;
        }

        public string GetConfigFile()
        {
            return m_ConnectionClient.Text;
        }

        #endregion
    }
}
