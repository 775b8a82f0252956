/*
 * Content control with a styled IsOverlayVisible flag, false by default, that styles and templates
 * can bind to.
 */
using Avalonia;
using Avalonia.Controls;

namespace DraroBex.Views.TemplatedControls;

public class DisableOverlay : ContentControl
{
    public static readonly StyledProperty<bool> IsOverlayVisibleProperty =
        AvaloniaProperty.Register<DisableOverlay, bool>(nameof(IsOverlayVisible));

    public bool IsOverlayVisible
    {
        get => GetValue<bool>(IsOverlayVisibleProperty);
        set => SetValue(IsOverlayVisibleProperty, value);
    }
}
