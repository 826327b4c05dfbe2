using System;

namespace CloudClient.Model
{
    /// <summary>
    /// Base for a remote entry's name, size and dates; values are set only by subclasses.
    /// </summary>
    public abstract class IFileSystemItem
    {
        #region Fields

        string statePredicate;
        
        long _SpecificationPredicate;
        /// <summary>
        /// Default DateTime (year 1) when a subclass never sets it.
        /// </summary>
        DateTime itemPredicate;
        DateTime broadcasterPredicate;

        #endregion

        #region Properties

        public string Name
        {
            get { return statePredicate; }
            protected set { statePredicate = value;}
        }

        public long Size
        {
            get { return _SpecificationPredicate; }
            protected set { _SpecificationPredicate = value; }
        }

        public DateTime UpdatedTime
        {
            get { return itemPredicate; }
            protected set { itemPredicate = value; }
        }

        public DateTime CreatedTime
        {
            get { return broadcasterPredicate; }
            protected set { broadcasterPredicate = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Subclasses return the entry's full path.
        /// </summary>
        public abstract string FullPath { get; }

        #endregion
    }
}
