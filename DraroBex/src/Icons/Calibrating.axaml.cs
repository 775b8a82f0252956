/*
 * An Avalonia icon control whose constructor loads its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class Calibrating : Controls.Icon
{
    public Calibrating()
    {
        this.InitializeComponent();
    }
}
