/*
 * Exposes a short and a long version string, both read-only.
 */
namespace ControlSuiteDomain.Services;

public interface IPCSInfo
{

    public string ShortPcsVersion { get; }

    public string LongPcsVersion { get; }
    }
