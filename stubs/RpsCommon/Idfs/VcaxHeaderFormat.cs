// Stand-in for the header layout holders of the outside RpsCommon library (RpsCommon.Idfs.Vcax.VcaxHeaderFormat,
// RpsCommon.Idfs.Vcax.Gen2.RecordingProperties), used as type arguments of VcaxFileHeaderService<T>.
namespace RpsCommon.Idfs.Vcax.VcaxHeaderFormat
{
    public static class VcaxHeaderFormat
    {
        public class ExoidSettings
        {
        }
    }

    public static class Gen2VcaxHeaderFormat
    {
        public class Gen2VcaxV1Header
        {
        }
    }
}

namespace RpsCommon.Idfs.Vcax.Gen2.RecordingProperties
{
    /// <summary>
    /// The marker and version at the start of a Gen2 VCAX V1 file.
    /// </summary>
    public static class Gen2VcaxV1RecordingProperties
    {
        public const string FileMagic = "VCAX";
        public const ushort FormatVersion = 1;
    }
}
