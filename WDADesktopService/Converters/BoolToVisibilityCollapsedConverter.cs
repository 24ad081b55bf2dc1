/*
 * Turns a bool binding value into a WPF Visibility: true shows the element, and false or null
 * collapses it so it takes no layout space. A converter parameter of "true" flips the test, and
 * conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WDADesktopService.Converters
{
    public class BoolToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inverse = false;

            // The parameter counts only when its text equals "true", ignoring case, so "false" or
            // any other text leaves inverse off and Parse only ever sees parsable text.
            if (parameter != null && string.Equals(parameter.ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
            {
                inverse = Boolean.Parse(parameter.ToString());
            }

            // A null value collapses even when inverted, and a non-bool value throws on the cast.
            if (value != null && (inverse ? !(bool)value : (bool)value))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
