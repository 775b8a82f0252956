/*
 * Six status values: success, failed, disconnected, calibrating, leak, error.
 */
namespace ControlSuiteApplication.ViewModels
{
    public enum Status
    {
        Success,
        Failed,
        Disconnected,
        Calibrating,
        Leak,
        Error
    }
}
