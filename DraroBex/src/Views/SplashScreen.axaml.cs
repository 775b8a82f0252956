using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml.Styling;
using LoadingIndicators.Avalonia;

namespace DraroBex.Views;

public partial class SplashScreen : Window
{ 
    public SplashScreen()
    {
        InitializeComponent();
    }
}
