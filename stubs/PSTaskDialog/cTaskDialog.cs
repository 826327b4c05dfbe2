// Stand-in for the PSTaskDialog library (a task dialog with command buttons), which no package
// registry serves. Only the members the program calls: cTaskDialog.ShowCommandBox (with and
// without an owner), VerificationChecked, ForceEmulationMode and eSysIcons. The dialog is always
// a plain Windows Forms form: a main instruction, the content, one button per '|'-separated
// command (its first line as the caption, the other lines below it), the verification box, the
// expanded information, the footer and an optional Cancel button. It returns the index of the
// chosen command, or -1 when the dialog is cancelled or closed.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSTaskDialog
{
    public enum eSysIcons
    {
        Information,
        Question,
        Warning,
        Error,
        None
    }

    public static class cTaskDialog
    {
        // The dialog here is always the emulated one; the flag is kept for the callers.
        public static bool ForceEmulationMode { get; set; }

        public static bool VerificationChecked { get; private set; }

        public static int ShowCommandBox(string title, string mainInstruction, string content, string expandedInfo, string footer, string verificationText, string commandButtons, bool showCancelButton, eSysIcons mainIcon, eSysIcons footerIcon)
        {
            return ShowCommandBox(null, title, mainInstruction, content, expandedInfo, footer, verificationText, commandButtons, showCancelButton, mainIcon, footerIcon);
        }

        public static int ShowCommandBox(IWin32Window owner, string title, string mainInstruction, string content, string expandedInfo, string footer, string verificationText, string commandButtons, bool showCancelButton, eSysIcons mainIcon, eSysIcons footerIcon)
        {
            int result = -1;
            using (Form form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.Padding = new Padding(10);

                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill };
                form.Controls.Add(panel);

                Label instruction = NewLabel(mainInstruction, new Font(form.Font.FontFamily, form.Font.Size * 1.4f, FontStyle.Bold), Color.Navy);
                instruction.Image = IconOf(mainIcon);
                instruction.ImageAlign = ContentAlignment.MiddleLeft;
                instruction.TextAlign = ContentAlignment.MiddleLeft;
                if (instruction.Image != null)
                {
                    instruction.Padding = new Padding(instruction.Image.Width + 6, 0, 0, 0);
                    instruction.MinimumSize = new Size(0, instruction.Image.Height);
                }
                panel.Controls.Add(instruction);
                panel.Controls.Add(NewLabel(content, form.Font, SystemColors.ControlText));

                string[] commands = (commandButtons ?? "").Split('|');
                for (int i = 0; i < commands.Length; i++)
                {
                    int index = i;
                    Button button = new Button { Text = commands[i].Replace("\n", Environment.NewLine), TextAlign = ContentAlignment.MiddleLeft, AutoSize = true, MinimumSize = new Size(420, 0), Padding = new Padding(6), FlatStyle = FlatStyle.System };
                    button.Click += (s, e) => { result = index; form.DialogResult = DialogResult.OK; };
                    panel.Controls.Add(button);
                }

                CheckBox verification = new CheckBox { Text = verificationText, AutoSize = true, Visible = !string.IsNullOrEmpty(verificationText) };
                panel.Controls.Add(verification);
                panel.Controls.Add(NewLabel(expandedInfo, form.Font, SystemColors.ControlText));
                Label footerLabel = NewLabel(footer, form.Font, SystemColors.ControlText);
                footerLabel.Image = string.IsNullOrEmpty(footer) ? null : IconOf(footerIcon);
                footerLabel.ImageAlign = ContentAlignment.MiddleLeft;
                if (footerLabel.Image != null)
                {
                    footerLabel.Padding = new Padding(footerLabel.Image.Width + 6, 0, 0, 0);
                }
                panel.Controls.Add(footerLabel);

                if (showCancelButton)
                {
                    Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right };
                    panel.Controls.Add(cancel);
                    form.CancelButton = cancel;
                }

                form.ShowDialog(owner);
                VerificationChecked = verification.Checked;
            }
            return result;
        }

        private static Label NewLabel(string text, Font font, Color color)
        {
            return new Label { Text = text, Font = font, ForeColor = color, AutoSize = true, MaximumSize = new Size(460, 0), Margin = new Padding(3, 3, 3, 9), Visible = !string.IsNullOrEmpty(text) };
        }

        private static Image IconOf(eSysIcons icon)
        {
            switch (icon)
            {
                case eSysIcons.Information: return SystemIcons.Information.ToBitmap();
                case eSysIcons.Question: return SystemIcons.Question.ToBitmap();
                case eSysIcons.Warning: return SystemIcons.Warning.ToBitmap();
                case eSysIcons.Error: return SystemIcons.Error.ToBitmap();
            }
            return null;
        }
    }
}
