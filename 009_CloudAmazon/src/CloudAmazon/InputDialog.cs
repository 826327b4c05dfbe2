/*
 * Builds and shows a modal prompt with a label, a text box and OK and Cancel buttons. It returns
 * the pressed button's result and hands the edited text back through the ref parameter. PromptText
 * is the unmasked shortcut into PromptTextWithMask, which builds a fresh form on each call.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CloudClient.Export;

namespace CloudAmazon
{
	internal class InputDialog
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DialogResult PromptText(string title, string promptText, ref string value)
		{
			// Passes mask false, so typed characters stay visible.
			return InputDialog.PromptTextWithMask(title, promptText, ref value, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DialogResult PromptTextWithMask(string title, string promptText, ref string value, bool mask)
		{
			Form form = new Form();
			Label label = new Label();
			TextBox textBox = new TextBox();
			Button buttonOk = new Button();
			Button buttonCancel = new Button();
			form.Text = title;
			label.Text = promptText;
			if (mask)
			{
				textBox.UseSystemPasswordChar = true;
			}
			// The caller's current value pre-fills the box, so the user edits it rather than
			// starting empty.
			textBox.Text = value;
			buttonOk.Text = CloudClient.Export.Utils.GetGlobalizationString("OK^stLanguage");
			buttonCancel.Text = CloudClient.Export.Utils.GetGlobalizationString("Cancel^stLanguage");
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
			form.ClientSize = new Size(396, 107);
			form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
			// Width becomes the label's right edge plus 10, but never below 300. For example, a
			// label ending at 381 gives 391, and the height stays 107.
			form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			// Enter and Escape close the dialog with the matching button's DialogResult.
			form.AcceptButton = buttonOk;
			form.CancelButton = buttonCancel;
			form.ShowInTaskbar = false;
			form.ShowIcon = false;
			DialogResult dialogResult = form.ShowDialog();
			// Text is copied back whatever the result, so callers must check the returned
			// DialogResult before trusting value.
			value = textBox.Text;
			return dialogResult;
		}
	}
}
