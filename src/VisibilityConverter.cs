/*
 * Multi-binding converter that forces Visible when the first value is true and otherwise passes
 * through the second value's Visibility.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

public sealed partial class VisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length == 2)
        {
            object obj = values[0];
            if (obj is bool)
            {
                bool flag = (bool)obj;
                obj = values[1];
                if (obj is Visibility)
                {
                    Visibility visibility = (Visibility)obj;
                    if (flag)
                    {
                        return Visibility.Visible;
                    }
                    return visibility;
                }
            }
        }
        // Any other count or types return UnsetValue, which WPF treats as no value from the
        // binding.
        return DependencyProperty.UnsetValue;
    }
}
