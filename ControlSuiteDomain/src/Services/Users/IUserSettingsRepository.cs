namespace ControlSuiteDomain.Services.Users;

using System;
using System.Threading.Tasks;
using Entities.Users;

/// <summary>
/// Provides access to saving and updating user settings.
/// </summary>
public interface IUserSettingsRepository
{
    /// <summary>
    /// True when the a JSON file containing previously saved user settings exists.
    /// </summary>
    bool UserSettingsExists { get; }

    /// <summary>
    /// Retrieves saved user settings by reading from the JSON file if able.
    /// Throws an UnauthorizedAccessException when unsuccessful.
    /// </summary>
    Task<UserSettings> GetUserSettingsAsync();

    /// <summary>
    /// Updates the backing JSON file with updated user settings.
    /// Throws an UnauthorizedAccessException when unsuccessful.
    /// </summary>
    Task UpdateUserSettingsAsync(UserSettings userSettings);

    /// <summary>
    /// Event that is triggered when user settings are written.
    /// </summary>
    event EventHandler<UserSettings>? UserSettingsUpdated;
}
