using CloudClient.Model;

namespace Renci.Consumers
{
    /// <summary>
    /// Failure result with the fixed error text "Session expired".
    /// </summary>
    public class MerchantPredicate : CloudResultError
    {
        public MerchantPredicate() : base("Session expired")
        {
        }
    }
}
