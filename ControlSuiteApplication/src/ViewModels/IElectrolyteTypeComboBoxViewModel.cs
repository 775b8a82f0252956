/*
 * Electrolyte type combo box view model: a list with a selection, and an adding mode with a new
 * name and a watermark. Its methods begin adding, add the item asynchronously or cancel. Each item
 * has a name plus edit and delete buttons.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace ControlSuiteApplication.ViewModels
{
    public interface IElectrolyteTypeComboBoxViewModel : INotifyPropertyChanged
    {
        bool IsEnabled { get; }
        /// <summary>
        /// The list and the selection use the concrete ElectrolyteTypeComboBoxItemViewModel class,
        /// not the item interface declared below.
        /// </summary>
        public ObservableCollection<ElectrolyteTypeComboBoxItemViewModel> ElectrolyteTypes { get; }
        public ElectrolyteTypeComboBoxItemViewModel SelectedElectrolyteType { get; set; }

        bool AddingElectolyte { get; }
        public string NewElectrolyteTypeName { get; set; }
        public string Watermark { get; }
        void AddCommand();
        Task AddItem();
        void CancelCommand();
    }

    public interface IElectrolyteTypeComboBoxItemViewModel
    {
        string Name { get; }
        IBrirorexImageButtonViewModel EditItemCommand { get; }
        IBrirorexImageButtonViewModel DeleteItemCommand { get; }
    }
}
