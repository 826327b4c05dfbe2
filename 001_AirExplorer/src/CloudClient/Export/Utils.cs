/*
 * Static helpers for the client. They check for a login, return the version and program name, look
 * up localized strings and quote strings as JavaScript literals. They also pass delegates to
 * AccountResolver, protect strings for the current Windows user and set Range headers on
 * HttpWebRequest. RunOnUIThread calls BlockifRunningOnComdLine first and throws while
 * authentication is still required. ProtectString and UnProtectString work as a pair: the Base64
 * text one returns is what the other takes, so their entropy bytes and scope must stay identical.
 * A CryptographicException in ProtectString, or any exception in UnProtectString, is logged and
 * becomes an empty string.
 */
using CloudClient.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace CloudClient.Export
{
    public static class Utils
    {
        /// <summary>
        /// Check if requires authentication, and if running on commmand line, display message
        /// </summary>
        public static bool BlockifRunningOnComdLine()
        {
            // Returns true whenever the app context reports that authentication is required, and
            // shows the message first. Whether to stop is left to the caller.
            if (AppServices.AppContext.Instance.AuthenticationRequired)
            {
                Shell.ConsoleOutput.Show("Authentication required, please login using the " + StringUtils.SizeFormatter.ProgramNameLong + " interface", false);
                return true;
            }
            return false;
        }

        public static string Version
        {
            get { return StringUtils.SizeFormatter.ProgramVersion; }
        }

        public static string ProgramNameShort
        {
            get { return StringUtils.SizeFormatter.ProgramNameLong; }
        }

        /// <summary>
        /// Translation on the fly
        /// </summary>
        /// <param name="stringVariableName">string variable name to be translated</param>
        /// <returns>the translated string</returns>
        public static string GetGlobalizationString(string stringVariableName)
        {
            return Localization2.Localizer.GetInstance().Translate(stringVariableName);
        }

        /// <summary>
        /// Translation with place holder
        /// </summary>
        /// <param name="stringVariableName">string variable name to be translated</param>
        /// <param name="parameters">parameters to be replaced</param>
        /// <returns>translated string</returns>
        public static string GetGlobalizationString(string stringVariableName, object[] parameters)
        {
            // TranslateFormat fills the translated text's placeholders from parameters in order.
            return Localization2.Localizer.GetInstance().TranslateFormat(stringVariableName, parameters);
        }

        /// <summary>
        /// Gives a read-only text box of a properties window the window's background, so it reads as a label
        /// </summary>
        public static void FormatReadOnlyTextBox(System.Windows.Forms.TextBox textBox)
        {
            textBox.BackColor = System.Drawing.SystemColors.Control;
        }

        public static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = (int)c;
                        // Char 127 fails the test i > 127, so it is copied as is.
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append("\"");

            return sb.ToString();
        }

        /// <summary>
        /// Runs a delegate on the UI thread
        /// </summary>
        public static Object RunOnUIThread(Delegate del)
        {
            // Throws before the delegate is passed on when BlockifRunningOnComdLine reports that
            // authentication is required; that call has already shown the console message.
            if (BlockifRunningOnComdLine())
            {
                throw new Exception("Login via " + StringUtils.SizeFormatter.ProgramNameShort + " required");
            }

            //can potentially block until user input
            return AccountResolver.Instance.Invoke(del);
        }

        #region PROTECTED STRINGS

        /// <summary>
        /// Protect sensitive string
        /// </summary>
        public static string ProtectString(string str)
        {
            // Empty input maps to empty output without calling ProtectedData, which
            // UnProtectString mirrors.
            if (str.Length == 0) return "";

            byte[] strBytes = Encoding.UTF8.GetBytes(str);

            // Additional entropy
            byte[] entropy = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 };
            try
            {
                // CurrentUser scope ties the result to this Windows user: it can be unprotected
                // only under the same account and with the same entropy bytes.
                return Convert.ToBase64String(ProtectedData.Protect(strBytes, entropy, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException ex)
            {
                // On failure the error is logged and an empty string is returned, so callers can't
                // tell a failure from empty input.
                Log.Instance.DoLog(Log.LogImportance.Normal, "Could not encrypt user information: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Unprotect sensitive string
        /// </summary>
        public static string UnProtectString(string str)
        {
            if (str.Length == 0) return "";

            try
            {
                // Invalid Base64 throws FormatException, which the general catch below also
                // handles.
                byte[] strBytes = Convert.FromBase64String(str);

                // Additional entropy
                byte[] entropy = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 };
                // Entropy and scope must match ProtectString exactly, or Unprotect throws and an
                // empty string comes back.
                byte[] decryptedBytes = ProtectedData.Unprotect(strBytes, entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                Log.Instance.DoLog(Log.LogImportance.Normal, "Could not decrypt user information: " + ex.Message);
                return "";
            }
        }
        #endregion

        #region WEB REQUEST

        /// <summary>
        /// Adds known long ranges to a web request
        /// </summary>
        /// <param name="start"></param>
        /// <param name="request"></param>
        public static void AddRangeToHttpRequest(long start, HttpWebRequest request)
        {
            // HttpWebRequest.AddRange here takes an int offset, so offsets from int.MaxValue
            // upward are written as a raw header. This uses the non-public AddWithoutValidate,
            // found by reflection, which skips the restricted-header check on Range. For example,
            // start 3000000000 gives bytes=3000000000-.
            if (start >= int.MaxValue)
            {
                MethodInfo method = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic);
                string name = "Range";
                string value = string.Format("bytes={0}-", start);
                method.Invoke(request.Headers, new object[] { name, value });
            }
            else
            {
                // Smaller offsets use the public AddRange, giving an open-ended range such as
                // bytes=100- for start 100.
                request.AddRange((int)start);
            }
        }

        /// <summary>
        /// Add known ranges to a web request
        /// </summary>
        /// <param name="start">Starting byte</param>
        /// <param name="end">Ending byte</param>
        /// <param name="request">Web request object</param>
        public static void AddRangeToHttpRequest(long start, long end, HttpWebRequest request)
        {
            if (request == null) { throw new ArgumentNullException("request"); }
            if (start < 0) { throw new ArgumentOutOfRangeException("start", "Starting byte cannot be less than 0."); }
            // An end before start makes the range open-ended: start 500, end 100 gives bytes=500-,
            // while start 0, end 499 gives bytes=0-499, the first 500 bytes inclusive.
            if (end < start) { end = -1; }

            string rangeHeaderName = "Range";

            string rangeHeaderValue = string.Format("bytes={0}-{1}", start, (end == -1 ? "" : end.ToString()));

            // Uses AddWithoutValidate for every value, so long bounds on both ends are written
            // unchanged.
            MethodInfo method = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(request.Headers, new object[] { rangeHeaderName, rangeHeaderValue });
        }

        /// <summary>
        /// Extension method that returns the body of the error response as text. It returns null
        /// when there is no response or reading fails; the catch also covers a null Response.
        /// </summary>
        public static string ReadWebResult(this WebException ex)
        {
            try
            {
                using (var stream = ex.Response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
