/*
 * Contract for a connected instrument: connecting and disconnecting, one-off pressure and clamp
 * voltage reads, starting and stopping sampling, and pushing settings and firmware. Live readings,
 * lid state and APS status each come with a matching change event. Sample data arrives through the
 * SamplesReceived and FilteredSamplesReceived events inherited from ISampleReceiver.
 */
namespace ControlSuiteDomain.Entities.Device;

using System;
using System.Threading.Tasks;
using Enums;
using ValueObjects;
using Services;
using RpsCommon.Idfs.Vcax;

/// <summary>
/// Represents Brirorex communication
/// </summary>
public interface IDevice : ISampleReceiver
{
    /// <summary>
    /// Reported as ConnectionStatusType, not DeviceConnectionState; RecordingDetails.IsValid is
    /// false unless this equals Connected.
    /// </summary>
    ConnectionStatusType ConnectionState { get; }
    DeviceSettings DeviceSettings { get; }
    event EventHandler<DeviceSettings> DeviceSettingsChanged;
    event EventHandler<ConnectionStatusType> ConnectionStatusChanged;
    event EventHandler<bool> FirmwareUpdateProgressChanged;
    Task ConnectAsync();
    Task DisconnectAsync();
    Task<short> SendGetPressureReadingAsync();
    Task<short> SendGetClampVoltageAsync();

    Task SendStartSamplingCommandAsync();

    Task SendStopSamplingCommandAsync();

    Task UpdateDeviceSettingsAsync(DeviceSettings deviceSettings);

    int LivePressure { get; }

    int LiveVoltage { get; }

    bool LidOpen { get; }
    ApsStatusCodes ApsStatus { get; }

    event EventHandler<int> LivePressureChanged;

    event EventHandler<int> LiveVoltageChanged;

    event EventHandler<bool> LidStatusChanged;

    event EventHandler<ApsStatusCodes> ApsStatusChanged;

    Task UpdateDeviceFirmwareAsync(string firmwarePath);

    string FirmwareVersion { get; }

    bool ResumeRecordingOnReconnect { get; set; }
}
