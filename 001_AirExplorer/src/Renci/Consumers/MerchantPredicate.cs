using AirExplorer.Items;

namespace Renci.Consumers
{
    /// <summary>
    /// Failure result with the fixed error text "Session expired".
    /// </summary>
    public class MerchantPredicate : SerializerWrapperItem
    {
        public MerchantPredicate() : base("Session expired")
        {
        }
    }
}
