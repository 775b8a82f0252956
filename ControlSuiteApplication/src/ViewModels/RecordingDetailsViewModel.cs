/*
 * Builds the recording details form from factory-made field view models and keeps a form-level
 * summary of how many fields are invalid. Fields are found by reflection over this object's public
 * properties. Each field's PropertyChanged is watched, so that an IsValid change while not
 * recording rebuilds the message and its visibility. The recording-state event rebuilds the
 * summary on entering NotInRecording and counts the entries that find invalid fields. In other
 * states it hides the summary, and it also derives IsRecordingInProgress.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels;

public class RecordingDetailsViewModel : IRecordingDetailsViewModel
{
    private IRecordingDetailsTextBoxViewModelFactory _textBoxViewModelFactory;
    private IRecordingDetailsComboBoxViewModelFactory _comboBoxViewModelFactory;
    private System.Timers.Timer _validationTimer;
    private IDevice _device;
    private IRecordingDetails _recordingDetails;
    private IRecordingDetailsDirectoryBoxViewModel _outputDirectoryBoxViewModel;

    public RecordingDetailsViewModel(
        IRecordingDetailsTextBoxViewModelFactory textBoxViewModelFactory,
        IRecordingDetailsComboBoxViewModelFactory comboBoxViewModelFactory,
        IRecordingTypeSliderViewModel recordingTypeSliderButtonViewModel,
        IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel,
        IDevice device,
        IRecordingDetails recordingDetails)
    {
        _textBoxViewModelFactory = textBoxViewModelFactory;
        _comboBoxViewModelFactory = comboBoxViewModelFactory;
        _outputDirectoryBoxViewModel = outputDirectoryBoxViewModel;

        _device = device;
        _recordingDetails = recordingDetails;

        // The reflection lookup finds fields only through these properties, so each must be
        // assigned before the subscription loop below runs.
        InvestigationNameViewModel = _textBoxViewModelFactory.CreateInvestigationNameViewModel();
        NanoporeIdViewModel = _textBoxViewModelFactory.CreateNanoporeIDViewModel();
        SampleIdViewModel = _textBoxViewModelFactory.CreateSampleIDViewModel();
        DilutionViewModel = _textBoxViewModelFactory.CreateDilutionViewModel();
        RecordingTypeSliderViewModel = recordingTypeSliderButtonViewModel;
        ElectrolyteTypeViewModel = _comboBoxViewModelFactory.CreateElectrolyteTypeViewModel();
        ParticleSizeViewModel = _textBoxViewModelFactory.CreateParticleSizeViewModel();
        ConcentrationViewModel = _textBoxViewModelFactory.CreateConcentrationViewModel();
        // Subscribed after the fields, so on a state change each field has shown its own error before
        // the failure count rises and the first invalid field is looked for.
        _recordingDetails.RecordingStateChanged += _onRecordingStateChanged;

        // Every property change of each field reaches the handler, which ignores all but IsValid.
        foreach (var fieldViewModel in _fieldViewModels())
        {
            fieldViewModel.PropertyChanged += _onFieldValidityChanged;
        }
    }

    public IRecordingDetailsTextBoxViewModel InvestigationNameViewModel { get; }

    public IRecordingDetailsTextBoxViewModel NanoporeIdViewModel { get; }

    public IRecordingTypeSliderViewModel RecordingTypeSliderViewModel { get; }

    public IRecordingDetailsTextBoxViewModel SampleIdViewModel { get; }

    public IRecordingDetailsNumericUpDownViewModel DilutionViewModel { get; }

    public IRecordingDetailsElectrolyteTypeComboBoxViewModel ElectrolyteTypeViewModel { get; }

    public IRecordingDetailsNumericUpDownViewModel ParticleSizeViewModel { get; }

    public IRecordingDetailsNumericUpDownViewModel ConcentrationViewModel { get; }

    /// <summary>
    /// Has no initial value here; this class fills it in only when it builds a summary with at
    /// least one invalid field.
    /// </summary>
    public string ValidationMessage { get; set; }

    public bool IsValidationVisible { get; set; }

    public bool IsRecordingInProgress { get; private set; }

    /// <summary>
    /// Rises by one each time NotInRecording is entered with invalid fields and is never reset in
    /// this class.
    /// </summary>
    public int ValidationFailureCount { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsValid { get; private set; }

    /// <summary>
    /// Re-evaluated on each call, so it reads the current property values. It takes only public
    /// properties whose declared type is assignable to IRecordingDetailsFieldViewModel, and OfType
    /// drops null values.
    /// </summary>
    private IEnumerable<IRecordingDetailsFieldViewModel> _fieldViewModels() =>
        GetType()
            .GetProperties()
            .Where(x => typeof(IRecordingDetailsFieldViewModel).IsAssignableFrom(x.PropertyType))
            .Select(x => x.GetValue(this))
            .OfType<IRecordingDetailsFieldViewModel>();

    private int _countInvalidFields() =>
        _fieldViewModels().Count(field => !field.IsValid);

    /// <summary>
    /// Recounts all fields, not only the sender, so the summary stays consistent when several
    /// fields change.
    /// </summary>
    private void _onFieldValidityChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IRecordingDetailsFieldViewModel.IsValid))
        {
            return;
        }

        // Outside NotInRecording, field changes do not touch the summary; it is rebuilt when the state
        // returns to NotInRecording.
        if (_recordingDetails.CurrentRecordingState != RecordingState.NotInRecording)
        {
            return;
        }

        // One invalid field gives "1 field needs attention before this run can start."; three give
        // "3 fields need attention before this run can start."
        var invalidFields = _countInvalidFields();
        if (invalidFields > 0)
        {
            IsValidationVisible = true;
            var plural = invalidFields > 1 ? "s" : "";
            var verbS = invalidFields > 1 ? "" : "s";
            ValidationMessage = $"{invalidFields} field{plural} need{verbS} attention before this run can start.";
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidationMessage)));
        }
        else
        {
            // With no invalid fields only the visibility changes; the last message text is kept.
            IsValidationVisible = false;
        }

        // nameof on the interface member yields the same name, IsValidationVisible, as this
        // class's own property.
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(
                nameof(IRecordingDetailsFieldViewModel.IsValidationVisible))
        );
    }

    private void _onRecordingStateChanged(object? sender, EventArgs e)
    {
        // With zero invalid fields, IsValidationVisible keeps whatever value it had, and the count
        // does not change.
        if (_recordingDetails.CurrentRecordingState == RecordingState.NotInRecording)
        {
            var invalidFields = _countInvalidFields();
            // On entering NotInRecording with invalid fields the summary is shown and the failure count
            // rises by one per such transition.
            if (invalidFields > 0)
            {
                IsValidationVisible = true;
                var plural = invalidFields > 1 ? "s" : "";
                var verbS = invalidFields > 1 ? "" : "s";
                ValidationMessage = $"{invalidFields} field{plural} need{verbS} attention before this run can start.";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidationMessage)));
                ValidationFailureCount++;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidationFailureCount)));
            }
        }
        else
        {
            // Any non-NotInRecording state hides the summary.
            IsValidationVisible = false;
        }

        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(
                nameof(IRecordingDetailsFieldViewModel.IsValidationVisible))
        );

        // RecordingPaused and NotInRecording both give false; Saving and RecordingDisconnect count
        // as in progress.
        IsRecordingInProgress = _recordingDetails.CurrentRecordingState
            is RecordingState.RecordingInProgress
            or RecordingState.Saving
            or RecordingState.RecordingDisconnect;

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordingInProgress)));
    }
}
