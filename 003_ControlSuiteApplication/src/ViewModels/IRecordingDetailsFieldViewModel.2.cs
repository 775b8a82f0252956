using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Representation of a filename or sample in the recording metadata
    /// </summary>
    public interface IRecordingDetailsFieldViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Heading and watermark are settable so one implementation can serve several fields.
        /// </summary>
        string Heading { get; set; }
        bool IsValid { get; }
        /// <summary>
        /// Settable so fields can be locked during a recording.
        /// </summary>
        bool IsEnabled { get; set; }
        string Watermark { get; set; }
    }
}
