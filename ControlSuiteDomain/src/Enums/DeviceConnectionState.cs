/*
 * Connection states whose member order differs from ConnectionStatusType, which IDevice reports.
 */
namespace ControlSuiteDomain.Enums;

public enum DeviceConnectionState
{
    Connected,
    Disconnected,
    TimedOut
}
