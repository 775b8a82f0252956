/*
 * Immutable command message: a command code, a one-bit mode flag and exactly two value bytes.
 */
namespace ControlSuiteInfrastructure.DataStructures;

public class CommandPacket
{
    public CommandPacket(ushort command, bool mode, byte[] value)
    {
        Command = command;
        Mode = mode;
        // A null value throws here on Length before the check, and a one- or three-byte array is
        // rejected.
        if (value.Length != 2) throw new ArgumentException("value must have a length of two");
        Value = value;
    }

    public ushort Command { get; }
    public bool Mode { get; }

    public byte[] Value { get; }
}
