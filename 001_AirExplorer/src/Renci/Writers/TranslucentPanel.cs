/*
 * A Panel that paints itself with double buffering, repaints on resize, and starts with a
 * transparent background, which its SupportsTransparentBackColor style allows.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renci.Writers
{
    class TranslucentPanel : Panel
    {
        public TranslucentPanel()
        {

            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;

        }
    }
}
