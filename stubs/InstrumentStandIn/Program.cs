// Stand-in for the instrument (USB serial device VID 0483 / PID 5740) that 005 DeviceComms talks to.
// It serves the device protocol on a pseudo-terminal behind a stable symlink (<dir>/tty), lists that path in
// the serial-port file read by the System.Management stand-in, streams sample packets in real time once
// sampling starts, and goes through a DFU cycle with the STM32_Programmer_CLI stand-in (state file <dir>/dfu).
// Settings (environment): INSTRUMENT_STANDIN_DIR (default <temp>/instrument-standin),
// WMI_WIN32_SERIALPORT_FILE (default <temp>/win32_serialport.txt). Typed commands: see Help below; the same
// lines appended to <dir>/control are obeyed too.
using System.Collections.Concurrent;
using System.Diagnostics;
using InstrumentStandIn;

var dir = Environment.GetEnvironmentVariable("INSTRUMENT_STANDIN_DIR") is { Length: > 0 } d
    ? d : Path.Combine(Path.GetTempPath(), "instrument-standin");
var portFile = Environment.GetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE") is { Length: > 0 } f
    ? f : Path.Combine(Path.GetTempPath(), "win32_serialport.txt");
var seed = args.Length > 0 && int.TryParse(args[0], out var s) ? s : 1;
var instrument = new Instrument(dir, portFile, seed);

var commands = new ConcurrentQueue<string>();
new Thread(() =>
{
    // Without a console (CI) ReadLine returns null at once: only this reader stops, not the program.
    while (Console.In.ReadLine() is { } line)
        commands.Enqueue(line);
}) { IsBackground = true }.Start();

instrument.Run(commands);

internal sealed class Instrument(string dir, string portFile, int seed)
{
    private const int SamplesPerPacket = 4064; // large enough for System.IO.Ports on Linux at 500 kHz
    private const string PnpDeviceId = @"USB\VID_0483&PID_5740\STANDIN0001";
    private static readonly Dictionary<string, double> DipRates = new() { ["none"] = 0, ["normal"] = 20, ["high"] = 300 };

    private readonly string _link = Path.Combine(dir, "tty");
    private readonly string _dfuFile = Path.Combine(dir, "dfu");
    private readonly string _controlFile = Path.Combine(dir, "control");
    private readonly Random _random = new(seed);
    private readonly Dictionary<int, short> _registers = new();
    private readonly Queue<byte[]> _replies = new(), _packets = new();
    private readonly List<byte> _incoming = new();
    private Pty? _pty;
    private byte[]? _sending;
    private int _sendingOffset;
    private long _controlOffset;

    private ushort _fwMajor = 3, _fwMinor = 12;
    private ushort _rateKHz, _rangeNa, _seq, _aps = 2;
    private short _clampRaw, _pressureSetpointDpa;
    private double _pressureDpa, _dipsPerSecond = DipRates["normal"];
    private bool _sampling, _paused, _lidOpen, _quit;
    private readonly Stopwatch _clock = new();
    private long _packetsSinceClockStart, _sampleIndex, _nextDipAt, _dipStart = -1, _dipWidth;
    private double _dipDepth;
    private long _lastDrainMs;
    private int _opens;

