// Stand-in for RpsCommon.Idfs.RecordingDetails.RecordingDetailsXmlFormat of the outside RpsCommon library:
// the enumerations written into a recording details XML file.
namespace RpsCommon.Idfs.RecordingDetails;

public static class RecordingDetailsXmlFormat
{
    public enum DeviceType
    {
        NanoparticleSizer,
    }

    public enum SaveRecordType
    {
        File,
        Sample,
    }
}
