namespace ControlSuiteDomain.Entities;

using System;

/// <summary>
/// Interface for a single device setting with staging support.
/// </summary>
public interface IStagedDeviceSetting
{
    /// <summary>
    /// Set to true if the stagedValue can be converted to an integer else false and Staged Setting is invalid.
    /// This includes states where the stagedValue is invalid plus when the stagedValue is an invalid integer.
    /// </summary>
    bool IsValid { get; set; }

    /// <summary>
    /// True value of setting which currently applied to the device.
    /// </summary>
    int Value { get; set; }

    /// <summary>
    /// Convert an int to string to send to the device.
    /// </summary>
    bool IntToStringConverter(int intForm, out string output);

    /// <summary>
    /// Convert a string from the device to an int.
    /// </summary>
    bool StringToIntConverter(string stringForm, out int output);

    /// <summary>
    /// Triggers when the validity of the setting changes.
    /// </summary>
    event EventHandler<bool> ValidityChanged;
}
