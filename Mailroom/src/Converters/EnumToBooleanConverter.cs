using System;
using System.Globalization;
using System.Windows.Data;

namespace Mailroom.Converters
{
    /// <summary>
    /// True when the bound enum value has the name given as the parameter.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
