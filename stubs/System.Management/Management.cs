// Stand-in for WMI (System.Management, Windows only): answers
// "SELECT * FROM Win32_SerialPort [WHERE <property> LIKE '<pattern>']" from a plain file listing this
// machine's serial ports, one "DeviceID|PNPDeviceID" per line (e.g. "/tmp/brx-tty|USB\VID_0483&PID_5740\0001").
// The file is named by the environment variable WMI_WIN32_SERIALPORT_FILE (default: <temp>/win32_serialport.txt)
// and is read on every Get(). Ports whose device file is gone are left out.
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementException : Exception
{
    public ManagementException(string message) : base(message) { }
}

public class ManagementBaseObject
{
    private readonly Dictionary<string, object> _properties;

    internal ManagementBaseObject(Dictionary<string, object> properties) => _properties = properties;

    public object this[string propertyName] =>
        _properties.TryGetValue(propertyName, out var value) ? value : throw new ManagementException("Not found");
}

public class ManagementObject : ManagementBaseObject
{
    internal ManagementObject(Dictionary<string, object> properties) : base(properties) { }
}

public class ManagementObjectCollection : ICollection, IDisposable
{
    private readonly List<ManagementObject> _objects;

    internal ManagementObjectCollection(List<ManagementObject> objects) => _objects = objects;

    public int Count => _objects.Count;
    public bool IsSynchronized => false;
    public object SyncRoot => this;
    public void CopyTo(Array array, int index) => ((ICollection)_objects).CopyTo(array, index);
    public IEnumerator GetEnumerator() => _objects.GetEnumerator();
    /// <summary>
    /// Disposing frees nothing in this stub, while the System.Management collection releases the
    /// WMI objects it holds.
    /// </summary>
    public void Dispose() { }
}

public class ManagementObjectSearcher : Component
{
    public const string SerialPortFileVariable = "WMI_WIN32_SERIALPORT_FILE";

    private static readonly Regex _query = new(
        @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s+LIKE\s+'(.*)')?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private readonly string _queryString;

    public ManagementObjectSearcher(string queryString) => _queryString = queryString;

    public static string SerialPortFilePath =>
        Environment.GetEnvironmentVariable(SerialPortFileVariable) is { Length: > 0 } path
            ? path
            : Path.Combine(Path.GetTempPath(), "win32_serialport.txt");

    public ManagementObjectCollection Get()
    {
        var match = _query.Match(_queryString);
        if (!match.Success)
            throw new ManagementException("Invalid query");
        // This stub answers only Win32_SerialPort and throws "Invalid class" for any other class,
        // where WMI answers queries on every class it knows.
        if (!match.Groups[1].Value.Equals("Win32_SerialPort", StringComparison.OrdinalIgnoreCase))
            throw new ManagementException("Invalid class");

        Regex? like = null;
        if (match.Groups[2].Success)
        {
            // WQL LIKE: % is any run of characters, _ is one character, compared without case.
            var pattern = string.Concat(match.Groups[3].Value.Select(c =>
                c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString())));
            like = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        var rows = new List<ManagementObject>();
        var file = SerialPortFilePath;
        if (!File.Exists(file))
            return new ManagementObjectCollection(rows);

        foreach (var line in File.ReadAllLines(file))
        {
            var fields = line.Split('|');
            if (fields.Length < 2 || !DeviceExists(fields[0].Trim()))
                continue;
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["DeviceID"] = fields[0].Trim(),
                ["PNPDeviceID"] = fields[1].Trim()
            };
            // Rows carry only DeviceID and PNPDeviceID, so a LIKE on any other Win32_SerialPort
            // property matches no port here, unlike WMI.
            if (like is not null && !(properties.TryGetValue(match.Groups[2].Value, out var value)
                                      && like.IsMatch(value.ToString()!)))
                continue;
            rows.Add(new ManagementObject(properties));
        }
        return new ManagementObjectCollection(rows);
    }

    // A symlink whose target is gone (an unplugged pseudo-terminal) counts as gone.
    private static bool DeviceExists(string path)
    {
        var info = new FileInfo(path);
        return info.Exists && (info.LinkTarget is null || info.ResolveLinkTarget(true)?.Exists == true);
    }
}
