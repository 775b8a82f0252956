/*
 * Exposes the assembly's PcsVersion metadata tag as a short and a long version. The tag is read
 * once per instance but matched on every property read, so a malformed tag throws only when a
 * property is read.
 */
using System.Reflection;
using ControlSuiteDomain.Services;
using System.Text.RegularExpressions;

namespace DraroBex.ServiceHelpers;

public class PCSInfo : IPCSInfo
{
    /// <summary>
    /// Single throws if the PcsVersion metadata is missing or repeated, so construction fails.
    /// </summary>
    private string _tag = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>()
                                  .Single(static a => a.Key == "PcsVersion").Value;
    private Regex _regex = new Regex(@"^(\d{1,3}\.\d{1,3}\.\d{1,3})(?:-\d+-g\w+)?(?:-rc\d+)?$");
    
    private string _getShortVersion()
    {
        Match match = _regex.Match(_tag);
        if (!match.Success)
        {
            throw new FormatException("Unexpected PCS version format: " + _tag);
        }

        // For 1.2.3-4-gabc this returns 1.2.3; the long form returns the whole tag, since the
        // pattern is anchored at both ends.
        return match.Groups[1].Value;
    }
    
    private string _getLongVersion()
    {
        Match match = _regex.Match(_tag);
        if (!match.Success)
        {
            throw new FormatException("Unexpected PCS version format: " + _tag);
        }

        return match.Groups[0].Value;
    }

    public string ShortPcsVersion => _getShortVersion();
    
    public string LongPcsVersion => _getLongVersion();
}
