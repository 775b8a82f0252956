using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Free-text recording metadata field.
    /// </summary>
    public interface IRecordingDetailsTextBoxViewModel : IRecordingDetailsFieldViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Text the user entered, bound two-way to the view.
        /// </summary>
        string TextBoxText { get; set; }
        /// <summary>
        /// Required in AXAML to limit character input on textboxes
        /// </summary>
        int MaxCharacterLength { get; }
    }
}
