/*
 * Icon control whose visuals come from its paired markup, which the constructor loads through
 * InitializeComponent.
 */
namespace DraroBex.Icons;

public partial class Play : Controls.Icon
{
    public Play()
    {
        InitializeComponent();
    }
}
