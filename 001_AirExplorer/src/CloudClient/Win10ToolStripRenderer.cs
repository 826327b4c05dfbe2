/*
 * Supplies a color table for toolstrip rendering in which selected, checked and pressed items
 * share two colors: one chosen by the caller and one fixed border tint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CloudClient
{
    public class Win10ToolStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Private, so only the enclosing renderer can create it; properties that are not
        /// overridden keep the professional defaults.
        /// </summary>
        private class MenuColorTable : ProfessionalColorTable
        {
            private Color _color;
            private Color _borderColor;

            public MenuColorTable(Color color)
            {
                _color = color;
                _borderColor = Color.FromArgb(204, 232, 255);
            }

            /// <summary>
            /// Hover, selected and checked backgrounds use the caller's color for every gradient
            /// stop, which gives a flat fill with no visible gradient.
            /// </summary>
            public override Color MenuItemSelected => _color;
            public override Color MenuStripGradientEnd => _color;
            public override Color CheckSelectedBackground => _color;
            public override Color ButtonSelectedGradientBegin => _color;
            public override Color ButtonSelectedGradientEnd => _color;
            public override Color ButtonSelectedGradientMiddle => _color;
            public override Color ButtonCheckedGradientBegin => _color;
            public override Color ButtonCheckedGradientEnd => _color;
            public override Color ButtonCheckedGradientMiddle => _color;
            /// <summary>
            /// Borders and the pressed state use the fixed color instead, so a pressed button looks
            /// different from a hovered one.
            /// </summary>
            public override Color ButtonSelectedBorder => _borderColor;
            public override Color ButtonSelectedHighlightBorder => _borderColor;
            public override Color MenuItemBorder => _borderColor;
            public override Color ButtonPressedGradientBegin => _borderColor;
            public override Color ButtonPressedGradientEnd => _borderColor;
            public override Color ButtonPressedGradientMiddle => _borderColor;
        }
    }
}
