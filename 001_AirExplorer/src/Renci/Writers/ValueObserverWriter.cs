/*
 * One collision: the item being placed, the folder where a same-named file exists, and the choice
 * for it, starting as NotSelected.
 */
using AirExplorer.Annotations;

namespace Renci.Writers
{
    class ValueObserverWriter
    {
        public PrototypeCode Source;
        public string m_CandidateDatabase;
        public CloudClient.ConflictOptions m_ClassDatabase;

        public ValueObserverWriter(string key, PrototypeCode attr)

        {
            this.Source = attr;
            this.m_CandidateDatabase = key;
            this.m_ClassDatabase = CloudClient.ConflictOptions.NotSelected;
        }
    }
}
