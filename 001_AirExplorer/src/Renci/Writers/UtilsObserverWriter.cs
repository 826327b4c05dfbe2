/*
 * Another ObserverDefinition subclass with the same four forwarding constructors, letting callers
 * catch this case on its own or through the shared base type.
 */
#region

using System;
using System.Runtime.Serialization;
using Renci.Common;

#endregion

namespace Renci.Writers
{
    [Serializable]
    public class UtilsObserverWriter : ObserverDefinition
    {
        public UtilsObserverWriter()
        {
        }

        public UtilsObserverWriter(string message) : base(message)
        {
        }

        public UtilsObserverWriter(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Chains to the base so serialized exception data is restored.
        /// </summary>
        protected UtilsObserverWriter(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
