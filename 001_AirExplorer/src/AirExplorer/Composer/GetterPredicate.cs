/*
 * Holds one collaborator's Id, Name, Email and Role as strings. Anyone can read them, but only
 * this class or a subclass can set them. In MockBaseExpression these objects sit in list-row tags
 * and are handed back to the role-change and remove calls.
 */
namespace AirExplorer.Composer
{
    public class GetterPredicate
    {
        #region Fields

        string _AuthenticationPredicate;
        string invocationPredicate;
        string structPredicate;
        string m_ReaderPredicate;

        #endregion

        #region Properties

        public string Id
        {
            get { return _AuthenticationPredicate; }
            protected set { _AuthenticationPredicate = value; }
        }

        public string Name
        {
            get { return invocationPredicate; }
            protected set { invocationPredicate = value; }
        }

        public string Email
        {
            get { return structPredicate; }
            protected set { structPredicate = value; }
        }

        public string Role
        {
            get { return m_ReaderPredicate; }
            protected set { m_ReaderPredicate = value; }
        }

        #endregion
    }
}
