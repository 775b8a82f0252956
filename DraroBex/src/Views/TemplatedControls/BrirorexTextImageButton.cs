/*
 * Button with a styled Icon property of any object type, which styles and templates can set or
 * bind.
 */
using Avalonia;
using Avalonia.Controls;

namespace DraroBex.Views.TemplatedControls;

public class BrirorexTextImageButton : Button
{
    public static readonly StyledProperty<object> IconProperty = AvaloniaProperty.Register<BrirorexTextImageButton, object>(nameof(Icon));

    public object Icon
    {
        get => GetValue<object>(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
