using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ControlSuiteApplication.ViewModels;
using ControlSuiteInfrastructure.Services;
using DraroBex.Views;
using DraroBex.Views.UserControls;
using Microsoft.Extensions.DependencyInjection;

namespace DraroBex;

/// <summary>
/// Opens the program's windows and dialogs. Callers may be on any thread, so every member does its
/// work on the UI thread. One instance serves the whole program: the startup routine registers the
/// one it is given in the container.
/// </summary>
public class WindowManager : IWindowManager
{
    private SplashScreen? _splashScreen;
    private SplashScreenViewModel? _splashScreenViewModel;
    private Window? _mainWindow;
    private string? _recoveredFilePath;
    private bool _dontAskToCancelRecording;

    public Window? MainWindow => _mainWindow;

    public void OpenSplashScreen()
    {
        _splashScreenViewModel = new SplashScreenViewModel { PromptInfo = "Starting..." };
        _splashScreen = new SplashScreen { DataContext = _splashScreenViewModel };
        _splashScreen.Show();
    }

    public void SetSplashScreenMessage(string message)
    {
        Dispatcher.UIThread.Post(() => _splashScreenViewModel?.PromptInfo = message);
    }

    /// <summary>
    /// The DataContext is set before Show, because the plots read their view models when loaded.
    /// </summary>
    public void OpenMainWindow(ServiceProvider diContainer)
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            _mainWindow = new MainWindow { DataContext = diContainer.GetRequiredService<MainWindowViewModel>() };
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = _mainWindow;
                desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            _mainWindow.Show();
            _splashScreen?.Close();
            _splashScreen = null;
            _splashScreenViewModel = null;
            if (_recoveredFilePath is { } recoveredFilePath)
            {
                _recoveredFilePath = null;
                OpenRecordingRecoveredWindow(recoveredFilePath);
            }
        });
    }

    public Task<string?> OpenFolderDirectoryPickerAsync(CancellationToken cancellationToken = default)
    {
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var folders = await _topLevel().StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "Choose the output folder",
                AllowMultiple = false
            });
            return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
        });
    }

    public Task<string?> OpenHexFilePickerAsync(CancellationToken cancellationToken = default)
    {
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var files = await _topLevel().StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Choose the firmware file",
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("Firmware (*.hex)") { Patterns = ["*.hex"] }]
            });
            return files.Count > 0 ? files[0].TryGetLocalPath() : null;
        });
    }

    /// <summary>
    /// A Yes with "Don't ask again" ticked is remembered for the rest of the run; a No is not.
    /// </summary>
    public Task<bool> ConfirmCancelRecordingAsync()
    {
        if (_dontAskToCancelRecording)
            return Task.FromResult(true);
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var viewModel = new CancelRecordingConfirmationViewModel();
            await new CancelRecordingConfirmationWindow(viewModel).ShowDialog(_topLevel());
            _dontAskToCancelRecording = viewModel.Confirmed && viewModel.DontAskAgain;
            return viewModel.Confirmed;
        });
    }

    /// <summary>
    /// Recovery runs during startup, before the main window exists, so the message waits for the
    /// main window and shows over it (shown alone, the main window would open on top of it).
    /// </summary>
    public void OpenRecordingRecoveredWindow(string recoveredFilePath)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (_mainWindow is null)
            {
                _recoveredFilePath = recoveredFilePath;
                return;
            }
            _ = ShowMessageAsync("Recording recovered",
                "A recording from the previous session was recovered and saved to:\n" + recoveredFilePath);
        });
    }

    public Task ShowFirmwareUpdateResultAsync(bool isSuccess)
    {
        return Dispatcher.UIThread.InvokeAsync(() => new FirmwareUpdateSuccessWindow(isSuccess).ShowDialog(_topLevel()));
    }

    /// <summary>
    /// Shows a message with an OK button: as a dialog over the main window once it is open,
    /// otherwise on its own.
    /// </summary>
    public Task ShowMessageAsync(string title, string message)
    {
        var window = new MessageWindow(title, message);
        if (_mainWindow is null)
        {
            var closed = new TaskCompletionSource();
            window.Closed += (_, _) => closed.SetResult();
            window.Show();
            return closed.Task;
        }
        return window.ShowDialog(_mainWindow);
    }

    private Window _topLevel() => _mainWindow ?? throw new InvalidOperationException("The main window is not open.");
}
