/*
 * Carries two strings set in the constructor: RateReader returns the first argument and PushReader
 * the second, and nothing in the class changes them afterwards.
 */
namespace Renci.Common
{
    internal class RegistryAdvisor
    {
        string m_WatcherAdvisor;
        string instanceAdvisor;

        public RegistryAdvisor(string asset, string map)
        {
            m_WatcherAdvisor = asset;
            instanceAdvisor = map;
        }

        public string RateReader()
        {
            return m_WatcherAdvisor;
        }

        public string PushReader()
        {
            return instanceAdvisor;
        }
    }
}
