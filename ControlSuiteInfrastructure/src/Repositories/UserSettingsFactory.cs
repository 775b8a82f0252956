using System.Text.Json;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteInfrastructure.Services.Directories;

namespace ControlSuiteInfrastructure.Services.Repositories;

/// <summary>
/// Writes the default user settings file (in UserSettingsRepository's JSON form) and returns them.
/// </summary>
public class UserSettingsFactory : IUserSettingsFactory
{
    private readonly IControlSuitePathsService _controlSuitePathsService;

    public UserSettingsFactory(IControlSuitePathsService controlSuitePathsService)
    {
        _controlSuitePathsService = controlSuitePathsService;
    }

    public Task<UserSettings> CreateDefaultUserSettingsAsync()
    {
        var userSettings = new UserSettings(_controlSuitePathsService.GetDefaultOutputDirectoryPath())
        {
            TargetSampleRate_Hz = 250000,
            TargetVoltage_mV = 0,
            TargetCurrentRangeIsHigh = true,
        };
        var path = _controlSuitePathsService.GetUserSettingsPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(userSettings));
        return Task.FromResult(userSettings);
    }
}
