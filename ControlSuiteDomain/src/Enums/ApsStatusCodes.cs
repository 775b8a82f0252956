/*
 * States reported through IDevice.ApsStatus and its ApsStatusChanged event.
 */
namespace ControlSuiteDomain.Enums;

public enum ApsStatusCodes
{
    Uninitialised,
    Calibrating,
    Active,
    Error,
    Standby,
    Leak,
    MovingHome
}
