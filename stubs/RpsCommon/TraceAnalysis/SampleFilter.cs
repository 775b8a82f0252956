// Stand-in for RpsCommonDomain.TraceAnalysis.Helpers of the outside RpsCommon library: the Bessel
// low-pass that smooths the live trace, run through NWaves over the continuous sample stream.
namespace RpsCommonDomain.TraceAnalysis.Helpers;

public interface ISampleFilter
{
    float[] ApplyBesselFilter(float[] samples);
}

public class SampleFilter : ISampleFilter
{
    private const int FilterOrder = 4;
    private readonly NWaves.Filters.Bessel.LowPassFilter _filter;

    public SampleFilter(uint sampleRate_Hz, int cutoff_Hz)
    {
        _filter = new NWaves.Filters.Bessel.LowPassFilter((double)cutoff_Hz / sampleRate_Hz, FilterOrder);
    }

    /// <summary>
    /// One output per input; the filter state carries over to the next call.
    /// </summary>
    public float[] ApplyBesselFilter(float[] samples)
    {
        var filtered = new float[samples.Length];
        for (var i = 0; i < samples.Length; i++)
            filtered[i] = _filter.Process(samples[i]);
        return filtered;
    }
}
