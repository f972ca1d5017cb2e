/*
 * Reports whether a bound bool equals the bool written in the binding's converter parameter, and
 * answers the same comparison in both binding directions.
 */
namespace AddonManager
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public sealed class BoolToParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a bool, or a parameter that is missing or not a string, yields
            // false rather than an error.
            if (value is bool)
            {
                var flag = (bool)value;
                var text = parameter as string;
                if (text != null)
                {
                    // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                    // spaces allowed, and throws FormatException for any other text.
                    var flag2 = bool.Parse(text);
                    return flag == flag2;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                var text = parameter as string;
                if (text != null)
                {
                    var flag2 = bool.Parse(text);
                    // The back direction uses the same comparison: value true with parameter
                    // "False" returns false.
                    return flag == flag2;
                }
            }

            return false;
        }
    }
}
