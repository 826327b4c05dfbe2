/*
 * WPF binding converter that shows an element only when the bound value is a non-empty string;
 * null, empty or non-string values collapse it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace CloudClient.PanelAccountsManager
{
    public class StringVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
