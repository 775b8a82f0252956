/*
 * Templated control exposing four commands, top, bottom, left and right, as direct properties so
 * its template's buttons and outside bindings can use them. Each is backed by a plain field, and
 * SetAndRaise raises a change notification only when the new value differs from the stored one.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace DraroBex.Views.TemplatedControls;

public class GraphZoomButtons : TemplatedControl
{
    /// <summary>
    /// The getter and setter lambdas route Avalonia's property system through the CLR property, so
    /// bindings and code read and write the same field.
    /// </summary>
    public static readonly DirectProperty<GraphZoomButtons, ICommand> TopButtonCommandProperty =
        AvaloniaProperty.RegisterDirect<GraphZoomButtons, ICommand>(
            nameof(TopButtonCommand),
            o => o.TopButtonCommand,
            (o, v) => o.TopButtonCommand = v);
    
    public static readonly DirectProperty<GraphZoomButtons, ICommand> BottomButtonCommandProperty =
        AvaloniaProperty.RegisterDirect<GraphZoomButtons, ICommand>(
            nameof(BottomButtonCommand),
            o => o.BottomButtonCommand,
            (o, v) => o.BottomButtonCommand = v);
    
    public static readonly DirectProperty<GraphZoomButtons, ICommand> LeftButtonCommandProperty =
        AvaloniaProperty.RegisterDirect<GraphZoomButtons, ICommand>(
            nameof(LeftButtonCommand),
            o => o.LeftButtonCommand,
            (o, v) => o.LeftButtonCommand = v);
    
    public static readonly DirectProperty<GraphZoomButtons, ICommand> RightButtonCommandProperty =
        AvaloniaProperty.RegisterDirect<GraphZoomButtons, ICommand>(
            nameof(RightButtonCommand),
            o => o.RightButtonCommand,
            (o, v) => o.RightButtonCommand = v);

    /// <summary>
    /// Fields start null, so a button bound to a command that was never set receives no command.
    /// </summary>
    private ICommand _topButtonCommand;
    private ICommand _bottomButtonCommand;
    private ICommand _leftButtonCommand;
    private ICommand _rightButtonCommand;

    public ICommand RightButtonCommand
    {
        get => _rightButtonCommand;
        set => SetAndRaise(RightButtonCommandProperty, ref _rightButtonCommand, value);
    }

    public ICommand LeftButtonCommand
    {
        get => _leftButtonCommand;
        set => SetAndRaise(LeftButtonCommandProperty, ref _leftButtonCommand, value);
    }

    public ICommand BottomButtonCommand
    {
        get => _bottomButtonCommand;
        set => SetAndRaise(BottomButtonCommandProperty, ref _bottomButtonCommand, value);
    }

    public ICommand TopButtonCommand
    {
        get => _topButtonCommand;
        set => SetAndRaise(TopButtonCommandProperty, ref _topButtonCommand, value);
    }
}
