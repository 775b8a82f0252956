/*
 * Negates a boolean in both directions, so two-way bindings can drive the opposite flag.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DraroBex.Converters;

public class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or non-boolean input gives false, not true.
        return value is bool boolValue && !boolValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool boolValue && !boolValue;
    }
}
