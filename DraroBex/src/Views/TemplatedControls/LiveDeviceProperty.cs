/*
 * Templated control with a styled Icon property of any object type for its template to bind.
 */
using Avalonia;
using Avalonia.Controls.Primitives;

namespace DraroBex.Views.TemplatedControls;

public class LiveDeviceProperty : TemplatedControl
{
    public static readonly StyledProperty<object> IconProperty = AvaloniaProperty.Register<LiveDeviceProperty, object>(nameof(Icon));

    public object Icon
    {
        get => GetValue<object>(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
