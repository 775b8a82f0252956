/*
 * Exposes one ICommand property, StartRecording, for starting a recording.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface IStartRecordingAction
    {
        ICommand StartRecording { get; }
    }
}
