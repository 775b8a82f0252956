/*
 * Icon subclass whose constructor loads its paired AXAML markup via InitializeComponent.
 */
using DraroBex.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace DraroBex.Icons;

public partial class AlertBadge : Icon
{
    public AlertBadge()
    {
        InitializeComponent();
    }
}
