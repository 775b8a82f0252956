/*
 * Exposes one ICommand property for resuming a paused recording.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface IResumeRecordingAction
    {
        ICommand ResumeRecordingCommand { get; }
    }
}
