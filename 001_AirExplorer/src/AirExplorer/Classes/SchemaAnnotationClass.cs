using System.Drawing;
using System.Windows.Forms;
using Renci.Common;

namespace AirExplorer.Classes
{
    /// <summary>
    /// Wraps RoundedTextBox so the rounded text box can sit on a ToolStrip. Every member
    /// forwards to the hosted control.
    /// </summary>
    public class SchemaAnnotationClass : ToolStripControlHost

    {
        public SchemaAnnotationClass() : base(new RoundedTextBox())

        {

        }

        public TextBox RestartAdapter()

        {
            return LoginAdapter().TextBox;

        }
        public int CornerRadius
        {
            get { return LoginAdapter().CornerRadius; }
            set { LoginAdapter().CornerRadius = value; LoginAdapter().Invalidate();}
        }

        public Color CompareAdapter()

        {
            return LoginAdapter().GetBorderColor();

        }

        public void CallAdapter(Color color)

        {
            LoginAdapter().SetBorderColor(color);
            LoginAdapter().Invalidate();

        }

        public int PrintAdapter()

        {
            return LoginAdapter().GetBorderWidth();

        }

        public void InitAdapter(int offset_setup)

        {
            LoginAdapter().SetBorderWidth(offset_setup);
            LoginAdapter().Invalidate();

        }

        /// <summary>
        /// Ignores the proposed size and always reports the hosted control's stored preferred size.
        /// </summary>
        public override Size GetPreferredSize(Size info) => LoginAdapter().GetStoredPreferredSize();

        /// <summary>
        /// This cast relies on the constructor always passing a RoundedTextBox. Any other
        /// hosted control would make it null.
        /// </summary>
        private RoundedTextBox LoginAdapter() => Control as RoundedTextBox;
    }
}
