using System.Windows.Forms;

namespace CloudMega
{
    /// <summary>The account's settings dialog (written from EditParameters): whether a delete moves the item to the trash.</summary>
    internal class FormConfigMega : Form
    {
        private readonly CheckBox checkMoveToTrash = new CheckBox { Text = "Move deleted items to the trash", AutoSize = true, Left = 12, Top = 12 };

        public FormConfigMega(bool moveToTrash)
        {
            Text = "Mega";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(300, 80);
            checkMoveToTrash.Checked = moveToTrash;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 132, Top = 45 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 213, Top = 45 };
            Controls.AddRange(new Control[] { checkMoveToTrash, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool MoveToTrash
        {
            get { return checkMoveToTrash.Checked; }
        }
    }
}
