namespace ControlSuiteDomain.Entities.Recordings;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Enums;
using Events;
using Device;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;
using Services;
using Services.Events;
using Services.Recordings;
using Services.Users;
using Users;

/// <summary>
/// Underlying container for details associated with a finger-prick recording.
/// Provides validation to ensure the recording can be started after details have been populated.
/// </summary>
public class RecordingDetails : IRecordingDetails
{
    private IDevice _device;
    private IDomainEventPublisher _domainEventPublisher;
    private IUserSettingsRepository _userSettingsRepository;
    private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

    // This is used to prevent a MaxRecordingDurationElapsedEvent from being triggered when we handle it.
    // We select the MaxRecordingDurationElapsed event after 16 minutes as there are some issues with the device firmware that mean it ends early after a while.
    private bool _maxRecordingDurationElapsedEventBeingHandled;

    /// <summary>
    /// Subscribe to the user settings and session timer events.
    /// Initialise user settings by sending a request to the user settings repository.
    /// </summary>
    public RecordingDetails(IDevice device,
                            IUserSettingsRepository userSettingsRepository,
                            IDomainEventPublisher domainEventPublisher,
                            ITraceAnalysisSessionTimer traceAnalysisSessionTimer,
                            IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
    {
        _device = device;
        _domainEventPublisher = domainEventPublisher;
        _userSettingsRepository = userSettingsRepository;
        // The handler is attached before the settings are read, so an update raised during
        // construction still reaches this instance.
        _userSettingsRepository.UserSettingsUpdated += _onUserSettingsUpdated;

        // Blocks on the repository task; an exception thrown while reading settings surfaces here
        // and aborts construction.
        _initialiseOutputDirectoryPath();

        CurrentSessionTimer = traceAnalysisSessionTimer;
        CurrentSessionTimer.TickPeriodElapsed += _onTraceAnalysisSessionTickPeriodElapsed;

        // Not awaited, so the electrolyte lists may still be empty when the constructor returns;
        // they fill in once the settings read completes.
        _initialiseElectolyteTypes();

        // Assigned last, so IsValid must not be read from any handler raised during construction.
        _recordingDetailsValidityChecker = recordingDetailsValidityChecker;
    }

    /// <summary>
    /// Output directory valid.
    /// Investigation name valid.
    /// Sample Id valid.
    /// Nanopore Id valid.
    /// Dilution valid.
    /// Particle size (if not sample) valid.
    /// Raw concentration (if not sample) valid.
    /// Device connection state connected.
    /// </summary>
    public bool IsValid => _recordingDetailsValidityChecker.ValidateOutputDirectory(OutputDirectoryPath) &&
                           _recordingDetailsValidityChecker.ValidateInvestigationName(InvestigationName) &&
                           _recordingDetailsValidityChecker.ValidateSampleId(SampleId) &&
                           _recordingDetailsValidityChecker.ValidateNanoporeId(NanoporeId) &&
                           _recordingDetailsValidityChecker.ValidateDilution(Dilution) &&
                           (IsSampleSelected ||
                            (_recordingDetailsValidityChecker.ValidateSize(ParticleDiameter) &&
                             _recordingDetailsValidityChecker.ValidateConcentration(RawConcentration))) &&
                           _device.ConnectionState == ValueObjects.ConnectionStatusType.Connected;

    public string DefaultElectrolyteType { get; set; }

    public string SelectedElectrolyteType
    {
        get => _selectedElectrolyteType;
        set
        {
            if (_selectedElectrolyteType != value)
            {
                _selectedElectrolyteType = value;
                SelectedElectrolyteTypeChanged?.Invoke(this, _selectedElectrolyteType);
            }
        }
    }

    public IEnumerable<string> ElectrolyteTypes
    {
        get => _electrolyteTypes;
        set
        {
            // SequenceEqual skips the event when the new list has the same items in the same
            // order, even if it is a different instance.
            if (!_electrolyteTypes.SequenceEqual(value))
            {
                _electrolyteTypes = value;
                ElectrolyteTypesChanged?.Invoke(this, _electrolyteTypes);
            }
        }
    }

    public string InvestigationName { get; set; } = "";
    public string SampleId { get; set; } = "";
    public string NanoporeId { get; set; } = "";

    public int? Dilution { get; set; } = 0;

    public int? ParticleDiameter { get; set; } = 0;

    public double? RawConcentration { get; set; } = 0;

    public string OutputDirectoryPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Brirorex Data");

    public bool IsSampleSelected
    {
        get => _isSampleSelected;
        set
        {
            // Unlike the other setters, this raises SliderButtonChanged even when the value is
            // unchanged.
            _isSampleSelected = value;
            SliderButtonChanged?.Invoke(this, _isSampleSelected);
        }
    }

    public RecordingState CurrentRecordingState
    {
        get => _currentRecordingState;

        set
        {
            // RecordingStateChanged fires on every assignment, including one that sets the same
            // state again.
            _currentRecordingState = value;

            RecordingStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public ITraceAnalysisSessionTimer CurrentSessionTimer { get; }

    /// <summary>
    /// Event published when the state of the recording details changes
    /// </summary>
    public event EventHandler RecordingStateChanged;

    public event EventHandler<bool> SliderButtonChanged;

    public event EventHandler<IEnumerable<string>> ElectrolyteTypesChanged;

    public event EventHandler<string> SelectedElectrolyteTypeChanged;

    /// <summary>
    /// Publishes a MaxRecordingDurationElapsedEvent once the session timer has run for 16 minutes or more.
    /// </summary>
    private void _onTraceAnalysisSessionTickPeriodElapsed(object sender, EventArgs e)
    {
        // Checked on every tick, so once 16 minutes have passed the event is published again on
        // each later tick until the timer is stopped or reset.
        if (CurrentSessionTimer.ElapsedTime >= TimeSpan.FromMinutes(16))
        {
            // The flag is only tested and set inside the lock, so a tick arriving during
            // publishing returns early instead of publishing a second event.
            lock (_maxRecordingDurationElapsedEventHandlerLock)
            {
                if (_maxRecordingDurationElapsedEventBeingHandled) return;
                _maxRecordingDurationElapsedEventBeingHandled = true;
            }

            _domainEventPublisher.PublishEvent(new MaxRecordingDurationElapsedEvent());

            // Cleared only after PublishEvent returns; if a subscriber throws, the flag stays set
            // and no later event is published.
            _maxRecordingDurationElapsedEventBeingHandled = false;
        }
    }

    
    private void _initialiseOutputDirectoryPath()
    {
        var userSettings = _userSettingsRepository.GetUserSettingsAsync().Result;

        // An empty or null saved path keeps the default folder under My Documents.
        if (!string.IsNullOrEmpty(userSettings.CurrentOutputDirectoryPath))
        {
            OutputDirectoryPath = userSettings.CurrentOutputDirectoryPath;
        }
    }

    private async Task _initialiseElectolyteTypes()
    {
        var userSettings = await _userSettingsRepository.GetUserSettingsAsync();
        ElectrolyteTypes = userSettings.ElectrolyteTypes;
        SelectedElectrolyteType = userSettings.SelectedElectrolyteType;
        DefaultElectrolyteType = userSettings.DefaultElectrolyteType;
    }

    private void _onUserSettingsUpdated(object sender, UserSettings userSettings)
    {
        // DefaultElectrolyteType is not refreshed here, only at startup.
        ElectrolyteTypes = userSettings.ElectrolyteTypes;
        SelectedElectrolyteType = userSettings.SelectedElectrolyteType;
    }

    private RecordingState _currentRecordingState = RecordingState.NotInRecording;
    private bool _isSampleSelected = true;
    private IEnumerable<string> _electrolyteTypes = new List<string>();
    private string _selectedElectrolyteType = "";
    private object _maxRecordingDurationElapsedEventHandlerLock = new ();
}
