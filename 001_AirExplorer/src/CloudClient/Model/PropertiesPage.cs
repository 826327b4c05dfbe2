using System.Windows.Forms;

namespace CloudClient.Model
{
    /// <summary>
    /// Base for a properties panel: holds its name and id and the UserControl to show, and leaves
    /// saving the page to subclasses.
    /// </summary>
    public abstract class PropertiesPage
    {
        private string parameterCode;

        private string m_RegistryCode;

        private UserControl watcherCode;

        /// <summary>
        /// Setters are protected so only subclasses fill these values; getters stay null until set.
        /// </summary>
        public string PageName
        {
            get { return parameterCode; }
            protected set { parameterCode = value; }
        }

        public string PageId
        {
            get { return m_RegistryCode; }
            protected set { m_RegistryCode = value; }
        }

        public UserControl UserControl
        {
            get { return watcherCode; }
            protected set { watcherCode = value; }
        }

        protected PropertiesPage()
        {
        }

        public abstract CloudResult SavePage();
    }
}
