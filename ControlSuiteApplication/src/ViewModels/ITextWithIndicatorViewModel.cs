/*
 * Heading and value text shown with active and paused indicator flags, with change notification.
 */
using System.ComponentModel;



namespace ControlSuiteApplication.ViewModels
{
    public interface ITextWithIndicatorViewModel : INotifyPropertyChanged
    {
        string Heading { get; }
        string Value { get; }
        bool IsActive { get; }
        bool IsPaused { get; }
    }
}
