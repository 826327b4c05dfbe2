using AirExplorer.Annotations;
using System;
using System.Windows.Forms;
using Localization2;

namespace Renci.Consumers
{
    partial class FormTaskEditor : Form
    {
        ScheduledTask task;

        public FormTaskEditor(ScheduledTask item)
        {
            InitializeComponent();

            buttonOK.Text = Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");
            this.Text = Localizer.GetInstance().Translate("SCHEDULEDTASK");

            // A null item is replaced by a new task, and the control below receives that task.
            if (item == null)
            {
                task = new ScheduledTask();
            }
            else
            {
                task = item;
            }

            schedulledTaskControl1.GetCandidate(task);
        }
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // When ValidateStruct fails the ServiceRequest dialog is shown and the edit is not
            // saved.
            if (!LicenseChecker.IsLicensed())
            {
                Schemes.ServiceRequest fileLegacyPackage = new Schemes.ServiceRequest();
                fileLegacyPackage.ShowDialog();
                return;
            }
            // Save returning false keeps the dialog open and asks for the missing parameters.
            if (schedulledTaskControl1.Save())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.GetInstance().Translate("PLEASEENTERPARAMETERS"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        private void Form_Load(object sender, EventArgs e)
        {

        }
    }
}
