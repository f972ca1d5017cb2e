/*
 * Converts between bool and WPF Visibility for bindings: true shows an element, anything else
 * collapses it, and converting back gives true only for Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Launcher
{
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object Value, Type TargetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool input falls through to Collapsed instead of throwing.
            if (Value is bool)
            {
                bool Bool = (bool)Value;

                if (Bool)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type TargetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false.
            return value is Visibility && (System.Windows.Visibility)value == Visibility.Visible;
        }
    }
}
