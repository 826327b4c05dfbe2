using System.Drawing;
using System.Windows.Forms;
using Renci.Common;

namespace AirExplorer.Classes
{
    /// <summary>
    /// Wraps ConfigurationStrategy so the rounded text box can sit on a ToolStrip. Every member
    /// forwards to the hosted control.
    /// </summary>
    public class SchemaAnnotationClass : ToolStripControlHost

    {
        public SchemaAnnotationClass() : base(new ConfigurationStrategy())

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
            return LoginAdapter().CollectStatus();

        }

        public void CallAdapter(Color color)

        {
            LoginAdapter().RemoveStatus(color);
            LoginAdapter().Invalidate();

        }

        public int PrintAdapter()

        {
            return LoginAdapter().CountStatus();

        }

        public void InitAdapter(int offset_setup)

        {
            LoginAdapter().RevertStatus(offset_setup);
            LoginAdapter().Invalidate();

        }

        /// <summary>
        /// Ignores the proposed size and always reports the hosted control's stored preferred size.
        /// </summary>
        public override Size GetPreferredSize(Size info) => LoginAdapter().ConcatAdapter();

        /// <summary>
        /// This cast relies on the constructor always passing a ConfigurationStrategy. Any other
        /// hosted control would make it null.
        /// </summary>
        private ConfigurationStrategy LoginAdapter() => Control as ConfigurationStrategy;
    }
}
