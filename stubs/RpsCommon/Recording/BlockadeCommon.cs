// Stand-in for RpsCommonDomain.Blockade.BlockadeCommon of the outside RpsCommon library: one detected
// blockade (a dip of the current below the baseline).
using RpsCommonDomain.Recording;

namespace RpsCommonDomain.Blockade;

public class BlockadeCommon
{
    public double BaselineSignal_nA { get; init; }

    public double AverageNoiseSignal_nA { get; init; }

    /// <summary>
    /// Depth below the baseline, positive.
    /// </summary>
    public double BlockadeMagnitude_nA { get; init; }

    public ulong BlockadeStartIndex { get; init; }

    public ulong BlockadeEndIndex { get; init; }

    public List<FullWidthNthMaximumItemCommon> Durations { get; init; } = [];
}
