/*
 * Holds one pending collision: the source path, the target list holding the same-named entry, and
 * the collision choice, which starts as NotSelected.
 */
using AirExplorer.Lists;
using CloudClient;

namespace AirExplorer.Classes
{
    internal class RefAnnotationClass
    {
        public string m_DatabaseDatabase;

        public AccountTokenList singletonDatabase;

        public ConflictOptions _TokenizerDatabase;

        public RefAnnotationClass(AccountTokenList param, string selection)
        {
            this.m_DatabaseDatabase = selection;
            this.singletonDatabase = param;
            this._TokenizerDatabase = ConflictOptions.NotSelected;
        }
    }
}
