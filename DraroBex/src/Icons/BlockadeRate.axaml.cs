/*
 * Icon subclass whose visuals come from its AXAML file, loaded in the constructor.
 */
using DraroBex.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class BlockadeRate : Icon
{
    public BlockadeRate()
    {
        InitializeComponent();
    }
}
