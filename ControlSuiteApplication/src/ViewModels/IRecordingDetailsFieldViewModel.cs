using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels;

/// <summary>
/// Interface for UI elements that provide a label for a recording details field.
/// </summary>
public interface IRecordingDetailsFieldViewModel : INotifyPropertyChanged
{
    public string Heading { get; }

    public string Watermark { get; }

    public bool IsValid { get; }

    public string ValidationMessage { get; }

    public bool IsValidationVisible { get; set; } 

    public bool IsEnabled { get; }

    public bool IsVisible { get; }

    /// <summary>
    /// Default implementation; only fields that grey out when a sample is selected override it.
    /// </summary>
    public bool IsDimmed => false;
}
