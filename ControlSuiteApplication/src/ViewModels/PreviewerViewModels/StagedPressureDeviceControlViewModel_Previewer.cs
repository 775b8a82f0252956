/*
 * Lets a designer show the staged pressure control without hardware or a recording. The
 * parameterless constructor passes the base view model a previewer zero-pressure button, default
 * StagedDeviceSettings and two private stubs. The stubs raise none of their events, so the base
 * view model sees no connection, settings or recording state changes, and their async members
 * complete at once. Two members throw NotSupportedException, so code reading them on a stub fails
 * instead of getting a value.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ControlSuiteApplication.ViewModels.PreviewerViewModels
{
    public class StagedPressureDeviceControlViewModel_Previewer : StagedPressureDeviceControlViewModel
    {
        public StagedPressureDeviceControlViewModel_Previewer() : base(new ZeroPressureTextButtonViewModel_Previewer(), new StagedDeviceSettings(), new DeviceStub(), new RecordingDetailsStub())
        {
        }

        /// <summary>
        /// Plain auto-properties that hold whatever is assigned and start at default values, so
        /// CurrentRecordingState starts at the RecordingState default.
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
            public bool ElectrolyteNameValid => true;
            /// <summary>
            /// Throws on any read, so a consumer that needs a session timer cannot use this stub.
            /// </summary>
            public ITraceAnalysisSessionTimer CurrentSessionTimer => throw new NotSupportedException();


        }

        private class DeviceStub : IDevice
        {

            /// <summary>
            /// Get-only with no initialiser, so it always reports the ConnectionStatusType default;
            /// LivePressure, LiveVoltage and LidOpen likewise stay at 0 or false.
            /// </summary>
            public ConnectionStatusType ConnectionState { get; }

            /// <summary>
            /// Throws on every read instead of returning settings.
            /// </summary>
            public DeviceSettings DeviceSettings => throw new NotSupportedException();

            public string FirmwareVersion { get; } = "";

            public int LivePressure { get; }

            public int LiveVoltage { get; }

            public bool LidOpen { get; }

            public ApsStatusCodes ApsStatus { get; }


            public event EventHandler<ApsStatusCodes> ApsStatusChanged;
            /// <summary>
            /// The only settable device member, and nothing in the stub reads it.
            /// </summary>
            public bool ResumeRecordingOnReconnect { get; set; }

            public event EventHandler<DeviceSettings> DeviceSettingsChanged;
            public event EventHandler<ConnectionStatusType> ConnectionStatusChanged;
            public event EventHandler<bool> FirmwareUpdateProgressChanged;
            public event EventHandler<bool> LidStatusChanged;
            public event EventHandler<float[]> SamplesReceived;
            public event EventHandler<float[]> FilteredSamplesReceived;
            public event EventHandler<int> LivePressureChanged;
            public event EventHandler<int> LiveVoltageChanged;

            /// <summary>
            /// Commands finish immediately without doing anything, and the two read requests always
            /// return 0.
            /// </summary>
            public Task ConnectAsync() => Task.CompletedTask;
            public Task DisconnectAsync() => Task.CompletedTask;
            public Task<short> SendGetClampVoltageAsync() => Task.FromResult((short)0);
            public Task<short> SendGetPressureReadingAsync() => Task.FromResult((short)0);
            public Task SendStartSamplingCommandAsync() => Task.CompletedTask;
            public Task SendStopSamplingCommandAsync() => Task.CompletedTask;
            public Task UpdateDeviceFirmwareAsync(string firmwarePath) => Task.CompletedTask;
            public Task UpdateDeviceSettingsAsync(DeviceSettings deviceSettings) => Task.CompletedTask;
        }

    }
}
