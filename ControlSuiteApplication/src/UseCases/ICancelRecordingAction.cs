/*
 * Exposes one ICommand property for cancelling a recording.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface ICancelRecordingAction
    {
        ICommand CancelRecordingCommand { get; }
    }
}
