/*
 * Stores an item's identifier, name, user, size and date behind properties that anyone can read
 * but only derived classes can set, and keeps one boolean flag. Derived classes fill these values
 * in through the protected setters. The flag is set through OrderCallback and read back through
 * EnableCallback.
 */
using System;

namespace AirExplorer.Composer
{
    public class ClassClassComp
    {
        private string instanceCode;

        private string databaseCode;

        private string singletonCode;

        private long m_TokenizerCode;

        private DateTime _AdvisorCode;

        private bool _IdentifierCode;

        public string Id
        {
            get
            {
                return instanceCode;
            }
            protected set
            {
                instanceCode = value;
            }
        }

        public string Name
        {
            get
            {
                return databaseCode;
            }
            protected set
            {
                databaseCode = value;
            }
        }

        public string User
        {
            get
            {
                return singletonCode;
            }
            protected set
            {
                singletonCode = value;
            }
        }

        public long Size
        {
            get
            {
                return m_TokenizerCode;
            }
            protected set
            {
                m_TokenizerCode = value;
            }
        }

        /// <summary>
        /// Until a derived class assigns it, Date holds default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _AdvisorCode;
            }
            protected set
            {
                _AdvisorCode = value;
            }
        }

        /// <summary>
        /// Returns whatever was last passed to OrderCallback, or false if OrderCallback has never
        /// been called, because a bool field starts as false.
        /// </summary>
        public bool EnableCallback()
        {
            return _IdentifierCode;
        }

        protected void OrderCallback(bool issetup)
        {
            _IdentifierCode = issetup;
        }
    }
}
