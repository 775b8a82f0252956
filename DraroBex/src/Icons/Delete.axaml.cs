/*
 * An Avalonia icon control that loads its XAML-defined content when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class Delete : Controls.Icon
{
    public Delete()
    {
        this.InitializeComponent();
    }
}
