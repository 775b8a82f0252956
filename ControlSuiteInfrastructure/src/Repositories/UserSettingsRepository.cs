using System.Text.Json;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services.Directories;

namespace ControlSuiteInfrastructure.Services.Repositories;

/// <summary>
/// Keeps the user settings as JSON in the file the paths service names. The file is read and written
/// synchronously, so callers that block on .Result or .Wait() cannot deadlock.
/// </summary>
public class UserSettingsRepository : IUserSettingsRepository
{
    private readonly IControlSuitePathsService _controlSuitePathsService;
    private readonly object _fileLock = new object();

    public UserSettingsRepository(IControlSuitePathsService controlSuitePathsService)
    {
        _controlSuitePathsService = controlSuitePathsService;
    }

    public bool UserSettingsExists => File.Exists(_controlSuitePathsService.GetUserSettingsPath());

    public event EventHandler<UserSettings>? UserSettingsUpdated;

    public Task<UserSettings> GetUserSettingsAsync()
    {
        lock (_fileLock)
        {
            var json = File.ReadAllText(_controlSuitePathsService.GetUserSettingsPath());
            return Task.FromResult(JsonSerializer.Deserialize<UserSettings>(json)!);
        }
    }

    public Task UpdateUserSettingsAsync(UserSettings userSettings)
    {
        lock (_fileLock)
        {
            var path = _controlSuitePathsService.GetUserSettingsPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(userSettings));
        }
        UserSettingsUpdated?.Invoke(this, userSettings);
        return Task.CompletedTask;
    }
}
