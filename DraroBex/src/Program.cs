using Avalonia;
using ReactiveUI.Avalonia;

namespace DraroBex;

internal static class Program
{
    /// <summary>
    /// Nothing that needs Avalonia may run before this call: the app is not initialised yet.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    /// <summary>
    /// ReactiveUI is set up here so every ReactiveCommand runs on the UI thread's scheduler.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI(_ => { });
}
