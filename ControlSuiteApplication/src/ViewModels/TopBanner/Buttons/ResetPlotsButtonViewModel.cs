/*
 * Drives a button that clears the trace analysis state and then resets every plot registered with
 * the plot synchronisation service. The button is enabled only while the recording is running or
 * auto-paused and the device is connected. This rule is checked again on each recording state or
 * connection change, and each check raises PropertyChanged for IsEnabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels.TopBanner.Buttons
{
    public class ResetPlotsButtonViewModel : IBrirorexTextImageButtonViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand ClickAction { get; set; }
        public string ButtonText { get; set; } = "Reset all plots";
        public bool IsEnabled { get; set; } = true;

        private IDevice _device;
        private readonly IRecordingDetails _recordingDetails;
        private readonly TraceAnalysisState _traceAnalysisState;
        private readonly IPlotSynchronisationService _plotSynchronisationService;

        private void _onRecordingStateChanged(object sender, EventArgs e) => _setIsEnabled();

        public ResetPlotsButtonViewModel(IDevice device, IRecordingDetails recordingDetails, TraceAnalysisState traceAnalysisState, IPlotSynchronisationService plotSynchronisationService)
        {
            _device = device;
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;

            // Created with no canExecute observable, so the command itself never blocks execution;
            // disabling depends on IsEnabled alone.
            ClickAction = ReactiveCommand.Create(_onResetButtonClicked);

            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _onRecordingStateChanged;

            _traceAnalysisState = traceAnalysisState;

            _plotSynchronisationService = plotSynchronisationService;

            // Computes the starting state from current values, so the button is correct before any
            // event arrives.
            _setIsEnabled();
        }

        private void _setIsEnabled()
        {
            // Only RecordingInProgress and the automatic pauses (lid open, disconnect) count as
            // recording here; every other state, including a manual RecordingPaused, disables the button.
            bool isRecording = _recordingDetails.CurrentRecordingState == RecordingState.RecordingInProgress ||
                              _recordingDetails.CurrentRecordingState == RecordingState.RecordingLidOpen ||
                              _recordingDetails.CurrentRecordingState == RecordingState.RecordingDisconnect;

            // Both conditions must hold: for example, a recording in RecordingLidOpen while the
            // device is disconnected leaves the button disabled.
            IsEnabled = isRecording && _device.ConnectionState == ConnectionStatusType.Connected;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }

        private void _deviceConnectionStatusChanged(object sender, ConnectionStatusType e) => _setIsEnabled();

        private void _onResetButtonClicked()
        {
            // The analysis state is cleared before the plots are asked to reset.
            _traceAnalysisState.Reset();
            _plotSynchronisationService.Reset();
        }
    }
}
