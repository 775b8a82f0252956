using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml.Styling;
using LoadingIndicators.Avalonia;

namespace DraroBex.Views;

public class SplashScreen : Window
{ 
    public SplashScreen()
    {
        InitializeComponent();
    }
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
#if !AVALONIA_RUNTIME_XAML_LOADER
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
#else
            global::Avalonia.Markup.Xaml.AvaloniaRuntimeXamlLoader.Load(this);
#endif
        }
    }
}
