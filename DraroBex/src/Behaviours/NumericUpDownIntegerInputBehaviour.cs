using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using ControlSuiteApplication.ViewModels;

namespace DraroBex.Behaviours;

/// <summary>
/// Keeps a NumericUpDown's text to ASCII digits while its view model reports IsInteger; the view
/// model is checked on every input, so switching IsInteger takes effect at once.
/// </summary>
public static class NumericUpDownIntegerInputBehaviour
{
    public static readonly AttachedProperty<bool> EnforceIntegerInputProperty =
        AvaloniaProperty.RegisterAttached<NumericUpDown, bool>("EnforceIntegerInput", typeof(NumericUpDownIntegerInputBehaviour));

    public static void SetEnforceIntegerInput(NumericUpDown element, bool value) => element.SetValue(EnforceIntegerInputProperty, value);
    public static bool GetEnforceIntegerInput(NumericUpDown element) => element.GetValue(EnforceIntegerInputProperty);

    static NumericUpDownIntegerInputBehaviour()
    {
        EnforceIntegerInputProperty.Changed.AddClassHandler<NumericUpDown>((numericUpDown, e) =>
        {
            if (e.NewValue is not true) return;

            // NumericUpDown is a TemplatedControl, its internal TextBox only exists after the template has been applied.
            numericUpDown.TemplateApplied += (_, templateArguments) =>
            {
                if (templateArguments.NameScope.Find<TextBox>("PART_TextBox") is not { } innerTextBox)
                    return;

                bool _isIntegerContext()
                    => numericUpDown.DataContext is IRecordingDetailsNumericUpDownViewModel { IsInteger: true };

                // Preview prepare: swallow any TextInputEvent that introduces a non-digit before it mutates the TextBox.
                // Runs first, in the input pipeline, so the culturally-valid "." DecimalSeparator never enters view->VM.
                innerTextBox.AddHandler(
                    InputElement.TextInputEvent,
                    (_, textInputArguments) =>
                    {
                        if (!_isIntegerContext())
                            return;

                        // Minus signs are also blocked, so only whole numbers of zero or more can
                        // be typed.
                        if (textInputArguments.Text is { } textData && !textData.All(char.IsAsciiDigit))
                            textInputArguments.Handled = true;
                    },
                    RoutingStrategies.Tunnel,
                    handledEventsToo: false);

                // Belt-and-braces: strip any non-digit that still slipped through (paste, IME, etc.).
                innerTextBox.GetObservable(TextBox.TextProperty).Subscribe(text =>
                {
                    // Returning early on all-digit text also ends the loop that the assignment
                    // below causes by raising another Text change.
                    if (!_isIntegerContext()
                        || text is null
                        || text.All(char.IsAsciiDigit))
                        return;

                    // For example "12.5" becomes "125"; text with no digits at all becomes empty.
                    innerTextBox.Text = new string(text.Where(char.IsAsciiDigit).ToArray());
                });
            };
        });
    }
}
