using Renci.Instances;
using System;
using System.Linq;
using System.Windows.Forms;
using AirExplorer.Filter;

namespace AirExplorer.Items
{
    /// <summary>
    /// Helper for displaying dialogs.
    /// </summary>
    class ProcessorWrapperItem
    {
        /// <summary>
        /// Shows the prompt with the input unmasked; util supplies the initial text and receives
        /// whatever the user left in the box, even on cancel.
        /// </summary>
        public static DialogResult InterruptSpecification(string key, string pol, ref string util)
        {
            return ComputeSpecification(key, pol, ref util, false);
        }

        /// <summary>
        /// Builds and shows a modal input prompt. When forcesetup2 is true the text box masks its
        /// characters as a password.
        /// </summary>
        public static DialogResult ComputeSpecification(string i, string visitor, ref string template, bool forcesetup2)
        {
            using (var form = new Form())
            {
                // Layout stays suspended until every control is sized and added, so positions are
                // not recalculated one by one.
                form.SuspendLayout();

                // Bounds below are in 8x16 font units; Font scaling grows them with the system
                // font.
                form.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
                form.AutoScaleMode = AutoScaleMode.Font;

                var lbl = new Label();
                var txt = new TextBox();
                var btn0 = new Button();
                var btn1 = new Button();

                btn0.AutoSize = true;
                btn1.AutoSize = true;

                btn0.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                btn1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                form.Text = i;
                lbl.Text = visitor;

                if (forcesetup2)
                {
                    txt.UseSystemPasswordChar = true;
                }

                txt.Text = template;
                btn0.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("OK");
                btn1.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("CANCEL");

                btn0.DialogResult = DialogResult.OK;
                btn1.DialogResult = DialogResult.Cancel;

                lbl.SetBounds(9, 10, 372, 13);
                txt.SetBounds(12, 36, 400, 20);
                btn0.SetBounds(200, 72, 100, 28);
                btn1.SetBounds(310, 72, 100, 28);

                lbl.AutoSize = true;
                txt.Anchor |= AnchorStyles.Right;
                btn0.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                btn1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                // Sets a provisional size first so the anchored controls are placed against it
                // before the width is recalculated.
                form.ClientSize = new System.Drawing.Size(396, 107);
                form.Controls.AddRange(new Control[] { lbl, txt, btn0, btn1 });
                // Width follows the Cancel button's right edge plus a 10 margin, never below 300;
                // with Cancel at 310 + 100 this gives 420.
                form.ClientSize = new System.Drawing.Size(Math.Max(300, btn1.Right + 10), form.ClientSize.Height);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // Enter triggers OK and Escape triggers Cancel.
                form.AcceptButton = btn0;
                form.CancelButton = btn1;
                form.ShowInTaskbar = false;
                form.ShowIcon = false;

                form.Load += (sender, e) => 
                {
                    DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(form, true);
                };

                form.ResumeLayout(false);

                DialogResult result = form.ShowDialog();
                // Copied back before the controls are disposed, because the text box cannot be
                // read afterwards.
                template = txt.Text;

                lbl.Dispose();
                txt.Dispose();
                btn0.Dispose();
                btn1.Dispose();

                return result;
            }
        }
    }
}
