/*
 * Inherits all DeviceControlsBoxTextBox behaviour unchanged and adds nothing; only its type
 * differs.
 */
using Avalonia.Controls;

namespace DraroBex.Views.TemplatedControls;

public class DeviceControlsBoxTextBoxWithButton : DeviceControlsBoxTextBox
{
}
