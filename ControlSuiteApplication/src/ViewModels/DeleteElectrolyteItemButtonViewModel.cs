/*
 * Backs a button that removes one electrolyte type, fixed at construction, from the stored user
 * settings by loading them, removing the name and saving them back.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ControlSuiteDomain.Services.Users;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels;

public class DeleteElectrolyteItemButtonViewModel : IBrirorexImageButtonViewModel
{
    private IUserSettingsRepository _userSettingsRepository;
    private string _electrolyteType;

    public DeleteElectrolyteItemButtonViewModel(
        IUserSettingsRepository userSettingsRepository, 
        string electrolyteType)
    {
        _userSettingsRepository = userSettingsRepository;
        _electrolyteType = electrolyteType;

        // ReactiveCommand runs the async handler on click and reports that it cannot execute while
        // a run is still in progress.
        ClickAction = ReactiveCommand.CreateFromTask(_onDeleteElectrolyteItem);
    }

    public ICommand? ClickAction { get; private set; }
    public bool IsEnabled { get; } = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    private async Task _onDeleteElectrolyteItem()
    {
        var userSettings = await _userSettingsRepository.GetUserSettingsAsync();

        // If no settings are returned, nothing is removed or saved.
        if (userSettings is not null)
        {
            userSettings.ElectrolyteTypes.Remove(_electrolyteType);

            await _userSettingsRepository.UpdateUserSettingsAsync(userSettings);
        }
    }
}
