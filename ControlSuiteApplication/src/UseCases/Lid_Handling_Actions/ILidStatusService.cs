namespace ControlSuiteApplication.UseCases.Lid_Handling_Actions
{
    /// <summary>
    /// Marker for the lid watcher: resolving it builds LidStatusService, which subscribes to the
    /// device's lid status changes.
    /// </summary>
    public interface ILidStatusService
    {
    }
}
