/*
 * A success result: result code Ok, a null Error, and FlushBatchProxy returning true.
 */
using Renci.Consumers;

namespace AirExplorer.Dictionaries
{
    public class ParserPredicate : ServerModelConsumer
    {
        public ParserPredicate()
        {
            ResultCode = CloudResultCode.Ok;
            Error = null;
        }

        public override bool FlushBatchProxy()
        {
            return true;
        }
    }
}
