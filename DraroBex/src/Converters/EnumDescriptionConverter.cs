/*
 * One-way converter that shows an enum value as the string its GetDescription extension returns.
 */
using Avalonia.Data.Converters;
using ControlSuiteDomain.Enums;
using System;
using System.Globalization;
using Avalonia.Data;

namespace DraroBex.Converters;

public class EnumDescriptionConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Enum enumValue)
        {
            return enumValue.GetDescription();
        }
        // Null or non-enum input yields null rather than throwing.
        return null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // DoNothing leaves the source property unchanged when the target is edited.
        return BindingOperations.DoNothing;
    }
}