    public void Run(ConcurrentQueue<string> commands)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(_controlFile, "");
        File.Delete(_dfuFile);
        Plug();
        Console.WriteLine(Help);
        var buffer = new byte[4096];
        var poll = new Libc.PollFd[2];
        long nextControlCheck = 0;
        while (!_quit)
        {
            if (_pty is null)
            {
                Thread.Sleep(50);
                CheckFlashed();
            }
            else
            {
                poll[0] = new Libc.PollFd { Fd = _pty.Inotify, Events = Libc.POLLIN };
                poll[1] = new Libc.PollFd { Fd = _pty.Master, Events = Libc.POLLIN };
                Libc.poll(poll, 2, 1);
                // Session edges are handled before master data, so a new session never sees old bytes.
                foreach (var opened in _pty.ReadSessionEvents())
                    StartSession(opened);
                int n;
                while (_pty is not null && (n = _pty.Read(buffer)) > 0)
                    ReceiveBytes(buffer, n);
                if (_pty is not null)
                {
                    Stream();
                    Send();
                }
            }
            while (commands.TryDequeue(out var line))
                Obey(line);
            if (Environment.TickCount64 >= nextControlCheck)
            {
                nextControlCheck = Environment.TickCount64 + 50;
                ReadControlFile(commands);
            }
        }
        Unplug();
    }

    private const string Help =
        "Commands: lid open | lid close | aps <code> | dips none|normal|high | pause | resume | unplug | plug | status | quit";

    private void Obey(string line)
    {
        var words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words)
        {
            case ["lid", "open" or "close"]: _lidOpen = words[1] == "open"; break;
            case ["aps", var code] when ushort.TryParse(code, out var aps) && aps < 0x8000: _aps = aps; break;
            case ["dips", var rate] when DipRates.ContainsKey(rate):
                _dipsPerSecond = DipRates[rate];
                _nextDipAt = _sampleIndex + NextDipGap();
                break;
            case ["pause"]: _paused = true; break;
            case ["resume"]: _paused = false; RestartClock(); break;
            case ["unplug"]: Unplug(); break;
            case ["plug"] when _pty is null: File.Delete(_dfuFile); Plug(); break; // also leaves DFU, unflashed
            case ["status"]: break;
            case ["quit"]: _quit = true; break;
            case []: return;
            default: Console.WriteLine($"? {line.Trim()}  ({Help})"); return;
        }
        Console.WriteLine($"[{line.Trim()}] port {(_pty is null ? "unplugged" : _pty.SlavePath)}, fw {_fwMajor}.{_fwMinor}, " +
                          $"sampling {_sampling}, paused {_paused}, lid {(_lidOpen ? "open" : "closed")}, aps {_aps}, " +
                          $"dips/s {_dipsPerSecond}, {_rateKHz} kHz, range {_rangeNa} nA, clamp {-_clampRaw} mV, " +
                          $"pressure {_pressureDpa / 10:0.0}/{_pressureSetpointDpa / 10.0} Pa");
    }

    private void ReadControlFile(ConcurrentQueue<string> commands)
    {
        using var stream = new FileStream(_controlFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (stream.Length <= _controlOffset)
            return;
        stream.Position = _controlOffset;
        var text = new StreamReader(stream).ReadToEnd();
        var complete = text.LastIndexOf('\n') + 1; // only whole lines
        _controlOffset += System.Text.Encoding.UTF8.GetByteCount(text[..complete]);
        foreach (var line in text[..complete].Split('\n'))
            commands.Enqueue(line);
    }

    // ---- connection, unplug and DFU ----

    private void Plug()
    {
        _rateKHz = 250; _rangeNa = 200; _clampRaw = 0; _pressureSetpointDpa = 0; _pressureDpa = 0; _sampling = false;
        _pty = new Pty();
        _opens = 0;
        File.Delete(_link);
        File.CreateSymbolicLink(_link, _pty.SlavePath);
        WritePortList(true);
        Console.WriteLine($"Plugged in: {_link} -> {_pty.SlavePath}, firmware {_fwMajor}.{_fwMinor}, listed in {portFile}");
    }

    private void Unplug()
    {
        if (_pty is null)
            return;
        WritePortList(false);
        File.Delete(_link);
        _pty.Dispose();
        _pty = null;
        _sampling = false;
        ClearOutput();
        Console.WriteLine("Unplugged");
    }

    private void WritePortList(bool listed)
    {
        var lines = File.Exists(portFile) ? File.ReadAllLines(portFile).Where(l => l.Split('|')[0] != _link).ToList() : [];
        if (listed)
            lines.Add($"{_link}|{PnpDeviceId}");
        var temp = portFile + ".tmp" + Environment.ProcessId;
        File.WriteAllLines(temp, lines);
        File.Move(temp, portFile, true);
    }

    private void EnterDfu()
    {
        Unplug();
        File.WriteAllText(_dfuFile, "dfu\n");
        Console.WriteLine($"DFU mode: waiting for STM32_Programmer_CLI (state file {_dfuFile})");
    }

    /// <summary>The programmer stand-in replaces "dfu" by "flashed major.minor" once it has flashed and started us.</summary>
    private void CheckFlashed()
    {
        string[] state;
        try { state = File.ReadAllText(_dfuFile).Split([' ', '.', '\n'], StringSplitOptions.RemoveEmptyEntries); }
        catch (IOException) { return; }
        if (state is ["flashed", var major, var minor])
            (_fwMajor, _fwMinor) = (ushort.Parse(major), ushort.Parse(minor));
        else if (state is not ["flashed"])
            return;
        File.Delete(_dfuFile);
        Plug();
    }

    // ---- commands ----

    private void StartSession(bool opened)
    {
        // A late close of an earlier session (the program's old port) must not end the new one.
        _opens += opened ? 1 : -1;
        if (!opened && _opens > 0)
            return;
        _sampling = false;
        ClearOutput();
        _pty!.FlushUnread();
        Console.WriteLine(opened ? "Port opened by the program" : "Port closed by the program");
    }

    private void ClearOutput()
    {
        _replies.Clear(); _packets.Clear(); _incoming.Clear(); _sending = null;
    }

    private void ReceiveBytes(byte[] buffer, int count)
    {
        _incoming.AddRange(buffer.Take(count));
        while (_incoming.Count >= 4 && _pty is not null)
        {
            var frame = _incoming.GetRange(0, 4).ToArray();
            _incoming.RemoveRange(0, 4);
            Answer(frame[0] >> 1, (frame[0] & 1) == 1, BitConverter.ToInt16(frame, 2), frame[0]);
        }
    }

    private void Answer(int command, bool write, short value, byte first)
    {
        short reply = value;
        switch (command)
        {
            case 0x40 when write: _rateKHz = (ushort)value; RestartClock(); break;
            case 0x40: reply = (short)_rateKHz; break;
            case 0x42 when write: _sampling = value != 0; RestartClock(); break;
            case 0x42: reply = (short)(_sampling ? 1 : 0); break;
            case 0x43 when write: _clampRaw = value; _nextDipAt = _sampleIndex + NextDipGap(); break;
            case 0x43: reply = _clampRaw; break;
            case 0x44: reply = (short)_pressureDpa; break;
            case 0x45 when write: _pressureSetpointDpa = value; break;
            case 0x45: reply = _pressureSetpointDpa; break;
            case 0x48 when write && value is 20 or 200: _rangeNa = (ushort)value; break;
            case 0x48: reply = (short)_rangeNa; break;
            case 0x49: reply = (short)_fwMajor; break;
            case 0x4A: reply = (short)_fwMinor; break;
            case 0x4E when write: EnterDfu(); return; // no reply: the device is gone
            default:
                if (write) _registers[command] = value;
                else reply = _registers.GetValueOrDefault(command);
                break;
        }
        if (first == 0x9E) // would read as a sample packet
            return;
        var frame = new byte[4];
        frame[0] = first;
        BitConverter.TryWriteBytes(frame.AsSpan(2), reply);
        _replies.Enqueue(frame);
    }

    // ---- streaming ----

    private void RestartClock()
    {
        _clock.Restart();
        _packetsSinceClockStart = 0;
        _lastDrainMs = Environment.TickCount64;
    }

    private void Stream()
    {
        if (!_sampling || _paused || _rateKHz == 0)
            return;
        // The first packet goes at once, then one per SamplesPerPacket sample periods.
        long due = (long)(_clock.Elapsed.TotalSeconds * _rateKHz * 1000 / SamplesPerPacket) + 1;
        for (; _packetsSinceClockStart < due; _packetsSinceClockStart++)
        {
            _packets.Enqueue(MakePacket());
            if (_packets.Count > 2)
                _packets.Dequeue(); // the program is behind: drop whole packets, never delay replies
        }

        // If the program's read loop has died (nothing drains for 300 ms), stop streaming so no stale data piles up.
        if (_pty!.Unread == 0)
            _lastDrainMs = Environment.TickCount64;
        if (Environment.TickCount64 - _lastDrainMs > 300)
        {
            _sampling = false;
            Console.WriteLine("The program stopped reading: sampling stopped");
        }
    }

    private byte[] MakePacket()
    {
        double rateHz = _rateKHz * 1000.0;
        double step = 1000.0 * SamplesPerPacket / rateHz; // pressure moves 100 Pa/s toward its setpoint
        _pressureDpa = Math.Abs(_pressureSetpointDpa - _pressureDpa) <= step
            ? _pressureSetpointDpa : _pressureDpa + Math.Sign(_pressureSetpointDpa - _pressureDpa) * step;

        var packet = new byte[16 + 4 * SamplesPerPacket];
        packet[0] = 0x9E;
        BitConverter.TryWriteBytes(packet.AsSpan(2), ++_seq);
        BitConverter.TryWriteBytes(packet.AsSpan(4), _rateKHz);
        BitConverter.TryWriteBytes(packet.AsSpan(6), _rangeNa);
        BitConverter.TryWriteBytes(packet.AsSpan(8), (short)_pressureDpa);
        BitConverter.TryWriteBytes(packet.AsSpan(12), (ushort)(_aps | (_lidOpen ? 0x8000 : 0)));
        BitConverter.TryWriteBytes(packet.AsSpan(14), (ushort)(4 * SamplesPerPacket));

        double countNa = _rangeNa == 20 ? 2.4990866e-6 : 2.5048315e-5;
        double fullScale = 8388607 * countNa;
        double baseline = Math.Clamp(0.2 * -_clampRaw, -fullScale, fullScale); // 0.2 nA per mV
        for (int i = 0; i < SamplesPerPacket; i++, _sampleIndex++)
        {
            double current = baseline + 0.02 * Gaussian(); // 20 pA RMS white noise
            if (_dipStart < 0 && baseline != 0 && _dipsPerSecond > 0 && _sampleIndex >= _nextDipAt)
            {
                // A resistive pulse: sin² dip toward zero, 0.1–1 nA deep, FWHM 0.1–0.4 ms.
                _dipStart = _sampleIndex;
                _dipWidth = Math.Max(4, (long)(2 * (0.1e-3 + 0.3e-3 * _random.NextDouble()) * rateHz));
                _dipDepth = 0.1 + 0.9 * _random.NextDouble();
            }
            if (_dipStart >= 0)
            {
                double phase = Math.Sin(Math.PI * (_sampleIndex - _dipStart) / _dipWidth);
                current -= Math.Sign(baseline) * _dipDepth * phase * phase;
                if (_sampleIndex - _dipStart >= _dipWidth)
                {
                    _dipStart = -1;
                    _nextDipAt = _sampleIndex + NextDipGap();
                }
            }
            int count = (int)Math.Clamp(Math.Round(current / countNa), -8388608, 8388607);
            packet[16 + 4 * i] = (byte)(count >> 16);
            packet[17 + 4 * i] = (byte)(count >> 8);
            packet[18 + 4 * i] = (byte)count;
        }
        return packet;
    }

    /// <summary>Poisson arrivals: an exponential gap in samples.</summary>
    private long NextDipGap() => _dipsPerSecond <= 0
        ? long.MaxValue / 2
        : (long)(-Math.Log(1 - _random.NextDouble()) / _dipsPerSecond * _rateKHz * 1000);

    private double Gaussian() =>
        Math.Sqrt(-2 * Math.Log(1 - _random.NextDouble())) * Math.Cos(2 * Math.PI * _random.NextDouble());

    /// <summary>One writer, whole frames only: replies go before queued sample packets.</summary>
    private void Send()
    {
        while (true)
        {
            if (_sending is null)
            {
                if (!_replies.TryDequeue(out _sending) && !_packets.TryDequeue(out _sending))
                    return;
                _sendingOffset = 0;
            }
            int written = _pty!.Write(_sending, _sendingOffset);
            if (written > 0)
                _lastDrainMs = Environment.TickCount64;
            _sendingOffset += written;
            if (_sendingOffset < _sending.Length)
                return; // the pty is full; try again next turn
            _sending = null;
        }
    }
}
