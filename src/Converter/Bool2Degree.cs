/*
 * Maps a bool to 180 (true) or 0 (false) for a binding, and back.
 */
using System.Globalization;

namespace zendavio.time.Converter;

public class Bool2Degree : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if ((bool)value)
        {
            return 180;
        }
        else
        {
            return 0;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only exactly 180 converts back to true; 90 or 179.9 give false.
        if (System.Convert.ToDouble(value) == 180)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
