using System.Collections.Generic;

namespace AirExplorer.Services
{
    /// <summary>
    /// Holds a string, an Id and a value dictionary. Subclasses set all of them.
    /// </summary>
    public class ProducerAttributeService
    {
        private string _VisitorPredicate;
        private string configurationPredicate;
        private Dictionary<string, object> eventPredicate;

        public string PopMock()
        {
            return _VisitorPredicate;
        }

        protected void CalcMock(string last)
        {
            _VisitorPredicate = last;
        }

        public string Id { get => configurationPredicate; protected set => configurationPredicate = value; }

        /// <summary>
        /// Returns the stored dictionary itself, so edits made by a caller show up in this object.
        /// </summary>
        public Dictionary<string, object> VerifyMock()
        {
            return eventPredicate;
        }

        protected void DestroyMock(Dictionary<string, object> v)
        {
            eventPredicate = v;
        }
    }
}
