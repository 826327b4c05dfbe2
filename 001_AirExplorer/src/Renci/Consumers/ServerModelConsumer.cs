using AirExplorer.Dictionaries;
using AirExplorer.Items;

namespace Renci.Consumers
{
    /// <summary>
    /// Base result of a cloud call: a success flag, a result code, an error text and an optional
    /// payload in Reference. Its truth value comes from FlushBatchProxy, not from the Success
    /// property.
    /// </summary>
    public abstract class ServerModelConsumer
    {
        #region Fields

        string m_ConsumerPredicate;
        CloudResultCode printerPredicate;

        object m_AttrPredicate;
        bool exceptionPredicate;

        #endregion

        #region Properties

        public string Error
        {
            get { return m_ConsumerPredicate; }
            set { m_ConsumerPredicate = value; }
        }

        public CloudResultCode ResultCode
        {
            get { return printerPredicate; }
            set { printerPredicate = value; }
        }

        public object Reference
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

        public abstract bool FlushBatchProxy();

        #endregion

        public enum CloudResultCode
        {
            Ok,
            Error
        }

        /// <summary>
        /// Lets callers write "if (!result)"; a null instance throws here because FlushBatchProxy
        /// is called on it.
        /// </summary>
        public static implicit operator bool(ServerModelConsumer i)
        {
            return i.FlushBatchProxy();
        }

        /// <summary>
        /// Lets a method declared to return this type return true or false; false carries no error
        /// text.
        /// </summary>
        public static implicit operator ServerModelConsumer(bool isvalue)
        {
            if (isvalue)
            {
                return new ParserPredicate();
            }
            else
            {
                return new SerializerWrapperItem(null);
            }
        }
    }
}
