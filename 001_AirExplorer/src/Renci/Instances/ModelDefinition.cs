/*
 * Exception derived from ObserverDefinition, so a handler catching ObserverDefinition also catches
 * it; each constructor passes its arguments unchanged to the base.
 */
#region

using System;
using System.Runtime.Serialization;
using Renci.Common;

#endregion

namespace Renci.Instances
{
    [Serializable]
    public class ModelDefinition : ObserverDefinition
    {
        public ModelDefinition()
        {
        }

        public ModelDefinition(string message) : base(message)
        {
        }

        public ModelDefinition(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Chains to the base serialization constructor so saved fields are restored.
        /// </summary>
        protected ModelDefinition(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
