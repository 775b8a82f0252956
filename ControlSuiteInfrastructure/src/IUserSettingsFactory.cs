/*
 * Asynchronously builds a UserSettings object with default values.
 */
using ControlSuiteDomain.Entities.Users;

namespace ControlSuiteInfrastructure.Services;

public interface IUserSettingsFactory
{
    Task<UserSettings> CreateDefaultUserSettingsAsync();
}
