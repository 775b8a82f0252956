// Stand-in for RpsCommon.Idfs.Vcax.Gen2 of the outside RpsCommon library: the Gen2 VCAX V1 header
// builder (filled by the caller, written by VcaxFileFactory.CreateVcaxFile) and its creator factory.
namespace RpsCommon.Idfs.Vcax.Gen2;

public class Gen2VcaxV1HeaderBuilder : IVcaxHeaderBuilder
{
    public string ControlSuiteVersion { get; set; } = "";
    public string? FirmwareVersion { get; set; }
    public string ProductId { get; set; } = "";
    public int SetVoltage_mV { get; set; }
    public uint SampleRate_kHz { get; set; }
    public int CurrentRange_nA { get; set; }
    public int InternalTemperatureAtStart_C { get; set; }
    public int ApsPressure_Pa { get; set; }
    public bool LidClosed { get; set; }
    public string VcaSerialNumber { get; set; } = "";
    public string? VcaFirmware { get; set; }
    public int InputFilter { get; set; }
    public int BackgroundSampleRate { get; set; }
}

public interface IGen2VcaxCreatorFactory
{
}

public class Gen2VcaxV1Factory : IGen2VcaxCreatorFactory
{
}
