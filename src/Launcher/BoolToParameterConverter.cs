/*
 * Returns true only when the value is a bool equal to the bool parsed from the string parameter,
 * otherwise false; ConvertBack applies the identical test.
 */
using System.Globalization;
using System.Windows.Data;

namespace Launcher
{
    public sealed class BoolToParameterConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // bool.Parse throws on a parameter string other than "True" or "False" (either case),
            // while a non-bool value or non-string parameter simply yields false.
            if (value is bool && parameter is string p && bool.Parse(p) is var b && (bool)value == b) return true;
            else return false;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && parameter is string p && bool.Parse(p) is var b && (bool)value == b) return true;
            else return false;
        }
    }
}
