// Stand-in for the recording details XML file of the outside RpsCommon library (RpsCommon.Idfs.RecordingDetails).
// Layout: <Gen2RecordingDetails Version="1"><VcaxFileName/> then one element per IGen2RecordingDetailsBuilder
// field holding its invariant text (Warnings: one <Warning> child per entry)</Gen2RecordingDetails>.
using System.Xml.Linq;

namespace RpsCommon.Idfs.RecordingDetails;

public interface IGen2RecordingDetailsXmlV1File : IDisposable
{
    string GetPath();
}

public interface IRecordingDetailsCreatorFactory
{
    IGen2RecordingDetailsXmlV1File CreateRecordingDetailsFile(string recordingDetailsFilePath,
        IGen2RecordingDetailsBuilder details, string vcaxFileName);

    IGen2RecordingDetailsXmlV1File OpenExistingRecordingDetailsFile(string recordingDetailsFilePath);
}

public class Gen2RecordingDetailsFactory : IRecordingDetailsCreatorFactory
{
    internal const string RootName = "Gen2RecordingDetails";
    internal const string VcaxFileNameName = "VcaxFileName";
    internal const string WarningName = "Warning";

    public IGen2RecordingDetailsXmlV1File CreateRecordingDetailsFile(string recordingDetailsFilePath,
        IGen2RecordingDetailsBuilder details, string vcaxFileName)
    {
        var root = new XElement(RootName, new XAttribute("Version", 1), new XElement(VcaxFileNameName, vcaxFileName));
        foreach (var field in typeof(IGen2RecordingDetailsBuilder).GetProperties())
        {
            var value = field.GetValue(details);
            root.Add(value is List<string> warnings
                ? new XElement(field.Name, warnings.Select(warning => new XElement(WarningName, warning)))
                : new XElement(field.Name, value == null ? "" : FieldText.Format(value)));
        }

        using (var stream = new FileStream(recordingDetailsFilePath, FileMode.CreateNew, FileAccess.Write))
        {
            new XDocument(root).Save(stream);
        }

        return new Gen2RecordingDetailsXmlV1File(Path.GetFullPath(recordingDetailsFilePath));
    }

    public IGen2RecordingDetailsXmlV1File OpenExistingRecordingDetailsFile(string recordingDetailsFilePath)
    {
        if (XDocument.Load(recordingDetailsFilePath).Root?.Name != RootName)
        {
            throw new InvalidDataException("Not a Gen2 recording details XML V1 file: " + recordingDetailsFilePath);
        }

        return new Gen2RecordingDetailsXmlV1File(Path.GetFullPath(recordingDetailsFilePath));
    }
}

/// <summary>
/// Fields of a details file; the file itself is written by the factory it is built for.
/// </summary>
public class Gen2RecoringDetailsXmlV1Builder(Gen2RecordingDetailsFactory factory) : IGen2RecordingDetailsBuilder
{
    private readonly Gen2RecordingDetailsFactory _factory = factory;

    public int SrPressure { get; set; }
    public int SrDilution { get; set; }
    public string SrSampleId { get; set; } = "";
    public bool PressureIsPa { get; set; }
    public int SrParticleCharge { get; set; }
    public string DeviceId { get; set; } = "";
    public RecordingDetailsXmlFormat.DeviceType DeviceType { get; set; }
    public int SrMembraneCharge { get; set; }
    public string SrAperture { get; set; } = "";
    public string SrElectrolyteID { get; set; } = "";
    public string SrExperiment { get; set; } = "";
    public double SrRawConcentration { get; set; }
    public int SrSize { get; set; }
    public RecordingDetailsXmlFormat.SaveRecordType SrType { get; set; }
    public DateTime SrRecordTime { get; set; }
    public Guid SrGuid { get; set; }
    public int Gain { get; set; }
    public List<string> Warnings { get; set; } = [];
}

/// <summary>
/// The file is written whole when it is created, so no handle stays open.
/// </summary>
public class Gen2RecordingDetailsXmlV1File : IGen2RecordingDetailsXmlV1File
{
    private readonly string _path;

    internal Gen2RecordingDetailsXmlV1File(string path)
    {
        _path = path;
    }

    public string GetPath() => _path;

    public void Dispose()
    {
    }

    public static IGen2RecordingDetailsBuilder ReadDetails(string recordingDetailsFilePath)
    {
        var root = XDocument.Load(recordingDetailsFilePath).Root!;
        var details = new Gen2RecoringDetailsXmlV1Builder(new Gen2RecordingDetailsFactory());
        foreach (var field in typeof(IGen2RecordingDetailsBuilder).GetProperties())
        {
            var element = root.Element(field.Name);
            if (element != null)
            {
                field.SetValue(details, field.PropertyType == typeof(List<string>)
                    ? element.Elements(Gen2RecordingDetailsFactory.WarningName).Select(warning => warning.Value).ToList()
                    : FieldText.Parse(field.PropertyType, element.Value));
            }
        }

        return details;
    }

    public static string ReadVcaxFileName(string recordingDetailsFilePath) =>
        XDocument.Load(recordingDetailsFilePath).Root!.Element(Gen2RecordingDetailsFactory.VcaxFileNameName)!.Value;
}
