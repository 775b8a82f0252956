/*
 * Fills two external builders for a recording: the VCAX header and the recording details. Each
 * method writes fixed values alongside values taken from the DeviceSettings and the recording
 * details. Neither method returns anything, so the builders carry the result. IPCSInfo supplies
 * only the software version.
 */
using System;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;
using RecordingDetailsXmlFormat = RpsCommon.Idfs.RecordingDetails.RecordingDetailsXmlFormat;

namespace ControlSuiteDomain.Services.Recordings
{
    public class RecordingMetadataService : IRecordingMetadataService
    {
        private IPCSInfo _pcsInfo;

        public RecordingMetadataService(IPCSInfo pcsInfo)
        {
            _pcsInfo = pcsInfo;
        }

        public void PopulateVcaxHeader(string firmwareVersion, DeviceSettings deviceSettings, IRecordingDetails recordingDetails, IVcaxHeaderBuilder vcaxHeaderBuilder)
        {
            vcaxHeaderBuilder.ControlSuiteVersion = _pcsInfo.ShortPcsVersion;
            vcaxHeaderBuilder.FirmwareVersion = firmwareVersion;
            vcaxHeaderBuilder.ProductId = "QUABEVIK" ;
            // The voltage sign is flipped, so a target of 500 mV is stored as -500.
            vcaxHeaderBuilder.SetVoltage_mV = -deviceSettings.TargetVoltage_mV;
            // Integer division truncates: 250000 Hz gives 250, and 125500 Hz would give 125.
            vcaxHeaderBuilder.SampleRate_kHz = deviceSettings.TargetSampleRate_Hz / 1000;
            // The high-range flag gives 200 nA; otherwise the range is 20 nA.
            vcaxHeaderBuilder.CurrentRange_nA = deviceSettings.TargetCurrentRangeHigh ? 200: 20;
            // Since there's no temperature control in QUABEVIK, this is always zero.
            // This is because there's no out-of-box, easy, reliable way to downsample a 
            // trace recording to a background recording. We are freed up from this constraint
            // since the temperature is always zero.
            vcaxHeaderBuilder.InternalTemperatureAtStart_C = 0;
            vcaxHeaderBuilder.ApsPressure_Pa = deviceSettings.TargetPressure_Pa;
            vcaxHeaderBuilder.LidClosed = true;
            // The header fields from here on are fixed values that do not depend on the inputs,
            // apart from the firmware version repeated for VcaFirmware.
            vcaxHeaderBuilder.VcaSerialNumber = "99999";
            vcaxHeaderBuilder.VcaFirmware = firmwareVersion;
            vcaxHeaderBuilder.InputFilter = 0;
            vcaxHeaderBuilder.BackgroundSampleRate = 0;
        }

        public void PopulateRecordingDetails(DeviceSettings deviceSettings, IRecordingDetails recordingDetails, IGen2RecordingDetailsBuilder recordingDetailsBuilder)
        {
            // The target pressure goes into both the header and the details.
            recordingDetailsBuilder.SrPressure = deviceSettings.TargetPressure_Pa;
            // Missing optional numbers in the recording details become 0, here and below.
            recordingDetailsBuilder.SrDilution = recordingDetails.Dilution ?? 0;
            recordingDetailsBuilder.SrSampleId = recordingDetails.SampleId;
            recordingDetailsBuilder.PressureIsPa = true;
            recordingDetailsBuilder.SrParticleCharge = 0;
            recordingDetailsBuilder.DeviceId = "QUABEVIK";
            recordingDetailsBuilder.DeviceType = RecordingDetailsXmlFormat.DeviceType.NanoparticleSizer;
            recordingDetailsBuilder.SrMembraneCharge = -1;
            recordingDetailsBuilder.SrAperture = recordingDetails.NanoporeId;
            recordingDetailsBuilder.SrElectrolyteID = recordingDetails.SelectedElectrolyteType;
            recordingDetailsBuilder.SrExperiment = recordingDetails.InvestigationName;
            recordingDetailsBuilder.SrRawConcentration = recordingDetails.RawConcentration ?? 0;
            recordingDetailsBuilder.SrSize = recordingDetails.ParticleDiameter ?? 0;
            recordingDetailsBuilder.SrType = recordingDetails.IsSampleSelected ? RecordingDetailsXmlFormat.SaveRecordType.File : RecordingDetailsXmlFormat.SaveRecordType.Sample;
            // Uses local time, and each call creates a new GUID, so repeated calls give distinct
            // GUIDs.
            recordingDetailsBuilder.SrRecordTime = DateTime.Now;
            recordingDetailsBuilder.SrGuid = Guid.NewGuid();
            recordingDetailsBuilder.Gain = 0;
            recordingDetailsBuilder.Warnings = [];
        }
    }
}
