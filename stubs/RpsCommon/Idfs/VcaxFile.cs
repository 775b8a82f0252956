// Stand-in for the .vcax recording file of the outside RpsCommon library (RpsCommon.Idfs.Vcax).
// Layout: "VCAX", format version (ushort), field count (int), then per IVcaxHeaderBuilder field its name,
// a has-value flag and its invariant text (BinaryWriter strings); after the header the samples as
// little-endian float32 (nA) up to the end of the file.
using System.Runtime.InteropServices;
using System.Text;
using RpsCommon.Idfs.Vcax.Gen2;
using RpsCommon.Idfs.Vcax.Gen2.RecordingProperties;

namespace RpsCommon.Idfs.Vcax;

public interface IVcaxFile : IDisposable
{
    string GetPath();

    void WriteSamples(float[] samples, int count);
}

public interface IVcaxFileFactory
{
    IVcaxFile CreateVcaxFile(string vcaxFilePath, IVcaxHeaderBuilder header);

    IVcaxFile OpenExistingVcaxFile(string vcaxFilePath);
}

public class VcaxFileFactory : IVcaxFileFactory
{
    public IVcaxFile CreateVcaxFile(string vcaxFilePath, IVcaxHeaderBuilder header)
    {
        using (var stream = new FileStream(vcaxFilePath, FileMode.CreateNew, FileAccess.Write))
        using (var writer = new BinaryWriter(stream, Encoding.UTF8))
        {
            var fields = typeof(IVcaxHeaderBuilder).GetProperties();
            writer.Write(Encoding.ASCII.GetBytes(Gen2VcaxV1RecordingProperties.FileMagic));
            writer.Write(Gen2VcaxV1RecordingProperties.FormatVersion);
            writer.Write(fields.Length);
            foreach (var field in fields)
            {
                var value = field.GetValue(header);
                writer.Write(field.Name);
                writer.Write(value != null);
                writer.Write(value == null ? "" : FieldText.Format(value));
            }
        }

        return new VcaxFile(Path.GetFullPath(vcaxFilePath));
    }

    public IVcaxFile OpenExistingVcaxFile(string vcaxFilePath)
    {
        VcaxFile.ReadHeader(vcaxFilePath);
        return new VcaxFile(Path.GetFullPath(vcaxFilePath));
    }
}

/// <summary>
/// Each WriteSamples opens the file for appending and closes it again, so no handle stays open and
/// the archive tool can read the file whenever it is added.
/// </summary>
public class VcaxFile : IVcaxFile
{
    private readonly string _path;

    internal VcaxFile(string path)
    {
        _path = path;
    }

    public string GetPath() => _path;

    public void WriteSamples(float[] samples, int count)
    {
        using var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.Read);
        stream.Write(MemoryMarshal.AsBytes(samples.AsSpan(0, count)));
    }

    public void Dispose()
    {
    }

    public static IVcaxHeaderBuilder ReadHeader(string vcaxFilePath)
    {
        using var reader = new BinaryReader(File.OpenRead(vcaxFilePath), Encoding.UTF8);
        return _readHeader(reader, vcaxFilePath);
    }

    public static float[] ReadSamples(string vcaxFilePath)
    {
        using var reader = new BinaryReader(File.OpenRead(vcaxFilePath), Encoding.UTF8);
        _readHeader(reader, vcaxFilePath);
        var bytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        return MemoryMarshal.Cast<byte, float>(bytes).ToArray();
    }

    private static IVcaxHeaderBuilder _readHeader(BinaryReader reader, string vcaxFilePath)
    {
        var magic = Encoding.ASCII.GetString(reader.ReadBytes(Gen2VcaxV1RecordingProperties.FileMagic.Length));
        var version = reader.ReadUInt16();
        if (magic != Gen2VcaxV1RecordingProperties.FileMagic || version != Gen2VcaxV1RecordingProperties.FormatVersion)
        {
            throw new InvalidDataException("Not a Gen2 VCAX V1 file: " + vcaxFilePath);
        }

        var header = new Gen2VcaxV1HeaderBuilder();
        var fieldCount = reader.ReadInt32();
        for (var i = 0; i < fieldCount; i++)
        {
            var field = typeof(IVcaxHeaderBuilder).GetProperty(reader.ReadString());
            var hasValue = reader.ReadBoolean();
            var text = reader.ReadString();
            field?.SetValue(header, hasValue ? FieldText.Parse(field.PropertyType, text) : null);
        }

        return header;
    }
}

/// <summary>
/// Header service of one header layout (T); the stand-in writes the one layout described above.
/// </summary>
public interface IVcaxFileHeaderService<T>
{
}

public class VcaxFileHeaderService<T> : IVcaxFileHeaderService<T>
{
}
