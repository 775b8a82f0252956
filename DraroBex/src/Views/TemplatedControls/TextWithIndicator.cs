using Avalonia.Controls.Primitives;

namespace DraroBex.Views.TemplatedControls;

/// <summary>
/// Templated control adding no members of its own to TemplatedControl.
/// </summary>
public class TextWithIndicator : TemplatedControl
{ }
