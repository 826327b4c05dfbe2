/*
 * Two concrete results. Success starts with no info, and an error carries its message in
 * ResultInfo. Each subclass returns a fixed IsOk value rather than reading ResultCode.
 */
namespace CloudClient.Model
{
    public class CloudResultOk : CloudResult
    {
        public CloudResultOk()
        {
            ResultCode = CloudResultCode.Ok;
            ResultInfo = null;
        }

        public override bool IsOk()
        {
            return true;
        }
    }

    public class CloudResultError : CloudResult
    {
        public CloudResultError(string error)
        {
            ResultCode = CloudResultCode.Error;
            ResultInfo = error;
        }

        public override bool IsOk()
        {
            return false;
        }
    }
}
