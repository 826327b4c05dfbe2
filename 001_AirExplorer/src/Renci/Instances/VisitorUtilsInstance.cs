using Renci.Consumers;
using System.Windows.Forms;

namespace Renci.Instances
{
    /// <summary>
    /// Base for a settings panel: holds two strings and the UserControl to show, and leaves
    /// supplying the server model to subclasses.
    /// </summary>
    public abstract class VisitorUtilsInstance
    {
        private string parameterCode;

        private string m_RegistryCode;

        private UserControl watcherCode;

        public string CalcCallback()
        {
            return parameterCode;
        }

        /// <summary>
        /// Setters are protected so only subclasses fill these values; getters stay null until set.
        /// </summary>
        protected void ReflectCallback(string i)
        {
            parameterCode = i;
        }

        public string FindCallback()
        {
            return m_RegistryCode;
        }

        protected void VerifyCallback(string res)
        {
            m_RegistryCode = res;
        }

        public UserControl DisableCallback()
        {
            return watcherCode;
        }

        protected void SetCallback(UserControl init)
        {
            watcherCode = init;
        }

        protected VisitorUtilsInstance()
        {
        }

        public abstract ServerModelConsumer CountBatchProxy();
    }
}
