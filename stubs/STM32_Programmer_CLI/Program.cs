// Stand-in for the STM32 programmer's command-line tool (STM32_Programmer_CLI), as Stm32ProgrammerServiceManager calls it:
//   -l usb                                list USB DFU devices: the instrument stand-in while it is in DFU mode
//   -c port=usb1 -w|-d <file.hex> [-v] [-s]  check the Intel HEX file, "download" it, verify, and start the device
// It talks to the instrument stand-in through its DFU state file <INSTRUMENT_STANDIN_DIR>/dfu ("dfu" while waiting).
// Starting the device writes "flashed <major>.<minor>" there: the new firmware version is the first two data bytes
// (major, minor) of the file's first data record; "-s" alone starts the device with its old firmware.
using System.Globalization;

var dir = Environment.GetEnvironmentVariable("INSTRUMENT_STANDIN_DIR") is { Length: > 0 } d
    ? d : Path.Combine(Path.GetTempPath(), "instrument-standin");
var dfuFile = Path.Combine(dir, "dfu");
bool inDfu = File.Exists(dfuFile) && File.ReadAllText(dfuFile).StartsWith("dfu");
string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? "";

Console.WriteLine("STM32_Programmer_CLI stand-in");
if (args is ["-l", ..])
{
    if (!inDfu)
    {
        Console.WriteLine("Total number of available STM32 device in DFU mode: 0");
        return 0;
    }
    Console.WriteLine("Total number of available STM32 device in DFU mode: 1");
    Console.WriteLine("  Device Index : USB1");
    Console.WriteLine("  USB Bus Number : 001  VID : 0x0483  PID : 0xDF11");
    return 0;
}

if (!Option("-c").Equals("port=usb1", StringComparison.OrdinalIgnoreCase))
    return Fail("Usage: -l usb | -c port=usb1 -w <file.hex> [-v] [-s]");
if (!inDfu)
    return Fail("No DFU device found on port usb1");
Console.WriteLine("Connected to USB1 (DFU)");

var file = args.Contains("-w") ? Option("-w") : Option("-d");
if (file == "")
    return args.Contains("-s") ? Start(null) : 0;
if (!File.Exists(file))
    return Fail($"File does not exist: {file}");
Console.WriteLine($"Opening and parsing file: {Path.GetFileName(file)}");
var (error, dataBytes, firstData) = ParseIntelHex(File.ReadAllLines(file));
if (error is not null)
    return Fail($"Wrong file format: {error}");
if (firstData is not { Length: >= 2 })
    return Fail("No firmware version: the first data record needs two bytes (major, minor)");
Console.WriteLine($"Memory Programming ...\n  File : {Path.GetFileName(file)}\n  Size : {dataBytes} Bytes");
Console.WriteLine("Download in Progress:\n[==================================================] 100%");
Console.WriteLine("File download complete");
if (args.Contains("-v"))
    Console.WriteLine("Download verified successfully");
return args.Contains("-s") ? Start($"{firstData[0]}.{firstData[1]}") : 0;

int Start(string? version)
{
    var temp = dfuFile + ".tmp";
    File.WriteAllText(temp, $"flashed {version}\n");
    File.Move(temp, dfuFile, true);
    Console.WriteLine("Start operation achieved successfully");
    return 0;
}

static int Fail(string message)
{
    Console.WriteLine($"Error: {message}");
    return 1;
}

// Intel HEX: ":" count(1) address(2) type(1) data(count) checksum(1), the byte sum being 0 mod 256; one end record, last.
static (string? error, int dataBytes, byte[]? firstData) ParseIntelHex(string[] lines)
{
    int dataBytes = 0;
    byte[]? firstData = null;
    bool ended = false;
    for (int n = 0; n < lines.Length; n++)
    {
        var line = lines[n].Trim();
        if (line == "")
            continue;
        if (ended)
            return ($"line {n + 1}: record after the end record", 0, null);
        if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0 ||
            !line.Skip(1).All(Uri.IsHexDigit))
            return ($"line {n + 1}: not a record", 0, null);
        var bytes = Convert.FromHexString(line.AsSpan(1));
        if (bytes.Length != bytes[0] + 5)
            return ($"line {n + 1}: byte count {bytes[0]} does not match the record", 0, null);
        if (bytes.Sum(b => b) % 256 != 0)
            return ($"line {n + 1}: checksum mismatch", 0, null);
        switch (bytes[3])
        {
            case 0:
                dataBytes += bytes[0];
                firstData ??= bytes[4..^1];
                break;
            case 1 when bytes[0] == 0:
                ended = true;
                break;
            case 2 or 3 or 4 or 5:
                break;
            default:
                return ($"line {n + 1}: bad record type {bytes[3].ToString("X2", CultureInfo.InvariantCulture)}", 0, null);
        }
    }
    return ended ? (null, dataBytes, firstData) : ("no end record", 0, null);
}
