// Stand-in for the instrument's USB serial link: a Linux pseudo-terminal made through libc
// (posix_openpt, raw mode, a held slave fd, inotify on the slave to see the program open and close it).
using System.Runtime.InteropServices;
using System.Text;

namespace InstrumentStandIn;

internal static class Libc
{
    public const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_GETFL = 3, F_SETFL = 4;
    public const int TCIFLUSH = 0, FIONREAD = 0x541B, EAGAIN = 11;
    public const uint IN_CLOSE_WRITE = 0x8, IN_CLOSE_NOWRITE = 0x10, IN_OPEN = 0x20;
    public const short POLLIN = 1;

    [StructLayout(LayoutKind.Sequential)]
    public struct PollFd { public int Fd; public short Events; public short Revents; }

    [DllImport("libc", SetLastError = true)] public static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] public static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] public static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] public static extern int ptsname_r(int fd, byte[] buf, nuint len);
    [DllImport("libc", SetLastError = true)] public static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] public static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] public static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] public static extern nint write(int fd, ref byte buf, nint count);
    [DllImport("libc", SetLastError = true)] public static extern int fcntl(int fd, int cmd, int arg);
    [DllImport("libc", SetLastError = true)] public static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] public static extern int tcsetattr(int fd, int action, byte[] termios);
    [DllImport("libc")] public static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] public static extern int tcflush(int fd, int queue);
    [DllImport("libc", SetLastError = true)] public static extern int ioctl(int fd, ulong request, out int value);
    [DllImport("libc", SetLastError = true)] public static extern int poll([In, Out] PollFd[] fds, ulong nfds, int timeout);
    [DllImport("libc", SetLastError = true)] public static extern int inotify_init1(int flags);
    [DllImport("libc", SetLastError = true)] public static extern int inotify_add_watch(int fd, string path, uint mask);

    public static int Check(int result, string what) =>
        result >= 0 ? result : throw new IOException($"{what} failed: errno {Marshal.GetLastPInvokeError()}");
}

/// <summary>One pseudo-terminal: the master for the stand-in, a held raw slave, and an inotify watch on the slave.</summary>
internal sealed class Pty : IDisposable
{
    public int Master { get; }
    public int HeldSlave { get; }
    public int Inotify { get; }
    public string SlavePath { get; }

    public Pty()
    {
        Master = Libc.Check(Libc.posix_openpt(Libc.O_RDWR | Libc.O_NOCTTY), "posix_openpt");
        Libc.Check(Libc.grantpt(Master), "grantpt");
        Libc.Check(Libc.unlockpt(Master), "unlockpt");
        var name = new byte[256];
        Libc.Check(Libc.ptsname_r(Master, name, (nuint)name.Length), "ptsname_r");
        SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

        // Holding a slave open keeps the master from hanging up when the program closes its port,
        // and lets the stand-in flush what the program left unread.
        HeldSlave = Libc.Check(Libc.open(SlavePath, Libc.O_RDWR | Libc.O_NOCTTY), "open slave");
        var termios = new byte[256];
        Libc.Check(Libc.tcgetattr(HeldSlave, termios), "tcgetattr");
        Libc.cfmakeraw(termios);
        Libc.Check(Libc.tcsetattr(HeldSlave, 0, termios), "tcsetattr");
        Libc.Check(Libc.fcntl(Master, Libc.F_SETFL, Libc.fcntl(Master, Libc.F_GETFL, 0) | Libc.O_NONBLOCK), "fcntl");

        Inotify = Libc.Check(Libc.inotify_init1(Libc.O_NONBLOCK), "inotify_init1");
        Libc.Check(Libc.inotify_add_watch(Inotify, SlavePath,
            Libc.IN_OPEN | Libc.IN_CLOSE_WRITE | Libc.IN_CLOSE_NOWRITE), "inotify_add_watch");
    }

    /// <summary>Open/close events of the slave since the last call, oldest first (true = opened).</summary>
    public List<bool> ReadSessionEvents()
    {
        var events = new List<bool>();
        var buffer = new byte[4096];
        nint n;
        while ((n = Libc.read(Inotify, buffer, buffer.Length)) > 0)
            for (int i = 0; i + 16 <= n; i += 16 + BitConverter.ToInt32(buffer, i + 12))
            {
                uint mask = BitConverter.ToUInt32(buffer, i + 4);
                if ((mask & Libc.IN_OPEN) != 0) events.Add(true);
                if ((mask & (Libc.IN_CLOSE_WRITE | Libc.IN_CLOSE_NOWRITE)) != 0) events.Add(false);
            }
        return events;
    }

    /// <summary>Bytes the program has not read yet.</summary>
    public int Unread => Libc.ioctl(HeldSlave, Libc.FIONREAD, out int count) == 0 ? count : 0;

    public void FlushUnread() => Libc.tcflush(HeldSlave, Libc.TCIFLUSH);

    /// <summary>Writes what the master takes now; returns the count, 0 when full.</summary>
    public int Write(byte[] data, int offset)
    {
        var n = Libc.write(Master, ref data[offset], data.Length - offset);
        return n > 0 ? (int)n : 0;
    }

    public int Read(byte[] buffer) => (int)Math.Max(0, Libc.read(Master, buffer, buffer.Length));

    public void Dispose()
    {
        Libc.close(Inotify);
        Libc.close(HeldSlave);
        Libc.close(Master);
    }
}
