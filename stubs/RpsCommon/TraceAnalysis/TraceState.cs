// Stand-in for RpsCommonDomain.TraceAnalysis.DataStructures.TraceState of the outside RpsCommon library:
// the analysis' current view of the trace.
namespace RpsCommonDomain.TraceAnalysis.DataStructures;

public class TraceState
{
    public double BaselineSignal_nA { get; set; }

    public double AverageNoiseSignal_nA { get; set; }

    public double SampleTime_s { get; set; }
}
