/*
 * Serializable exception whose constructors only forward a message and optional inner exception to
 * System.Exception; both other exception types here derive from it.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Renci.Common
{
    [Serializable]
    public class ObserverDefinition : Exception
    {
        public ObserverDefinition()
        {
        }

        public ObserverDefinition(string message) : base(message)
        {
        }

        public ObserverDefinition(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected ObserverDefinition(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
