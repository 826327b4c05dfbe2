using AirExplorer.Annotations;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using Renci.Instances;
using System;
using System.Windows.Forms;

namespace Renci.Consumers
{
    partial class ProcessModelConsumer : Form
    {
        TestsModelConsumer task;

        public ProcessModelConsumer(TestsModelConsumer item)
        {
            InitializeComponent();

            buttonOK.Text = RuleListenerFilter.MoveTest().InterruptTest("OK");
            buttonCancel.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
            this.Text = RuleListenerFilter.MoveTest().InterruptTest("SCHEDULEDTASK");

            // A null item is replaced by a new task, but the control below still receives the
            // original item.
            if (item == null)
            {
                task = new TestsModelConsumer();
            }
            else
            {
                task = item;
            }

            schedulledTaskControl1.GetCandidate(item);
        }
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // When ValidateStruct fails the ServiceRequest dialog is shown and the edit is not
            // saved.
            if (!WriterModelConsumer.ValidateStruct())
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
                MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("PLEASEENTERPARAMETERS"), FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        private void Form_Load(object sender, EventArgs e)
        {

        }
    }
}
