/*
 * Holds one settings entry made of a kind, a key, a default value and a SerializerPredicate store,
 * and converts values between the entry's kind and the form kept in the store. StopServer writes
 * only when the value's type matches the kind. StartServer reads with the default and turns
 * strings back by kind: booleans travel as text, and the two encoded kinds go through
 * AuthenticationInterpreterListener in each direction.
 */
using AirExplorer.Items;
using AirExplorer.Listeners;
using System;

namespace Renci.Consumers
{
    /// <summary>
    /// A settings entry that reads and writes its value in the given store
    /// </summary>
    internal class ResolverModelConsumer
    {
        #region Private Vars
        private ParameterKind m_RefPredicate;
        /// <summary>
        /// Returned by ResetServer; nothing else in this class reads it.
        /// </summary>
        private readonly string m_MethodPredicate;
        /// <summary>
        /// Key passed to the store on every read and write, also returned by EnableServer.
        /// </summary>
        private readonly string m_CollectionPredicate;
        /// <summary>
        /// Optional callback from the constructor, possibly null; ConnectServer hands it out, and
        /// this class never calls it.
        /// </summary>
        private Action<SerializerPredicate> _SchemaPredicate;
        private readonly SerializerPredicate _StrategyPredicate;
        /// <summary>
        /// Fallback handed to the store's TestServer on each read.
        /// </summary>
        private object _PredicatePredicate;
        #endregion

        public ParameterKind Kind
        {
            get
            {
                return m_RefPredicate;
            }
            private set
            {
                m_RefPredicate = value;
            }
        }

        public string ResetServer()
        {
            return m_MethodPredicate;
        }

        public string EnableServer()
        {
            return m_CollectionPredicate;
        }

        public Action<SerializerPredicate> ConnectServer()
        {
            return _SchemaPredicate;
        }

        private void InvokeServer(Action<SerializerPredicate> value)
        {
            _SchemaPredicate = value;
        }

        public ResolverModelConsumer(ParameterKind key, string map, string name, object defaultValue, SerializerPredicate visitor, Action<SerializerPredicate> reference = null)
        {
            Kind = key;
            m_MethodPredicate = map;
            m_CollectionPredicate = name;
            _StrategyPredicate = visitor;
            _PredicatePredicate = defaultValue;
            InvokeServer(reference);
        }

        /// <summary>
        /// Stores the value according to the entry kind
        /// </summary>
        public void StopServer(object v)
        {
            // A bool is stored as its ToString form, "True" or "False", which bool.Parse in
            // StartServer reads back.
            if (v is bool && Kind == ParameterKind.Boolean)
            {
                _StrategyPredicate.PublishServer(EnableServer(), ((bool)v).ToString(), true);
                return;
            }

            if (v is int && Kind == ParameterKind.Numeric)
            {
                _StrategyPredicate.PublishServer(EnableServer(), v, true);
                return;
            }

            string[] lines = v as string[];
            if (lines != null && Kind == ParameterKind.MultilineText)
            {
                _StrategyPredicate.PublishServer(EnableServer(), lines, true);
                return;
            }

            string text = v as string;
            if (text != null)
            {
                // Text is written only for the two encoded kinds, after ResolveSetter. Any other
                // pairing of value and kind, including every Button or Label entry, writes
                // nothing.
                if (Kind == ParameterKind.EncodedText || Kind == ParameterKind.EncodedTextPassword)
                {
                    _StrategyPredicate.PublishServer(EnableServer(), AuthenticationInterpreterListener.ResolveSetter(text), true);
                }
            }
        }

        /// <summary>
        /// Reads the value according to the entry kind
        /// </summary>
        public object StartServer()
        {
            object value = _StrategyPredicate.TestServer(EnableServer(), _PredicatePredicate);

            string text = value as string;
            if (text != null)
            {
                // A Boolean entry whose stored text is not a form bool.Parse accepts throws
                // FormatException here.
                if (Kind == ParameterKind.Boolean)
                {
                    return bool.Parse(text);
                }

                if (Kind == ParameterKind.EncodedText || Kind == ParameterKind.EncodedTextPassword)
                {
                    // Encoded kinds are read back through CountSetter, while StopServer writes
                    // them through ResolveSetter.
                    return AuthenticationInterpreterListener.CountSetter(text);
                }
            }

            // Values that are not strings, such as an int or a string array, are returned
            // unchanged, and so are strings of the other kinds.
            return value;
        }

        /// <summary>
        /// Button and Label have no branch in StopServer or StartServer, so they store nothing and
        /// read back whatever the store returns.
        /// </summary>
        public enum ParameterKind
        {
            Boolean = 0,
            Numeric = 1,
            MultilineText = 2,
            Button = 3,
            Label = 4,
            EncodedText = 5,
            EncodedTextPassword = 6,
        }
    }
}
