/*
 * UI entry points used by infrastructure code. The two picker methods return string?, so callers
 * must handle a null path, and both accept an optional cancellation token. The other methods
 * confirm a cancel, show results and messages, or open windows.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ControlSuiteInfrastructure.Services;

public interface IWindowManager
{
   Task<string?> OpenFolderDirectoryPickerAsync(CancellationToken cancellationToken = default);
   Task<bool> ConfirmCancelRecordingAsync();
   void OpenRecordingRecoveredWindow(string recoveredFilePath);
   void OpenMainWindow(ServiceProvider diContainer);
   void SetSplashScreenMessage(string message);
   Task<string?> OpenHexFilePickerAsync(CancellationToken cancellationToken = default);
   Task ShowFirmwareUpdateResultAsync(bool isSuccess);
}
