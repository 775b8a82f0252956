/*
 * An Avalonia icon control; its constructor loads the markup defined in XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class Cancel : Controls.Icon
{
    public Cancel()
    {
        this.InitializeComponent();
    }
}
