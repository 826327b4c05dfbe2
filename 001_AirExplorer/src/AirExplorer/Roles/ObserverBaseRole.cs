using System.Windows.Forms;
using Renci.Common;

namespace AirExplorer.Roles
{
    #region class ObserverBaseRole

    /// <summary>
    /// Wraps a ListenerStrategy so it can be placed in a ToolStrip or MenuStrip.
    /// </summary>
    internal class ObserverBaseRole : ToolStripControlHost
    {
        #region ViewProducer

        /// <summary>
        ///     Gets the control.
        /// </summary>
        /// <value>The control.</value>
        public ListenerStrategy ViewProducer
        {
            // Yields null if the hosted control is not a ListenerStrategy.
            get { return Control as ListenerStrategy; }
        }

        #endregion

        #region ObserverBaseRole()

        /// <summary>
        ///     Initializes a new instance of the <see cref="ObserverBaseRole" /> class.
        /// </summary>
        public ObserverBaseRole() : base(new ListenerStrategy())
        {
        }

        #endregion
    }

    #endregion
}
