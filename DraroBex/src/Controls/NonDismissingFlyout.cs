/*
 * Flyout that stays open when the user clicks outside it, while clicks still reach the window
 * beneath.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace DraroBex.Controls;

public class NonDismissingFlyout : Flyout
{
    protected override void OnOpened()
    {
        base.OnOpened();
        Popup.IsLightDismissEnabled = false; // 禁用点击外部关闭
    }

    protected override bool ShowAtCore(Control placementTarget, bool showAtPointer = false)
    {
        // 禁用点击外部关闭时，允许事件穿透到父级窗口
        if (TopLevel.GetTopLevel(placementTarget) is IInputElement parentWindow)
        {
            // Pointer input on the overlay passes through to the owning top level, so controls
            // under the open flyout keep responding.
            OverlayInputPassThroughElement = parentWindow;
        }
        return base.ShowAtCore(placementTarget, showAtPointer);
    }
}
