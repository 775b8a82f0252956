/*
 * Templated control that finds a TextBox named InputTextBox in its template, lets only digits,
 * minus and editing or navigation keys through, caps typing at five characters and selects all
 * text on focus. The handlers are attached in OnApplyTemplate, so nothing is filtered until the
 * template is applied.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DraroBex.Views.TemplatedControls;

public class DeviceControlsBoxTextBox : TemplatedControl
{
    private TextBox _textBox;
    
    public static readonly StyledProperty<object> IconProperty = AvaloniaProperty.Register<DeviceControlsBoxTextBox, object>(nameof(Icon));

    public object Icon
    {
        get => GetValue<object>(IconProperty);
        set => SetValue(IconProperty, value);
    }

    private void _onTextBoxFocused(object sender, FocusChangedEventArgs e)
    {
        // Posted at Input priority so SelectAll runs after the current focus handling finishes.
        Avalonia.Threading.Dispatcher.UIThread.Post(_textBox.SelectAll, Avalonia.Threading.DispatcherPriority.Input);
    }
    
    /// <summary>
    /// Editing and navigation keys return early and so bypass the five-character cap; digits and
    /// minus reach the cap check, and all other keys are blocked.
    /// </summary>
    private void _textBoxKeyDown(object sender, KeyEventArgs e)
    {
        // Allowed keys in textbox
        if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab 
            || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home 
            || e.Key == Key.End || e.Key == Key.Enter)
        {
            e.Handled = false;
            return;
        }
        
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) || 
              (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || 
              (e.Key == Key.Subtract || e.Key == Key.OemMinus))
        {
            // Allows only numbers 0-9 on the keyboard
            // Or 0-9 on the num pad
            // And the minus sign
        }
        else 
        {
            // Any uncovered key gets handled and not processed
            e.Handled = true;
        }
        
        // allow up to 5 characters
        if (_textBox.Text.Length >= 5 && _textBox.SelectedText.Length == 0)
        {
            // Example: with 12345 and no selection, pressing 6 is blocked; with text selected it
            // passes, since typing replaces the selection.
            e.Handled = true;
        }
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
         
        _textBox = e.NameScope.Find<TextBox>("InputTextBox");
        
        if (_textBox is null) 
        {
            // A template without InputTextBox fails here rather than later inside a handler.
            throw new System.NullReferenceException("Input TextBox not found");
        }
        
        _textBox.KeyDown += _textBoxKeyDown;
        _textBox.GotFocus += _onTextBoxFocused;
    }
}
