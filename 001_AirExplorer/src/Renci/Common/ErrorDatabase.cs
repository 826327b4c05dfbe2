/*
 * Serializable record of four public string fields with no behavior of its own.
 */
using System;

namespace Renci.Common
{
    [Serializable]
    internal class ErrorDatabase
    {
        public string Provider;
        public string _DispatcherDatabase;
        public string m_AnnotationDatabase;
        public string m_BaseDatabase;
    }
}
