using Avalonia;
using Avalonia.Controls;
using ControlSuiteApplication.ViewModels;

namespace DraroBex.Behaviours;

/// <summary>
/// Pushes the parsed text of a NumericUpDown into its view model on every edit instead of waiting
/// for the control to commit.
/// </summary>
public static class NumericUpDownLiveValueBehaviour
{
    public static readonly AttachedProperty<bool> ForwardWhileTypingProperty =
        AvaloniaProperty.RegisterAttached<NumericUpDown, bool>("ForwardWhileTyping", typeof(NumericUpDownLiveValueBehaviour));

    public static void SetForwardWhileTyping(NumericUpDown element, bool value) => element.SetValue(ForwardWhileTypingProperty, value);
    public static bool GetForwardWhileTyping(NumericUpDown element) => element.GetValue(ForwardWhileTypingProperty);

    static NumericUpDownLiveValueBehaviour()
    {
        ForwardWhileTypingProperty.Changed.AddClassHandler<NumericUpDown>((numericUpDown, e) =>
        {
            if (e.NewValue is not true) return;

            // NumericUpDown is a TemplatedControl, its internal TextBox only exists after the template has been applied.
            numericUpDown.TemplateApplied += (_, templateArguments) =>
            {
                if (templateArguments.NameScope.Find<TextBox>("PART_TextBox") is not { } innerTextBox)
                    return;

                // Avalonia intentionally does not mirror partial TextBox input to the bound Value (LostFocus/Enter only).
                // Forward each keystroke's parsed value live so the View Model (and unit label / mode dependent like the
                // unit toggle) refresh as the user types, regardless of the framework's lazy binding semantics.
                innerTextBox.GetObservable(TextBox.TextProperty).Subscribe(text =>
                {
                    // Set back to false, the property stops the forwarding.
                    if (!GetForwardWhileTyping(numericUpDown) || numericUpDown.DataContext is not IRecordingDetailsNumericUpDownViewModel viewModel)
                        return;

                    // Parsing uses the invariant culture, so "1.5" gives 1.5 while "1,5", empty
                    // text or a lone "-" give null and clear the value.
                    decimal? liveValue = decimal.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal parsed) ? parsed : null;

                    // Writing only on change keeps an unchanged value from raising change
                    // notifications in the view model.
                    if (viewModel.NumericValue != liveValue)
                        viewModel.NumericValue = liveValue;
                });
            };
        });
    }
}
