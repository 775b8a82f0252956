/*
 * Avalonia user control whose constructor builds its layout from paired AXAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Views.UserControls;

public partial class DeviceControls : UserControl
{
    public DeviceControls()
    {
        InitializeComponent();
    }
}
