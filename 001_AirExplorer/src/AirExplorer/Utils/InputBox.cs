/*
 * Builds and shows a modal prompt with a text box and OK and Cancel buttons, and returns the
 * button's DialogResult. The text box starts with the given value and can mask its input.
 */
using global::System;
using global::System.Drawing;
using global::System.Windows.Forms;
using global::AirExplorer.Core;

namespace AirExplorer.Utils
{
	internal class InputBox
	{
		public static DialogResult Show(string title, string prompt, ref string value)
		{
			return Show(title, prompt, ref value, false);
		}

		public static DialogResult Show(string title, string prompt, ref string value, bool password)
		{
			Form form = new Form();
			Label label = new Label();
			TextBox textBox = new TextBox();
			Button buttonOk = new Button();
			Button buttonCancel = new Button();

			form.Text = title;
			label.Text = prompt;
			if (password)
			{
				textBox.UseSystemPasswordChar = true;
			}
			// value is always overwritten with the box's text after the dialog closes, even on
			// Cancel, so callers must check the result.
			textBox.Text = value;

			buttonOk.Text = Localization2.Localizer.GetInstance().Translate("OK");
			buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
			buttonOk.DialogResult = DialogResult.OK;
			buttonCancel.DialogResult = DialogResult.Cancel;

			label.SetBounds(9, 10, 372, 13);
			textBox.SetBounds(12, 36, 372, 20);
			buttonOk.SetBounds(228, 72, 75, 23);
			buttonCancel.SetBounds(309, 72, 75, 23);

			label.AutoSize = true;
			textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
			buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			// The client size is set before the controls are added and is then widened to fit the
			// autosized label: a label ending at 250 gives 300 wide, one ending at 400 gives 410.
			form.ClientSize = new Size(396, 107);
			form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
			form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			// Enter presses OK and Esc presses Cancel.
			form.AcceptButton = buttonOk;
			form.CancelButton = buttonCancel;
			form.ShowInTaskbar = false;
			form.ShowIcon = false;

			DialogResult result = form.ShowDialog();
			value = textBox.Text;
			return result;
		}
	}
}
