/*
 * Icon control drawn from its paired markup, which the constructor loads; colour comes from the
 * inherited Fill.
 */
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using DraroBex.Controls;

namespace DraroBex.Icons
{
    public partial class ZoomIn : Controls.Icon
    {
        public ZoomIn()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
