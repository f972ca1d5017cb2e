/*
 * Returns Visible when the first bound value is true, and otherwise passes the second value's
 * Visibility through. Any other input, such as the wrong count or wrong types, yields
 * DependencyProperty.UnsetValue so the binding falls back to its default. ConvertBack throws, so
 * the converter works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;

public sealed class MultiBoolVisibilityConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (values.Length == 2)
        {
            object obj = values[0];
            if (obj is bool flag)
            {
                obj = values[1];
                if (obj is System.Windows.Visibility visibility)
                {
                    if (flag)
                    {
                        return System.Windows.Visibility.Visible;
                    }
                    return visibility;
                }
            }
        }
        return System.Windows.DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }

}
