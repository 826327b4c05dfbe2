namespace CloudClient.Model
{
    /// <summary>
    /// Base result of a cloud call: a success flag, a result code, an error text and an optional
    /// payload in ResultObject. Its truth value comes from IsOk, not from the Success
    /// property.
    /// </summary>
    public abstract class CloudResult
    {
        #region Fields

        string m_ConsumerPredicate;
        CloudResultCode printerPredicate;

        object m_AttrPredicate;
        bool exceptionPredicate;

        #endregion

        #region Properties

        public string ResultInfo
        {
            get { return m_ConsumerPredicate; }
            set { m_ConsumerPredicate = value; }
        }

        public CloudResultCode ResultCode
        {
            get { return printerPredicate; }
            set { printerPredicate = value; }
        }

        public object ResultObject
        {
            get { return m_AttrPredicate; }
            set { m_AttrPredicate = value; }
        }

        public bool Success
        {
            get { return exceptionPredicate; }
            set { exceptionPredicate = value; }
        }

        #endregion

        #region Methods

        public abstract bool IsOk();

        #endregion

        public enum CloudResultCode
        {
            Ok,
            Error
        }

        /// <summary>
        /// Lets callers write "if (!result)"; a null instance throws here because IsOk
        /// is called on it.
        /// </summary>
        public static implicit operator bool(CloudResult i)
        {
            return i.IsOk();
        }

        /// <summary>
        /// Lets a method declared to return this type return true or false; false carries no error
        /// text.
        /// </summary>
        public static implicit operator CloudResult(bool isvalue)
        {
            if (isvalue)
            {
                return new CloudResultOk();
            }
            else
            {
                return new CloudResultError(null);
            }
        }
    }
}
