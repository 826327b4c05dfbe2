/*
 * Holds an error message and a detail string in two fields. They are written through SetMessage
 * and SetDetail and read through Message and GetDetail.
 */
namespace App.Messages
{
    internal class ErrorInfo : pVAwFUO2cyr1NqA7eD3.ErrorBase
    {
        private string message;
        private string detail;

        /// <summary>
        /// Read-only; the only way to change the value is SetMessage.
        /// </summary>
        public string Message { get { return message; } }


        public void SetMessage(string value)
        {
            message = value;
        }

        public string GetDetail()
        {
            return detail;
        }

        public void SetDetail(string value)
        {
            detail = value;
        }
    }
}
