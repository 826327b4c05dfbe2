using System;

namespace CloudClient.Export
{
    /// <summary>
    /// Object with details about how much byte were transfered sofar (bytes), including session bytes
    /// and percentage value
    /// </summary>
    public class TransferProgressChangedEventArgs
    {
        /// <summary>
        /// Totals include earlier sessions; SessionTransferred counts this session only.
        /// </summary>
        public Int64 BytesTransferred;
        public Int64 TotalBytesToTransfer;
        public int ProgressPercentage;
        public Int64 SessionTransferred;

        public TransferProgressChangedEventArgs(Int64 totalBytesTransfered, Int64 totalBytesToTransfer, Int64 sessionBytesTransfered)
        {
            BytesTransferred = totalBytesTransfered;
            TotalBytesToTransfer = totalBytesToTransfer;
            SessionTransferred = sessionBytesTransfered;
            if (totalBytesToTransfer > 0)
            {
                // Multiplied before dividing so integer division keeps precision, e.g. 50 of 200
                // bytes gives 25; a zero or negative total gives 0.
                this.ProgressPercentage = (int)((100 * totalBytesTransfered) / totalBytesToTransfer);
            }
            else
            {
                this.ProgressPercentage = 0;
            }
        }
    }
}
