/*
 * Templated control adding no members of its own to TemplatedControl.
 */
using Avalonia.Controls.Primitives;

namespace DraroBex.Views.TemplatedControls;

public class DeviceStatus : TemplatedControl
{ }
