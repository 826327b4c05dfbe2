/*
 * A RichTextBox whose window is created with bit 0x20 added to the extended styles from the base
 * CreateParams.
 */
using System.Windows.Forms;

namespace AirExplorer.Composer
{
    class RichTextBoxTransparent : RichTextBox
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams ctp = base.CreateParams;
                ctp.ExStyle |= 0x20;
                return ctp;
            }
        }
    }
}
