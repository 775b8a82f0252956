/*
 * Represents one row of the electrolyte list, holding its name, its selected and default flags and
 * an inline rename flow. EditCommand opens the editor, CancelCommand closes it and restores the
 * draft from Name, and SaveName checks the trimmed draft against the stored user settings before
 * writing it back. IsSelected, IsEditingName and NewElectrolyteTypeName raise PropertyChanged so a
 * bound view follows them, while Name and ShortName change without notification.
 */
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Services.Users;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;

namespace ControlSuiteApplication.ViewModels
{
    public class ElectrolyteTypeComboBoxItemViewModel : INotifyPropertyChanged
    {
        private IUserSettingsRepository _userSettingsRepository;

        private bool _isSelected;
        private bool _isEditingName;
        private string _newElectrolyteTypeName;

        public string Watermark { get; private set; } = "Enter Electrolyte Name";
        public string Name { get; private set; }
        public int MaxCharacterLength { get; private set; }
        public string ShortName
        {
            get
            {
                // A name shorter than MaxCharacterLength is shown whole; otherwise it is cut to
                // that many characters plus "...", so with 23 a 30-character name shows its first
                // 23 characters and the ellipsis.
                return Name.Length < MaxCharacterLength
                    ? Name
                    : Name.Substring(0, MaxCharacterLength) + "...";
            }
        }
        public IBrirorexImageButtonViewModel DeleteItemCommand { get; private set; }
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); }
        }

        public bool IsDefault { get; private set; }

        public bool IsEditingName
        {
            get { return _isEditingName; }
            private set { _isEditingName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditingName))); }
        }

        public string NewElectrolyteTypeName
        { 
            get { return _newElectrolyteTypeName; }
            set { _newElectrolyteTypeName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewElectrolyteTypeName))); }
        }

        public ElectrolyteTypeComboBoxItemViewModel(
            IUserSettingsRepository userSettingsRepository,
            string name,
            bool isSelected,
            bool isDefault,
            int maxCharacterLength)
        {
            _userSettingsRepository = userSettingsRepository;
            Name = name;
            // The delete button view model receives the repository and the name this item had when
            // it was built.
            DeleteItemCommand = new DeleteElectrolyteItemButtonViewModel(_userSettingsRepository, name);
            IsSelected = isSelected;
            IsDefault = isDefault;
            MaxCharacterLength = maxCharacterLength;
            IsEditingName = false;
            // The draft starts as the current name, so opening the editor shows the existing text.
            NewElectrolyteTypeName = name;
        }

        public void EditCommand()
        {
            IsEditingName = true;
        }

        public void CancelCommand()
        {
            IsEditingName = false;
            NewElectrolyteTypeName = Name;
        }

        public async Task SaveName() 
        {
            // The editor closes before the settings are awaited, so it closes on every outcome,
            // including a rejected name.
            IsEditingName = false;

            // Remove leading and trailing whitespace from the new name
            NewElectrolyteTypeName = NewElectrolyteTypeName.Trim();

            UserSettings? settings = await this._userSettingsRepository.GetUserSettingsAsync();
            // With no stored settings nothing is written, Name stays as it was and the draft keeps
            // its trimmed text.
            if (settings != null)
            {
                // If the new type already exists within the settings then return 
                if (settings.ElectrolyteTypes.Contains(NewElectrolyteTypeName) || NewElectrolyteTypeName == "")
                {
                    // A rejected draft reverts to Name; saving an unchanged name also lands here,
                    // because it is already in the list.
                    NewElectrolyteTypeName = Name;
                    return;
                }
                int index = settings.ElectrolyteTypes.IndexOf(Name);
                // The old entry is overwritten in place, so the renamed type keeps its position in
                // the stored order.
                settings.ElectrolyteTypes[index] = NewElectrolyteTypeName;
                // A renamed selection stays selected: the saved selection and this item take the
                // new name, which the rebuilt list looks for.
                if (settings.SelectedElectrolyteType == Name)
                    settings.SelectedElectrolyteType = NewElectrolyteTypeName;
                Name = NewElectrolyteTypeName;
                await this._userSettingsRepository.UpdateUserSettingsAsync(settings);
            }
        }
    }
}
