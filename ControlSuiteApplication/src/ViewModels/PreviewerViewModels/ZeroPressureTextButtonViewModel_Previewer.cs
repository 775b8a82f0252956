/*
 * Gives the zero-pressure button view model a parameterless constructor for previewing. It passes
 * the base class two private stubs, the label "Zero", a command whose task completes at once, and
 * true for the last argument. The stubs never raise their events and their async members finish
 * immediately, so the button sees no state or connection change while previewed. Reading
 * CurrentSessionTimer or DeviceSettings on a stub throws NotSupportedException.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ControlSuiteApplication.ViewModels.PreviewerViewModels
{
    public class ZeroPressureTextButtonViewModel_Previewer : ZeroPressureTextButtonViewModel
    {
        /// <summary>
        /// ReactiveCommand.CreateFromTask wraps a task that is already complete, so executing the
        /// command finishes immediately and has no effect.
        /// </summary>
        public ZeroPressureTextButtonViewModel_Previewer() : base(new RecordingDetailsStub(), new DeviceStub(), "Zero", ReactiveCommand.CreateFromTask(() => { return Task.CompletedTask; }), true)
        {
        }

        /// <summary>
        /// Auto-properties keep any assigned value and start at their defaults, so
        /// CurrentRecordingState starts at the RecordingState default and ElectrolyteTypes starts
        /// at null.
        /// </summary>
        private class RecordingDetailsStub : IRecordingDetails
        {
            public bool IsValid { get; set; }
            public string InvestigationName { get; set; }
            public string SampleId { get; set; }
            public string NanoporeId { get; set; }
            public int? Dilution { get; set; }
            public int? ParticleDiameter { get; set; }
            public double? RawConcentration { get; set; }
            public string DefaultElectrolyteType { get; set; }
            public string SelectedElectrolyteType { get; set; }
            public IEnumerable<string> ElectrolyteTypes { get; set; }

            public string OutputDirectoryPath { get; set; }
            public event EventHandler RecordingStateChanged;
            public event EventHandler<bool> SliderButtonChanged;
            public event EventHandler<IEnumerable<string>> ElectrolyteTypesChanged;
            public event EventHandler<string> SelectedElectrolyteTypeChanged;

            public bool IsSampleSelected { get; set; }
            public RecordingState CurrentRecordingState { get; set; }
            /// <summary>
            /// Always true, whatever SelectedElectrolyteType holds.
            /// </summary>
            public bool ElectrolyteNameValid => true;
            public ITraceAnalysisSessionTimer CurrentSessionTimer => throw new NotSupportedException();

        }

        private class DeviceStub : IDevice
        {

            /// <summary>
            /// No setter or initialiser, so the connection state stays at the ConnectionStatusType
            /// default for the life of the stub.
            /// </summary>
            public ConnectionStatusType ConnectionState { get; }

            /// <summary>
            /// Throws on every read, so a consumer that needs device settings fails while
            /// previewed.
            /// </summary>
            public ControlSuiteDomain.Entities.DeviceSettings DeviceSettings => throw new NotSupportedException();

            public string FirmwareVersion { get; } = "";

            public int LivePressure { get; }

            public int LiveVoltage { get; }

            /// <summary>
            /// Stays false, so the lid never reports as open.
            /// </summary>
            public bool LidOpen { get; }

            public ApsStatusCodes ApsStatus { get; }


            public event EventHandler<ApsStatusCodes> ApsStatusChanged;
            /// <summary>
            /// Settable, but never read inside the stub.
            /// </summary>
            public bool ResumeRecordingOnReconnect { get; set; }

            public event EventHandler<ControlSuiteDomain.Entities.DeviceSettings> DeviceSettingsChanged;
            public event EventHandler<ConnectionStatusType> ConnectionStatusChanged;
            public event EventHandler<bool> FirmwareUpdateProgressChanged;
            public event EventHandler<bool> LidStatusChanged;
            public event EventHandler<float[]> SamplesReceived;
            public event EventHandler<float[]> FilteredSamplesReceived;
            public event EventHandler<int> LivePressureChanged;
            public event EventHandler<int> LiveVoltageChanged;

            /// <summary>
            /// Each command completes immediately, and the clamp voltage and pressure reads always
            /// return 0.
            /// </summary>
            public Task ConnectAsync() => Task.CompletedTask;
            public Task DisconnectAsync() => Task.CompletedTask;
            public Task<short> SendGetClampVoltageAsync() => Task.FromResult((short)0);
            public Task<short> SendGetPressureReadingAsync() => Task.FromResult((short)0);
            public Task SendStartSamplingCommandAsync() => Task.CompletedTask;
            public Task SendStopSamplingCommandAsync() => Task.CompletedTask;
            public Task UpdateDeviceFirmwareAsync(string firmwarePath) => Task.CompletedTask;
            public Task UpdateDeviceSettingsAsync(ControlSuiteDomain.Entities.DeviceSettings deviceSettings) => Task.CompletedTask;
        }

    }
}
