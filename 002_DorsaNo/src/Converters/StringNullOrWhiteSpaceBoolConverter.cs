using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorsaNo.Converters
{
    /// <summary>
    /// True when the string has text, so a view bound through it shows only then.
    /// </summary>
    public class StringNullOrWhiteSpaceBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
