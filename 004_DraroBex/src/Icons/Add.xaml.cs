namespace DraroBex.Icons;
public class Add : Controls.Icon
{
    public Add()
    {
        InitializeComponent();
    }

    /// <summary>
    /// With loadXaml set to false the XAML is not loaded, leaving the icon without its geometry and
    /// path.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
