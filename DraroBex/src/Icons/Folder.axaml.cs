/*
 * Icon control whose drawing comes from its paired Avalonia XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DraroBex.Controls;

namespace DraroBex.Icons;

public partial class Folder : Icon
{
    public Folder()
    {
        // Loads the XAML content; without it the icon renders empty.
        this.InitializeComponent();
    }
}
