/*
 * Holds one detected blockade's measurements: baseline, noise and magnitude currents in nA, the
 * first and last sample indexes, and the duration items. Only the constructor assigns the private
 * setters, but Durations keeps the caller's list reference, so later changes to that list show
 * here.
 */
using System.Collections.Generic;
using RpsCommonDomain.Recording;

namespace ControlSuiteDomain.Entities
{
    public class Blockade(double baselineSignal_nA, double averageNoiseSignal_nA, double blockadeMagnitude_nA, ulong blockadeStartIndex, ulong blockadeEndIndex, IList<FullWidthNthMaximumItemCommon> durations)
    {
        public double BaselineSignal_nA { get; private set; } = baselineSignal_nA;

        public double AverageNoiseSignal_nA { get; private set; } = averageNoiseSignal_nA;

        public double BlockadeMagnitude_nA { get; private set; } = blockadeMagnitude_nA;

        public ulong BlockadeStartIndex { get; private set; } = blockadeStartIndex;

        public ulong BlockadeEndIndex { get; private set; } = blockadeEndIndex;

        public IList<FullWidthNthMaximumItemCommon> Durations { get; private set; } = durations;
    }
}
