using System;
using System.Runtime.InteropServices;

// Missing in the part; written from the login form's calls: the User-Agent of its requests to the
// sign-in page (the second one carries the login page's t and the challenge), and the clearing of
// the embedded browser's state before the sign-in (it ends the browser session, so no cookie of an
// earlier sign-in is sent).
namespace CloudClientCloud4Shared
{
    internal static class WebHelper
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        internal static void ClearBrowserCache()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        internal static string GetUserAgent()
        {
            return "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
        }

        internal static string GetLoginUserAgent(string t, string challenge, string extra)
        {
            return GetUserAgent() + " t/" + t + " challenge/" + challenge + extra;
        }
    }
}
