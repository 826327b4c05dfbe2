using AirExplorer.Annotations;
using System.Collections.Generic;

namespace AirExplorer.Roles
{
    /// <summary>
    /// A named role holding a list of ContextPredicate entries. Subclasses set both.
    /// </summary>
    public class ModelBaseRole
    {
        private string m_ContainerPredicate;
        private List< ContextPredicate> m_ComposerPredicate;

        public string Name { get => m_ContainerPredicate; protected set => m_ContainerPredicate = value; }
        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller's changes affect the role.
        /// </summary>
        public List<ContextPredicate> SearchMock()
        {
            return m_ComposerPredicate;
        }

        protected void UpdateMock(List<ContextPredicate> items)
        {
            m_ComposerPredicate = items;
        }
    }
}
