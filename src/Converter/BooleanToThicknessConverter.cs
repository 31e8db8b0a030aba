using System.Globalization;

namespace zendavio.time.Converter;

public class BooleanToThicknessConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b && b)
        {
            return new Thickness(0, 0, 0, 5);
        }
        else
        {
            return new Thickness(0);
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
