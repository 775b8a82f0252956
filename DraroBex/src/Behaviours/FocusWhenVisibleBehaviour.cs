/*
 * Lets a TextBox focus itself and select all its text each time it becomes visible, enabled by an
 * attached boolean. The change handler subscribes to the box's own PropertyChanged event, and that
 * handler reacts only to IsVisible turning true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace DraroBex.Behaviours;

public static class FocusWhenVisibleBehaviour
{
    public static readonly AttachedProperty<bool> FocusWhenVisibleProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("FocusWhenVisible", typeof(FocusWhenVisibleBehaviour));

    public static void SetFocusWhenVisible(TextBox element, bool value)
    {
        element.SetValue(FocusWhenVisibleProperty, value);
    }

    public static bool GetFocusWhenVisible(TextBox element)
    {
        return element.GetValue(FocusWhenVisibleProperty);
    }

    static FocusWhenVisibleBehaviour()
    {
        FocusWhenVisibleProperty.Changed.AddClassHandler<TextBox>((textBox, e) =>
        {
            // Unsubscribing first keeps at most one subscription per box. When the value turns
            // false, no subscription is left.
            textBox.PropertyChanged -= _onTextBoxPropertyChanged;

            if (e.NewValue is true)
            {
                textBox.PropertyChanged += _onTextBoxPropertyChanged;
            }
        });
    }

    private static void _onTextBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (sender is TextBox textBox 
            && e.Property == Visual.IsVisibleProperty 
            && e.NewValue is true)
        {
            // Focus and SelectAll are deferred until after the IsVisible change has been handled.
            Dispatcher.UIThread.Post(() =>
            {
                textBox.Focus();
                textBox.SelectAll();
            });
        }
    }
}
