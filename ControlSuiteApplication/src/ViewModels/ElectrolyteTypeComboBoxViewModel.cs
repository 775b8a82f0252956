/*
 * Backs the electrolyte combo box: it builds one item view model per electrolyte name taken from
 * IRecordingDetails, tracks the selected item and lets the user add a name. Every assignment to
 * SelectedElectrolyteType passes through _updateSelection, which updates the items' IsSelected
 * flags and stores the chosen name in user settings. Three IRecordingDetails events keep the
 * control in step: recording state toggles IsEnabled, a new list rebuilds the items while keeping
 * the previous selection by name, and a selected-type change repoints the backing field. AddItem
 * writes only to user settings; the visible items change when ElectrolyteTypesChanged is raised.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ControlSuiteApplication.ViewModels
{
    public class ElectrolyteTypeComboBoxViewModel : IElectrolyteTypeComboBoxViewModel
    {
        private readonly IRecordingDetails _recordingDetails;
        private readonly IUserSettingsRepository _userSettingsRepository;

        private ElectrolyteTypeComboBoxItemViewModel _selectedElectrolyteType;
        private ObservableCollection<ElectrolyteTypeComboBoxItemViewModel> _electrolyteTypes;

        private bool _addingElectolyte;
        private string _newElectrolyteTypeName;

        public string Heading { get;  } = "Electrolyte";
        public bool IsEnabled { get; private set;  } = true;
        public bool IsVisible { get; } = true;
        /// <summary>
        /// Passed to each item, where it sets the length at which ShortName truncates.
        /// </summary>
        public int MaxCharacterLength { get;  } = 23;
        public string Watermark { get; private set; } = "Enter Electrolyte Name";

        public ElectrolyteTypeComboBoxItemViewModel SelectedElectrolyteType
        {
            get { return _selectedElectrolyteType; }
            set
            {
                // _updateSelection is not awaited: its IsSelected loop runs synchronously and
                // still sees the old field value, while the settings write may finish after this
                // setter returns.
                _updateSelection(_selectedElectrolyteType, value);

                _selectedElectrolyteType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedElectrolyteType)));
            }
        }
        public ObservableCollection<ElectrolyteTypeComboBoxItemViewModel> ElectrolyteTypes
        {
            get { return _electrolyteTypes; }
            set { _electrolyteTypes = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ElectrolyteTypes))); }
        }

        public bool AddingElectolyte
        {
            get { return _addingElectolyte; }
            private set { _addingElectolyte = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AddingElectolyte))); }
        }

        public string NewElectrolyteTypeName
        {
            get { return _newElectrolyteTypeName; }
            set { _newElectrolyteTypeName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewElectrolyteTypeName))); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public ElectrolyteTypeComboBoxViewModel(IRecordingDetails recordingDetails, IUserSettingsRepository userSettingsRepository)
        {
            _recordingDetails = recordingDetails;
            _userSettingsRepository = userSettingsRepository;

            _electrolyteTypes = new ObservableCollection<ElectrolyteTypeComboBoxItemViewModel>();
            // The items are built before the event handlers are attached, and a matching selection
            // goes through the setter, which writes to settings only when the stored name differs.
            _initialiseElectrolyteTypes(_recordingDetails.ElectrolyteTypes);

            _newElectrolyteTypeName = "";

            _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
            _recordingDetails.ElectrolyteTypesChanged += _electrolyteTypesChangedHandler;
            _recordingDetails.SelectedElectrolyteTypeChanged += _selectedElectrolyteTypeChangedHandler;
        }

        /// <summary>
        /// Each name is flagged by comparing it with the recording details' selected and default
        /// types; if no name matches the selected type, SelectedElectrolyteType stays null, because
        /// this path has no fallback.
        /// </summary>
        private void _initialiseElectrolyteTypes(IEnumerable<string> electrolyteTypes)
        {
            foreach (string type in electrolyteTypes)
            {
                bool isSelected = type == _recordingDetails.SelectedElectrolyteType;
                bool isDefault = type == _recordingDetails.DefaultElectrolyteType;

                ElectrolyteTypeComboBoxItemViewModel comboBoxItemViewModel = 
                    new ElectrolyteTypeComboBoxItemViewModel(_userSettingsRepository, type, isSelected, isDefault, MaxCharacterLength);

                _electrolyteTypes.Add(comboBoxItemViewModel);

                if (isSelected)
                {
                    SelectedElectrolyteType = comboBoxItemViewModel;
                }
            }
        }

        public void AddCommand()
        {
            AddingElectolyte = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AddingElectolyte)));
        }

        /// <summary>
        /// A rejected name clears the draft but leaves AddingElectolyte true so the input stays
        /// open; a missing settings object still closes the input without saving anything.
        /// </summary>
        public async Task AddItem()
        {
            // Remove any leading or trailing whitespace from the name
            NewElectrolyteTypeName = NewElectrolyteTypeName.Trim();

            UserSettings? settings = await _userSettingsRepository.GetUserSettingsAsync();
            if (settings != null)
            {
                // If the new type already exists within the settings then return 
                if (settings.ElectrolyteTypes.Contains(NewElectrolyteTypeName) || NewElectrolyteTypeName == "")
                {
                    NewElectrolyteTypeName = "";
                    return;
                }
                // The new name goes to the end of the stored list, and no item is added to
                // ElectrolyteTypes here.
                settings.ElectrolyteTypes.Add(NewElectrolyteTypeName);
                await _userSettingsRepository.UpdateUserSettingsAsync(settings);
            }

            NewElectrolyteTypeName = "";
            AddingElectolyte = false;
        }

        public void CancelCommand()
        {
            NewElectrolyteTypeName = "";
            AddingElectolyte = false;
        }

        private void _recordingStateChangedHandler(object? sender, EventArgs e) 
        {
            switch (_recordingDetails.CurrentRecordingState)
            {
                // Editing is allowed again once no recording is in progress. Saving and
                // RecordingInProgress disable the control, and unlisted states keep the current value.
                case RecordingState.NotInRecording:
                    IsEnabled = true;
                    break;

                case RecordingState.RecordingInProgress:
                case RecordingState.Saving:
                    IsEnabled = false;
                    break;
            }

            // update the enabled property
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }

        private void _electrolyteTypesChangedHandler(object? sender, IEnumerable<String> electrolyteTypes)
        {
            // The selected name is captured before the list is cleared, and the backing field is
            // nulled directly so the setter's de-select pass does not run against an item from the
            // old list.
            string selectedType = SelectedElectrolyteType == null ? "" : SelectedElectrolyteType.Name;
            _selectedElectrolyteType = null;
            ElectrolyteTypes.Clear();
            foreach (string type in electrolyteTypes)
            {
                // Matching is by name, so with A, B, C and B selected, a new list A, B, D
                // reselects the new B item.
                bool isSelected = type == selectedType;
                bool isDefault = type == _recordingDetails.DefaultElectrolyteType;

                ElectrolyteTypeComboBoxItemViewModel comboBoxItemViewModel = 
                    new ElectrolyteTypeComboBoxItemViewModel(_userSettingsRepository, type, isSelected, isDefault, MaxCharacterLength);

                ElectrolyteTypes.Add(comboBoxItemViewModel);

                if (isSelected)
                {
                    // The field is null at this point, so _updateSelection receives no old item
                    // and only marks this one.
                    SelectedElectrolyteType = comboBoxItemViewModel;
                }
            }
            // If the selected type has been removed then set the default (or, without it, the
            // first type) as the selected type
            if (SelectedElectrolyteType == null && ElectrolyteTypes.Count > 0)
            {
                // For example, if B was selected and the new list is A, C, D with no default among
                // them, A becomes the selection.
                var fallback = ElectrolyteTypes.FirstOrDefault(item => item.IsDefault) ?? ElectrolyteTypes[0];
                fallback.IsSelected = true;
                // This runs through the setter, so the fallback name is also written to user
                // settings when it differs from the stored one.
                SelectedElectrolyteType = fallback;
            }
        }

        /// <summary>
        /// Items are compared by Name rather than by reference, and settings are rewritten only
        /// when the stored selection differs from a non-null new item, so re-selecting the same
        /// name causes no write.
        /// </summary>
        private async Task _updateSelection(
            ElectrolyteTypeComboBoxItemViewModel? oldItem, 
            ElectrolyteTypeComboBoxItemViewModel? newItem)
        {
            foreach (ElectrolyteTypeComboBoxItemViewModel viewModel in ElectrolyteTypes)
            {
                if (oldItem != null && viewModel.Name == oldItem.Name)
                {
                    // De-select old item
                    viewModel.IsSelected = false;
                }

                if (newItem != null && viewModel.Name == newItem.Name)
                {
                    viewModel.IsSelected = true;
                }
            }

            // Update the selected electrolyte type in user settings.
            // Note: This code block shouldn't require the null check as the UpdateUserSettings
            // function will create a new settings object if one doesn't exist.
            UserSettings settings = await _userSettingsRepository.GetUserSettingsAsync();
            if (newItem != null && settings.SelectedElectrolyteType != newItem.Name)
            {
                settings.SelectedElectrolyteType = newItem.Name;
                await _userSettingsRepository.UpdateUserSettingsAsync(settings);
            }
        }

        /// <summary>
        /// The event argument is not used; the match is against
        /// _recordingDetails.SelectedElectrolyteType. Only the backing field changes, so no
        /// PropertyChanged, IsSelected update or settings write follows, and with no match the
        /// previous item stays.
        /// </summary>
        private void _selectedElectrolyteTypeChangedHandler(object? sender, string selectedElectrolyteType)
        {
            foreach (ElectrolyteTypeComboBoxItemViewModel viewModel in _electrolyteTypes)
            {
                if (viewModel.Name == _recordingDetails.SelectedElectrolyteType)
                {
                    _selectedElectrolyteType = viewModel;
                }
            }
        }

    }
}
