namespace ControlSuiteDomain.Entities;
using System.ComponentModel;

/// <summary>
/// Describes each of the possible setting values.
/// </summary>
public enum SampleRates
{
    /// <summary>
    /// Numeric values are fixed explicitly, so reordering members does not change stored or
    /// transmitted values.
    /// </summary>
    [Description("125 ksps")]
    Rate125KSps = 0,
    [Description("250 ksps")]
    Rate250KSps = 1,
    [Description("500 ksps")]
    Rate500KSps = 2
}
