/*
 * Hides a button's flyout when an attached boolean on that button becomes true, so a binding can
 * close the flyout. The static constructor wires one change handler for all buttons, and only a
 * change to true acts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace DraroBex.Behaviours;

public static class CloseFlyoutBehaviour
{
    public static readonly AttachedProperty<bool> CloseTriggerProperty =
        AvaloniaProperty.RegisterAttached<Button, bool>("CloseTrigger", typeof(CloseFlyoutBehaviour));

    public static void SetCloseTrigger(Button element, bool value)
    {
        element.SetValue(CloseTriggerProperty, value);
    }

    public static bool GetCloseTrigger(Button element)
    {
        return element.GetValue(CloseTriggerProperty);
    }

    static CloseFlyoutBehaviour()
    {
        CloseTriggerProperty.Changed.AddClassHandler<Button>(_onCloseTriggerChanged);
    }

    private static void _onCloseTriggerChanged(Button button, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true)
            return;

        // Posting runs the hide after the property change has finished. A button without a flyout
        // is skipped.
        Dispatcher.UIThread.Post(() => button.Flyout?.Hide());
    }
}
