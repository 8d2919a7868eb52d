/*
 * Converts a bool binding value into a brush, light blue for true and transparent for false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JalreRix.ViewModel.Convertor;

public class BoolToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value is unboxed to bool, so a null or non-bool value throws here; a new brush is
        // made on every call.
        if ((bool)value)
        {
            return new SolidColorBrush(Colors.LightBlue); // true 时的颜色
        }
        else
        {
            return new SolidColorBrush(Colors.Transparent); // false 时的颜色
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
