/*
 * Makes Enter in a TextBox run an attached command. Setting the command installs a tunnelling
 * KeyDown handler. That handler reads the command back from the box on every key press, so a
 * replaced command works without rewiring.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Windows.Input;

namespace DraroBex.Behaviours;

public static class TextBoxInComboBoxEnterCommitBehaviour
{
	public static readonly AttachedProperty<ICommand?> CommitCommandProperty =
		AvaloniaProperty.RegisterAttached<TextBox, ICommand?>("CommitCommand", typeof(TextBoxInComboBoxEnterCommitBehaviour), null);

	static TextBoxInComboBoxEnterCommitBehaviour()
	{
		CommitCommandProperty.Changed.AddClassHandler<TextBox>((textBox, e) =>
		{
			// Remove existing handler first (in case the command property is being changed)
			textBox.RemoveHandler(InputElement.KeyDownEvent, _onKeyDown);

			// Add new handler when command is set
			if (e.NewValue is ICommand)
			{
				// With tunnel routing, the handler sees Enter before any bubbling handler on the
				// box or its ancestors.
				textBox.AddHandler(InputElement.KeyDownEvent, _onKeyDown, RoutingStrategies.Tunnel);
			}
		});
	}

	private static void _onKeyDown(object? sender, KeyEventArgs e)
	{
		if (sender is TextBox textBox && e.Key == Key.Enter)
		{
			e.Handled = true; // Prevent ComboBox from selecting item

			var command = GetCommitCommand(textBox);
			// Enter stays handled even when the command is null or cannot execute. In that case
			// nothing runs.
			if (command?.CanExecute(null) == true)
			{
				command.Execute(null);
			}
		}
	}

	public static void SetCommitCommand(AvaloniaObject element, ICommand? value) => element.SetValue(CommitCommandProperty, value);
	public static ICommand? GetCommitCommand(AvaloniaObject element) => element.GetValue(CommitCommandProperty);
}
