/*
 * Builds and shows a modal Windows Forms prompt with a label, a text box and OK/Cancel buttons,
 * then writes the text box contents back through the ref parameter. ShowInputBox is the
 * non-password shortcut to ShowInputDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Export;

namespace Dialogs
{
	internal class InputBox
	{
		public static DialogResult ShowInputBox(string title, string prompt, ref string value)
		{
			return InputBox.ShowInputDialog(title, prompt, ref value, false);
		}

		/// <summary>
		/// value is overwritten with the text box contents even when the user cancels, so callers
		/// should check the returned result first.
		/// </summary>
		public static DialogResult ShowInputDialog(string title, string prompt, ref string value, bool isPassword)
		{
			Form form = new Form();
			Label label = new Label();
			TextBox textBox = new TextBox();
			Button button = new Button();
			Button button2 = new Button();
			form.Text = title;
			label.Text = prompt;
			if (isPassword)
			{
				textBox.UseSystemPasswordChar = true;
			}
			textBox.Text = value;
			// Button captions come from a localized string lookup.
			button.Text = Utils.GetGlobalizationString(eN.EncodedStrings.qZH(3688));
			button2.Text = Utils.GetGlobalizationString(eN.EncodedStrings.qZH(3696));
			button.DialogResult = DialogResult.OK;
			button2.DialogResult = DialogResult.Cancel;
			label.SetBounds(9, 10, 372, 13);
			textBox.SetBounds(12, 36, 372, 20);
			button.SetBounds(228, 72, 75, 23);
			button2.SetBounds(309, 72, 75, 23);
			label.AutoSize = true;
			textBox.Anchor |= AnchorStyles.Right;
			// Bottom-right anchoring keeps both buttons in the corner when the form width changes
			// below.
			button.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			button2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			form.ClientSize = new Size(396, 107);
			form.Controls.AddRange(new Control[]
			{
				label,
				textBox,
				button,
				button2
			});
			// Width becomes the larger of 300 and the label's right edge plus 10, replacing the
			// 396 set above; a label ending at 450 gives 460, one ending at 200 gives 300.
			form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			// Enter triggers OK and Escape triggers Cancel.
			form.AcceptButton = button;
			form.CancelButton = button2;
			form.ShowInTaskbar = false;
			form.ShowIcon = false;
            DialogResult result = form.ShowDialog();
            value = textBox.Text;
            return result;
        }
    }
}
