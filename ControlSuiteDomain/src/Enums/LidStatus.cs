namespace ControlSuiteDomain.Enums;

/// <summary>
/// Possible lid status conditions
/// </summary>
public enum LidStatus
{
    /// <summary>
    /// Open is 0, so a default LidStatus reads as Open.
    /// </summary>
    Open,
    Closed
}
