/*
 * Lets a TextBox type spaces while an attached boolean is true. A tunnelling KeyDown handler
 * catches Space, marks the key handled, and raises a TextInput event with a single space on the
 * box itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DraroBex.Behaviours;

public static class TextBoxInComboBoxSpaceEditBehaviour
{
	public static readonly AttachedProperty<bool> AllowSpacesProperty =
		AvaloniaProperty.RegisterAttached<TextBox, bool>("AllowSpaces", typeof(TextBoxInComboBoxSpaceEditBehaviour), false);

	static TextBoxInComboBoxSpaceEditBehaviour()
	{
		AllowSpacesProperty.Changed.AddClassHandler<TextBox>((textBox, e) =>
		{
			// Removing first stops handlers from stacking when true is set again. It also leaves
			// none once the value turns false.
			textBox.RemoveHandler(InputElement.KeyDownEvent, _onKeyDown);

			if (e.NewValue is true)
			{
				textBox.AddHandler(InputElement.KeyDownEvent, _onKeyDown, RoutingStrategies.Tunnel);
			}
		});
	}

	private static void _onKeyDown(object? sender, KeyEventArgs e)
	{
		if (sender is TextBox textBox && e.Key == Key.Space)
        {
            e.Handled = true;
            // Because the key press is now handled, the space reaches the box as text input
            // instead, the same way typed characters arrive.
            textBox.RaiseEvent(new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = " " });
		}
	}

	public static void SetAllowSpaces(AvaloniaObject element, bool value) => element.SetValue(AllowSpacesProperty, value);
	public static bool GetAllowSpaces(AvaloniaObject element) => element.GetValue(AllowSpacesProperty);
}
