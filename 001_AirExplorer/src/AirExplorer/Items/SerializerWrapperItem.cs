/*
 * A failure result: result code Error, the given text as Error, and FlushBatchProxy returning
 * false.
 */
using Renci.Consumers;

namespace AirExplorer.Items
{
    public class SerializerWrapperItem : ServerModelConsumer
    {
        public SerializerWrapperItem(string value)
        {
            ResultCode = CloudResultCode.Error;
            Error = value;
        }

        public override bool FlushBatchProxy()
        {
            return false;
        }
    }
}
