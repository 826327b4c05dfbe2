/*
 * Declares a serializable exception type whose three constructors pass any message and inner
 * exception unchanged to System.Exception.
 */
using System;

namespace Renci.Instances
{
    [Serializable()]
    class ModelCandidate : System.Exception
    {
        public ModelCandidate() : base() { }
        public ModelCandidate(string message) : base(message) { }
        public ModelCandidate(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
