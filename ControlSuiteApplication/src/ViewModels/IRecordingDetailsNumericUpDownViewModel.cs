/*
 * Numeric recording field with a nullable decimal value; by default the format is empty and input
 * is not restricted to integers.
 */
using Avalonia.Controls;

namespace ControlSuiteApplication.ViewModels;

public interface IRecordingDetailsNumericUpDownViewModel : IRecordingDetailsFieldViewModel
{
    decimal? NumericValue { get; set; }

    string NumberFormat => "";
    bool IsInteger => false;
}
