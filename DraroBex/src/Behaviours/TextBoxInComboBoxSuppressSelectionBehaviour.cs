/*
 * While an attached boolean is true, every pointer press and release tunnelling through the
 * control is marked handled. Since the handler runs at this control in the tunnel phase,
 * descendants receive these events already handled. One shared handler serves both events and is
 * removed when the value turns false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DraroBex.Behaviours;

public static class TextBoxInComboBoxSuppressSelectionBehaviour
{
	public static readonly AttachedProperty<bool> SuppressSelectionProperty =
		AvaloniaProperty.RegisterAttached<Control, bool>(
			"SuppressSelection",
			typeof(TextBoxInComboBoxSuppressSelectionBehaviour),
			false);

	static TextBoxInComboBoxSuppressSelectionBehaviour()
	{
		SuppressSelectionProperty.Changed.AddClassHandler<Control>(_onSuppressSelectionChanged);
	}

	private static void _onSuppressSelectionChanged(Control control, AvaloniaPropertyChangedEventArgs e)
	{
		// Any value other than true, including a cleared property that falls back to false,
		// removes both handlers.
		if (e.NewValue is bool suppress && suppress)
		{
			control.AddHandler(
				InputElement.PointerPressedEvent,
				_onPointerPressedOrReleased,
				RoutingStrategies.Tunnel);

			control.AddHandler(
				InputElement.PointerReleasedEvent,
				_onPointerPressedOrReleased,
				RoutingStrategies.Tunnel);
		}
		else
		{
			control.RemoveHandler(
				InputElement.PointerPressedEvent,
				_onPointerPressedOrReleased);

			control.RemoveHandler(
				InputElement.PointerReleasedEvent,
				_onPointerPressedOrReleased);
		}
	}

	public static void SetSuppressSelection(Control obj, bool value) => obj.SetValue(SuppressSelectionProperty, value);

	public static bool GetSuppressSelection(Control obj) => obj.GetValue(SuppressSelectionProperty);

	private static void _onPointerPressedOrReleased(object? sender, RoutedEventArgs e)
	{
		// Once marked handled, the event skips later handlers unless they registered for handled
		// events too.
		e.Handled = true;
	}
}
