using System.Windows.Forms;

namespace AirExplorer.Lists
{
    /// <summary>
    /// Class BroadcasterTokenList.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.TabControl" />
    internal class BroadcasterTokenList : TabControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcasterTokenList" /> class.
        /// </summary>
        public BroadcasterTokenList()
        {
            // Runs only outside the designer.
            if (!DesignMode)
                Multiline = true;
        }

        /// <summary>
        /// Processes Windows messages.
        /// </summary>
        /// <param name="instance">Message ref.</param>
        protected override void WndProc(ref Message instance)
        {
            // In the designer every message reaches the base class, so the headers stay visible
            // for editing.
            if (!DesignMode)
            {
                // Hide tab headers by filtering TCM_ADJUSTRECT message.
                if (instance.Msg == 0x1328 && !DesignMode)
                {
                    // Returning before base handling leaves the rectangle unadjusted. The pages
                    // then cover the header strip.
                    instance.Result = new System.IntPtr(1);
                    return;
                }
                base.WndProc(ref instance);

                return;

            }

            base.WndProc(ref instance);
        }
    }
}
