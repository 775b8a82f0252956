/*
 * Decides when plots run, pause or reset, using three independent reasons to hold them: a paused
 * or disconnected recording, a lost device connection, and an invalid blockade rate. Each reason
 * has its own flag, and _canStart lets a plot run only when none of the reasons that apply to it
 * is active, so clearing one reason never restarts a plot that another still holds. Plots are kept
 * in three separate lists, and one plot may be in several. Device settings changes also reset the
 * trace analysis state unless the recording is paused.
 */
using ControlSuiteApplication.ViewModels;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;


namespace ControlSuiteApplication.Services
{
	public class PlotSynchronisationService : IPlotSynchronisationService
	{
		/// <summary>
		/// Only these plots are paused and restarted by recording pause transitions.
		/// </summary>
		private List<IPlotViewModel> _plotsToPauseOnPause = new List<IPlotViewModel>();
		/// <summary>
		/// Every plot here is reset when a recording starts and is paused or restarted on
		/// connection changes, whatever other lists it is in.
		/// </summary>
		private List<IPlotViewModel> _registeredPlots = new List<IPlotViewModel>();
		private List<IPlotViewModel> _plotsToPauseOnInvalidBlockadeRate = new List<IPlotViewModel>();
		
		/// <summary>
		/// Each flag is one reason to hold plots, and each is set and cleared by its own handler.
		/// </summary>
		private bool _isPaused;
		private bool _isInvalidBlockadeRate;
		private bool _isDeviceDisconnected;
		
		private readonly IRecordingDetails _recordingDetails;
		private readonly IDevice _device;
		private readonly TraceAnalysisState _traceAnalysisState;

		public PlotSynchronisationService(
			IRecordingDetails recordingDetails,
			IDevice device,
			TraceAnalysisState traceAnalysisState)
		{
			_recordingDetails = recordingDetails;
			_recordingDetails.RecordingStateChanged += _onRecordingStateChanged;

			_device = device;
			_device.ConnectionStatusChanged += _onDeviceConnectionStatusChanged;
			_device.DeviceSettingsChanged += _onDeviceSettingsChanged;

			_traceAnalysisState = traceAnalysisState;
			_traceAnalysisState.BlockadeRateChanged += _onBlockadeRateChanged;
		}

		/// <summary>
		/// Suppose the device reconnects while the recording is paused. A plot that is only
		/// registered starts, while a plot also in _plotsToPauseOnPause stays paused.
		/// </summary>
		private bool _canStart(IPlotViewModel plot)
		{
			if (_isDeviceDisconnected)
				return false;
			
			if (_isPaused && _plotsToPauseOnPause.Contains(plot))
				return false;

			if (_isInvalidBlockadeRate && _plotsToPauseOnInvalidBlockadeRate.Contains(plot))
				return false;
			
			return true;
		}
		
		private void _onRecordingStateChanged(object sender, EventArgs e)
		{
			RecordingState recordingState = _recordingDetails.CurrentRecordingState;
			
			switch (recordingState)
			{
				// All registered plots are reset, but only pause-list plots are started here.
				case RecordingState.StartingRecording:
					foreach (IPlotViewModel plot in _registeredPlots)
					{
						plot.Reset();
					}

					_isPaused = false;
					
					foreach (IPlotViewModel plot in _plotsToPauseOnPause)
					{
						if (_canStart(plot))
						{
							plot.Start();
						}
					}
					break;
				case RecordingState.RecordingInProgress:
					// Entering RecordingInProgress from a non-paused state is treated as a fresh run
					// and clears the plots; resuming from pause or a disconnect keeps their data.
					if (!_isPaused)
					{
						foreach (IPlotViewModel plot in _registeredPlots)
						{
							plot.Reset();
						}
					}
					
					// The old value is captured before clearing the flag, because the restart
					// below depends on it.
					bool wasPaused = _isPaused;
					_isPaused = false;
					
					if (wasPaused)
					{
						foreach (IPlotViewModel plot in _plotsToPauseOnPause)
						{
							if (_canStart(plot))
							{
								plot.Start();
							}
						}
					}
					break;
				case RecordingState.RecordingPaused:
					foreach (IPlotViewModel plot in _plotsToPauseOnPause)
					{
						plot.Pause();
					}

					_isPaused = true;
					break;
				// Only the flag is set, and no plot is paused. The next RecordingInProgress then
				// keeps plot data and restarts the pause-list plots instead of resetting them.
				case RecordingState.RecordingDisconnect:
					_isPaused = true;
					break;
				// A recording stopped or cancelled while paused leaves no pause behind.
				case RecordingState.NotInRecording when _isPaused:
					_isPaused = false;
					foreach (IPlotViewModel plot in _plotsToPauseOnPause.Where(_canStart))
					{
						plot.Start();
					}
					break;
			}
		}
		
