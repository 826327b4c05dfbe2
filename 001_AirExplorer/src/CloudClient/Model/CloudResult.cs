namespace CloudClient.Model
{
    /// <summary>
    /// Success result; ResultInfo starts null and callers may set it to pass a marker.
    /// </summary>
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
            // Uses the Ok code like CloudResultOk, so callers must test IsOk() rather than
            // ResultCode to detect failure.
            ResultCode = CloudResultCode.Ok;
            ResultInfo = error;
        }

        public override bool IsOk()
        {
            return false;
        }
    }
}
