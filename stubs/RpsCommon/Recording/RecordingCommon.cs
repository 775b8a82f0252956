// Stand-in for RpsCommonDomain.Recording.RecordingCommon of the outside RpsCommon library: one analysed
// recording. It keeps the continuous sample clock and the baseline estimate across the analysis
// services made for it, and raises their results.
using RpsCommonDomain.Blockade;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace RpsCommonDomain.Recording;

public class RecordingCommon
{
    public event EventHandler<BlockadeCommon>? BlockadeFound;

    public event EventHandler<TraceState>? TraceStateUpdated;

    /// <summary>
    /// Index of the next sample at SampleRate_Hz. A service made for another rate rescales it, so
    /// SampleIndex / SampleRate_Hz (the trace time) keeps running forward.
    /// </summary>
    public ulong SampleIndex { get; internal set; }

    public uint SampleRate_Hz { get; internal set; }

    internal bool HasBaselineEstimate { get; set; }
    internal double Baseline_nA { get; set; }
    internal double NoiseVariance_nA2 { get; set; }

    internal void OnBlockadeFound(BlockadeCommon blockade) => BlockadeFound?.Invoke(this, blockade);

    internal void OnTraceStateUpdated(TraceState traceState) => TraceStateUpdated?.Invoke(this, traceState);
}
