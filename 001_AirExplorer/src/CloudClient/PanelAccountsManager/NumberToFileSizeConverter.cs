/*
 * Turns a byte count bound in WPF into text such as "1.5 MB" using powers of 1024. LoginServer
 * gives code the same formatting, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CloudClient.PanelAccountsManager
{
    public class NumberToFileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long _bytes;

            if (value is long) _bytes = (long)value;
            else _bytes = (long)(ulong)value;

            string[] _units = new string[] { " B", " KB", " MB", " GB", " TB", " PB", " EB" };
            // Zero and negative sizes both give an empty string.
            if (_bytes <= 0) return "";

            long absoluteBytes = Math.Abs(_bytes);
            // The floor of log base 1024 picks the unit. For 1,572,864 bytes the log is about
            // 2.06, so the index is 2, and 1,572,864 / 1024² = 1.5 gives "1.5 MB"; the range of
            // long keeps the index at 6 or below.
            int _iterations = System.Convert.ToInt32(Math.Floor(Math.Log(absoluteBytes, 1024)));
            double adjustedSize = Math.Round((absoluteBytes / Math.Pow(1024, _iterations)), 1);
            return (Math.Sign(_bytes) * adjustedSize) + _units[_iterations];
        }

        public string LoginServer(long bytes)
        {
            return (string)this.Convert(bytes, typeof(string), null, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
