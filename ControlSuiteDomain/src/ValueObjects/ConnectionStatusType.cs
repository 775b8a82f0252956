namespace ControlSuiteDomain.ValueObjects;

/// <summary>
/// Indicates whether the device is successfully communicating or not.
/// </summary>
public enum ConnectionStatusType
{
    /// <summary>
    /// Connected is 0, so a default ConnectionStatusType reads as Connected.
    /// </summary>
    Connected,
    TimedOut,
    Disconnected
}
