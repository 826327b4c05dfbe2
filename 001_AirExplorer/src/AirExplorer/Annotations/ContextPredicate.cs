using System;

namespace AirExplorer.Annotations
{
    /// <summary>
    /// A Type and Name pair whose setters only subclasses can use.
    /// </summary>
    public class ContextPredicate
    {
        private string _RulesPredicate;
        private string m_MappingPredicate;

        public string Type { get => _RulesPredicate; protected set => _RulesPredicate = value; }
        public string Name { get => m_MappingPredicate; protected set => m_MappingPredicate = value; }
    }
}