		/// <summary>
		/// Statuses other than these three are ignored.
		/// </summary>
		private void _onDeviceConnectionStatusChanged(object sender, ConnectionStatusType newStatus)
		{
			switch (newStatus)
			{
				case ConnectionStatusType.Connected:
					_isDeviceDisconnected = false;
					
					foreach (IPlotViewModel plot in _registeredPlots)
					{
						if (_canStart(plot))
						{
							plot.Start();
						}
					}
					break;
				case ConnectionStatusType.TimedOut:
				case ConnectionStatusType.Disconnected:
					_isDeviceDisconnected = true;
					
					foreach (IPlotViewModel plot in _registeredPlots)
					{
						// Every registered plot is paused regardless of list membership, and only
						// the flag decides when it may restart.
						plot.Pause();
					}
					break;
			}
		}

		private void _onDeviceSettingsChanged(object sender, DeviceSettings newSettings)
		{
			// Settings pushed while a recording is paused leave the analysis state intact.
			if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingPaused)
				return;
			
			// Clear old state for any new device setting change, wait for blockades and stuff once connection is established
			_traceAnalysisState.Reset();
		}

		/// <summary>
		/// Only transitions act. For rates 5, null, null, 7, the plots pause once at the first null
		/// and start once at 7.
		/// </summary>
		private void _onBlockadeRateChanged(object sender, int? newRate)
		{
			if (newRate == null && !_isInvalidBlockadeRate)
			{
				_isInvalidBlockadeRate = true;
				
				foreach (IPlotViewModel plot in _plotsToPauseOnInvalidBlockadeRate)
				{
					plot.Pause();
				}
			}
			else if (newRate != null && _isInvalidBlockadeRate)
			{
				_isInvalidBlockadeRate = false;
				
				foreach (IPlotViewModel plot in _plotsToPauseOnInvalidBlockadeRate)
				{
					if (_canStart(plot))
					{
						plot.Start();
					}
				}
			}
		}

		/// <summary>
		/// This clears plot data only, leaving the flags unchanged and starting no plot.
		/// </summary>
		public void Reset()
		{
			foreach (IPlotViewModel plot in _registeredPlots)
			{
				plot.Reset();
			}
		}

		// Register plots you want to pause when the recording pauses
		public void RegisterAsPauseOnRecordingPause(IPlotViewModel plotViewModel)
		{
			_plotsToPauseOnPause.Add(plotViewModel);
		}

		// Register plots you want to pause when there is an invalid blockade rate to indicate bad signal/not a blockade
		public void RegisterAsPauseOnInvalidBlockadeRate(IPlotViewModel plotViewModel)
		{
			_plotsToPauseOnInvalidBlockadeRate.Add(plotViewModel);
		}

		public void Register(IPlotViewModel plotViewModel)
		{
			// There is no duplicate check, so a plot registered twice is reset, paused or started
			// twice per event.
			_registeredPlots.Add(plotViewModel);
		}
	}
}
