using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;

namespace ControlSuiteDomain.Services.Recordings;

/// <summary>
/// Provides a service to populate recording details and VCaX header metadata from device and recording information.
/// </summary>
public interface IRecordingMetadataService
{
    /// <summary>
    /// Populates the provided IGen2RecordingDetailsBuilder with recording metadata derived from device settings and current recording details.
    /// </summary>
    /// <param name="deviceSettings">Typed device settings snapshot.</param>
    /// <param name="recordingDetails">Current recording details.</param>
    /// <param name="recordingDetailsBuilder">Builder instance to mutate.</param>
    void PopulateRecordingDetails(DeviceSettings deviceSettings,
                                  IRecordingDetails recordingDetails,
                                  IGen2RecordingDetailsBuilder recordingDetailsBuilder);

    /// <summary>
    /// Populates the provided IVcaxHeaderBuilder with VCaX header values based on the device's firmware version, settings and recording details.
    /// </summary>
    /// <param name="firmwareVersion">Device firmware version string.</param>
    /// <param name="deviceSettings">Typed device settings snapshot.</param>
    /// <param name="recordingDetails">Current recording details.</param>
    /// <param name="vcaxHeaderBuilder">Builder instance to mutate.</param>
    void PopulateVcaxHeader(string? firmwareVersion,
                            DeviceSettings deviceSettings,
                            IRecordingDetails recordingDetails,
                            IVcaxHeaderBuilder vcaxHeaderBuilder);
}
