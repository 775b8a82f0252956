/*
 * Icon subclass; construction only loads the matching AXAML markup through InitializeComponent.
 */
using DraroBex.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class BlockadeCount : Icon
{
    public BlockadeCount()
    {
        InitializeComponent();
    }
}
