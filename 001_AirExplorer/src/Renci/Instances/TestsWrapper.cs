using System;

namespace Renci.Instances
{
    /// <summary>
    /// Adds no fields or logic; each constructor passes its arguments unchanged to the matching
    /// ObserverDefinition constructor.
    /// </summary>
    [Serializable]
    public class TestsWrapper : Renci.Common.ObserverDefinition
    {
        public TestsWrapper () : base() {}
        public TestsWrapper (string message) : base(message) {}
        public TestsWrapper (string message, Exception innerException) : base(message, innerException) {}
        /// <summary>
        /// Protected constructor taking serialization info and context, which it hands straight to
        /// the base constructor.
        /// </summary>
        protected TestsWrapper (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }
}
