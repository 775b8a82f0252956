/*
 * When an attached integer on a container is set to a positive value, this scrolls to the first
 * recording-details field whose view model shows a validation error and focuses it. After posting
 * to the UI thread, the search walks the container's visual descendants in order. It then focuses
 * the first TextBox inside the field it found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlSuiteApplication.ViewModels;
using DraroBex.Views.TemplatedControls;

namespace DraroBex.Behaviours;

public static class FocusFirstInvalidFieldBehaviour
{
    public static readonly AttachedProperty<int> FocusTriggerProperty =
        AvaloniaProperty.RegisterAttached<Control, int>("FocusTrigger", typeof(FocusFirstInvalidFieldBehaviour));

    public static void SetFocusTrigger(Control element, int value)
    {
        element.SetValue(FocusTriggerProperty, value);
    }

    public static int GetFocusTrigger(Control element)
    {
        return element.GetValue(FocusTriggerProperty);
    }

    static FocusFirstInvalidFieldBehaviour()
    {
        FocusTriggerProperty.Changed.AddClassHandler<Control>(_onFocusTriggerChanged);
    }

    private static void _onFocusTriggerChanged(Control container, AvaloniaPropertyChangedEventArgs e)
    {
        // Zero and negative values are ignored. Setting the same number again raises no change, so
        // each new request needs a different positive value, for example going from 1 to 2.
        if (e.NewValue is not int triggerValue || triggerValue <= 0) return;

        Dispatcher.UIThread.Post(() =>
        {
            var firstErrorField = container.GetVisualDescendants()
                .Where(visual => visual is RecordingDetailsTextBox || visual is RecordingDetailsNumericUpDown)
                .OfType<Control>()
                .FirstOrDefault(field => field.DataContext is IRecordingDetailsFieldViewModel { IsValidationVisible: true });

            if (firstErrorField is null) return;

            firstErrorField.BringIntoView();
            // The field is a templated wrapper, so focus goes to its first inner TextBox. If it
            // has none, nothing is focused.
            firstErrorField.GetVisualDescendants().OfType<TextBox>().FirstOrDefault()?.Focus();
        });
    }
}
