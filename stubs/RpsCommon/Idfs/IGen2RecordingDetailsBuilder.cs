// Stand-in for RpsCommon.Idfs.RecordingDetails.IGen2RecordingDetailsBuilder of the outside RpsCommon library:
// the fields of a recording details XML file.
namespace RpsCommon.Idfs.RecordingDetails;

public interface IGen2RecordingDetailsBuilder
{
    int SrPressure { get; set; }
    int SrDilution { get; set; }
    string SrSampleId { get; set; }
    bool PressureIsPa { get; set; }
    int SrParticleCharge { get; set; }
    string DeviceId { get; set; }
    RecordingDetailsXmlFormat.DeviceType DeviceType { get; set; }
    int SrMembraneCharge { get; set; }
    string SrAperture { get; set; }
    string SrElectrolyteID { get; set; }
    string SrExperiment { get; set; }
    double SrRawConcentration { get; set; }
    int SrSize { get; set; }
    RecordingDetailsXmlFormat.SaveRecordType SrType { get; set; }
    DateTime SrRecordTime { get; set; }
    Guid SrGuid { get; set; }
    int Gain { get; set; }
    List<string> Warnings { get; set; }
}
