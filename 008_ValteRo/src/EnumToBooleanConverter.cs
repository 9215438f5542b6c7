using System;
using System.Globalization;
using System.Windows.Data;

namespace ValteRo
{
    /// <summary>
    /// Binds a radio button to one member of an enum property: the button is checked while the
    /// property holds the member named by the converter parameter, and checking it sets that
    /// member. Unchecking sets nothing, as the checked button of the group sets the new value.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
