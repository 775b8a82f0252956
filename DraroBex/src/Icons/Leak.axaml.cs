/*
 * Icon control whose content comes from its paired markup, which InitializeComponent loads in the
 * constructor.
 */
namespace DraroBex.Icons;

public partial class Leak : Controls.Icon
{
    public Leak()
    {
        InitializeComponent();
    }
}
