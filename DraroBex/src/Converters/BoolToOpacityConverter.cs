/*
 * One-way converter that dims a bound element while a flag is set.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace DraroBex.Converters;

public class BoolToOpacityConverter : IValueConverter
{
    /// <summary>
    /// Null, non-boolean and false input all fall through to 1.0.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 如果 IsProcessing 为 true，透明度为 0.4；否则为 1（完全不透明）
        return value is bool isProcessing && isProcessing ? 0.4 : 1.0; 
    }

    /// <summary>
    /// A two-way binding through this converter fails when the target writes back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 不需要反向转换时，抛出异常
        throw new NotSupportedException();
    }
}
