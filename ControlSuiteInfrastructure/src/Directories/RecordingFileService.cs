using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services.Recordings;
using RpsCommon.Idfs.Archive;
using RpsCommon.Idfs.FSManagement;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;
using RpsCommon.Idfs.Vcax.Gen2;

namespace ControlSuiteInfrastructure.Services.Directories;

/// <summary>
/// Makes a recording's .vcax, details XML and .idf2 archive files, named by the paths service from
/// investigation name, pressure and voltage; the header and details come from the recording
/// metadata service, with the firmware version of the connected device.
/// </summary>
public class RecordingFileService : IRecordingFileService
{
    private readonly IVcaxFileFactory _vcaxFileFactory;
    private readonly IRecordingDetailsCreatorFactory _recordingDetailsCreatorFactory;
    private readonly IArchiveFileFactory _archiveFileFactory;
    private readonly IRecordingMetadataService _recordingMetadataService;
    private readonly IControlSuitePathsService _controlSuitePathsService;
    private readonly IDevice _device;

    public RecordingFileService(IVcaxFileFactory vcaxFileFactory, IRecordingDetailsCreatorFactory recordingDetailsCreatorFactory,
        IArchiveFileFactory archiveFileFactory, IRecordingMetadataService recordingMetadataService,
        IControlSuitePathsService controlSuitePathsService, IDevice device)
    {
        _vcaxFileFactory = vcaxFileFactory;
        _recordingDetailsCreatorFactory = recordingDetailsCreatorFactory;
        _archiveFileFactory = archiveFileFactory;
        _recordingMetadataService = recordingMetadataService;
        _controlSuitePathsService = controlSuitePathsService;
        _device = device;
    }

    public IArchiveFile CreateArchiveFile(IRecordingDetails recordingDetails, DeviceSettings deviceSettings, string destinationDirectoryPath)
    {
        var name = _controlSuitePathsService.CreateArchiveName(recordingDetails.InvestigationName,
            deviceSettings.TargetPressure_Pa.ToString(), deviceSettings.TargetVoltage_mV.ToString());
        return _archiveFileFactory.CreateArchiveFile(Path.Combine(destinationDirectoryPath, name));
    }

    public IGen2RecordingDetailsXmlV1File CreateRecordingDetailsFile(IRecordingDetails recordingDetails, DeviceSettings deviceSettings, string destinationDirectoryPath, string vcaxFileName)
    {
        var recordingDetailsBuilder = new Gen2RecoringDetailsXmlV1Builder(new Gen2RecordingDetailsFactory());
        _recordingMetadataService.PopulateRecordingDetails(deviceSettings, recordingDetails, recordingDetailsBuilder);
        var name = _controlSuitePathsService.CreateXmlName(recordingDetails.InvestigationName,
            deviceSettings.TargetPressure_Pa.ToString(), deviceSettings.TargetVoltage_mV.ToString());
        return _recordingDetailsCreatorFactory.CreateRecordingDetailsFile(Path.Combine(destinationDirectoryPath, name), recordingDetailsBuilder, vcaxFileName);
    }

    public IVcaxFile CreateVcaxFile(IRecordingDetails recordingDetails, DeviceSettings deviceSettings, string destinationDirectoryPath)
    {
        var vcaxHeaderBuilder = new Gen2VcaxV1HeaderBuilder();
        _recordingMetadataService.PopulateVcaxHeader(_device.FirmwareVersion, deviceSettings, recordingDetails, vcaxHeaderBuilder);
        var name = _controlSuitePathsService.CreateVcaxFileName(recordingDetails.InvestigationName,
            deviceSettings.TargetPressure_Pa.ToString(), deviceSettings.TargetVoltage_mV.ToString());
        return _vcaxFileFactory.CreateVcaxFile(Path.Combine(destinationDirectoryPath, name), vcaxHeaderBuilder);
    }

    public IArchiveFile OpenExistingArchiveFile(string archiveFilePath)
        => _archiveFileFactory.OpenExistingArchiveFile(archiveFilePath);

    public IGen2RecordingDetailsXmlV1File OpenExistingRecordingDetailsFile(string recordingDetailsFilePath)
        => _recordingDetailsCreatorFactory.OpenExistingRecordingDetailsFile(recordingDetailsFilePath);

    public IVcaxFile OpenExistingVcaxFile(string vcaxFilePath)
        => _vcaxFileFactory.OpenExistingVcaxFile(vcaxFilePath);
}
