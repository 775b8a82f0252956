// Stand-in for RpsCommon.Idfs.Vcax.IVcaxHeaderBuilder of the outside RpsCommon library:
// the fields of a .vcax file header.
namespace RpsCommon.Idfs.Vcax;

public interface IVcaxHeaderBuilder
{
    string ControlSuiteVersion { get; set; }
    string? FirmwareVersion { get; set; }
    string ProductId { get; set; }
    int SetVoltage_mV { get; set; }
    uint SampleRate_kHz { get; set; }
    int CurrentRange_nA { get; set; }
    int InternalTemperatureAtStart_C { get; set; }
    int ApsPressure_Pa { get; set; }
    bool LidClosed { get; set; }
    string VcaSerialNumber { get; set; }
    string? VcaFirmware { get; set; }
    int InputFilter { get; set; }
    int BackgroundSampleRate { get; set; }
}
