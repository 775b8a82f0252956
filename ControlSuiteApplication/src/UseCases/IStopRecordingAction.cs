/*
 * Exposes one ICommand property for stopping the current recording.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface IStopRecordingAction
    {
        ICommand StopRecordingCommand { get; }
    }
}
