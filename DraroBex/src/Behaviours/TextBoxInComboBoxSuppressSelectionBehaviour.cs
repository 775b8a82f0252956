using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DraroBex.Behaviours;

/// <summary>
/// Swallows pointer presses and releases on a control, so clicks never reach it or the controls
/// inside it.
/// </summary>
public static class TextBoxInComboBoxSuppressSelectionBehaviour
{
	public static readonly AttachedProperty<bool> SuppressSelectionProperty =
		AvaloniaProperty.RegisterAttached<Control, bool>(
			"SuppressSelection",
			typeof(TextBoxInComboBoxSuppressSelectionBehaviour),
			false);

	static TextBoxInComboBoxSuppressSelectionBehaviour()
	{
		SuppressSelectionProperty.Changed.AddClassHandler<Control>(_onClickTextBoxPropertyChanged);
	}

	private static void _onClickTextBoxPropertyChanged(Control control, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.NewValue is bool bool_value && bool_value)
		{
			// Setting true twice adds each handler twice; setting false removes them.
			control.AddHandler(
				InputElement.PointerPressedEvent,
				_onPointerPressed,
				RoutingStrategies.Tunnel);

			control.AddHandler(
				InputElement.PointerReleasedEvent,
				_onPointerPressed,
				RoutingStrategies.Tunnel);
		}
		else
		{
			control.RemoveHandler(
				InputElement.PointerPressedEvent,
				_onPointerPressed);

			control.RemoveHandler(
				InputElement.PointerReleasedEvent,
				_onPointerPressed);
		}
	}

	public static void SetSuppressSelection(Control obj, bool value) => obj.SetValue(SuppressSelectionProperty, value);

	public static bool GetSuppressSelection(Control obj) => obj.GetValue(SuppressSelectionProperty);

	/// <summary>
	/// Shared by both the press and the release handlers.
	/// </summary>
	private static void _onPointerPressed(object? sender, RoutedEventArgs e)
	{
		e.Handled = true;
	}
}
