namespace DraroBex.Icons;
public partial class Add : Controls.Icon
{
    public Add()
    {
        InitializeComponent();
    }
}
