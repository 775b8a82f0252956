/*
 * Exposes one ICommand property for pausing a recording.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface IPauseRecordingAction
    {
        ICommand PauseRecordingCommand { get; }
    }
}
