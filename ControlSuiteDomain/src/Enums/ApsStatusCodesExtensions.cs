/*
 * Treats the Active, Standby and MovingHome status codes as operational; every other status
 * returns false.
 */
namespace ControlSuiteDomain.Enums
{
    public static class ApsStatusCodesExtensions
    {
        public static bool IsOperational(this ApsStatusCodes apsStatus) =>
            apsStatus
                is ApsStatusCodes.Active
                or ApsStatusCodes.Standby
                or ApsStatusCodes.MovingHome;
    }
}
