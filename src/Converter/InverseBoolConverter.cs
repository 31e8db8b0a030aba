/*
 * Negates a bool for bindings in both directions; a null or non-bool value fails the cast and
 * throws.
 */
using System.Globalization;

namespace zendavio.time.Converter;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }
}
