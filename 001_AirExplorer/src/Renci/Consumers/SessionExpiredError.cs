/*
 * A CloudResultError whose message is fixed to "Session expired".
 */
using CloudClient.Model;

namespace Renci.Consumers
{
    public class SessionExpiredError : CloudResultError
    {
        public SessionExpiredError() : base("Session expired")
        {
        }
    }
}
