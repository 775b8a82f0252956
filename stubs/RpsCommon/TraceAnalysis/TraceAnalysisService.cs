// Stand-in for RpsCommonDomain.TraceAnalysis of the outside RpsCommon library: blockade detection on the
// raw trace (nA). The baseline and its RMS noise are running averages over the samples outside
// blockades; a blockade starts when the current falls TriggerThreshold_Rms noise RMS below the
// baseline, ends when it stays back within EndThreshold_Rms for EndSamples samples, and is reported
// when it ends.
using System.Runtime.InteropServices;
using RpsCommonDomain.Blockade;
using RpsCommonDomain.Recording;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace RpsCommonDomain.TraceAnalysis;

public interface ITraceAnalysisService
{
    /// <summary>
    /// Analyses the batch on the calling thread, raising the recording's BlockadeFound for every
    /// blockade that ends in it, in order, then TraceStateUpdated once.
    /// </summary>
    void ProcessBatch(float[] batch);
}

public class TraceAnalysisServiceFactory
{
    public ITraceAnalysisService CreateTraceAnalysisService(RecordingCommon recording, uint sampleFrequency_Hz, string deviceName) =>
        new TraceAnalysisService(recording, sampleFrequency_Hz);
}

internal class TraceAnalysisService : ITraceAnalysisService
{
    private const double TriggerThreshold_Rms = 6;
    private const double EndThreshold_Rms = 1;
    // Consecutive samples back within the end threshold that end a blockade, so a noise spike on a
    // slow edge does not split it.
    private const int EndSamples = 3;
    private const double BaselineTimeConstant_s = 0.005;
    private const double NoiseTimeConstant_s = 0.02;
    // A longer excursion is a change of the baseline level (e.g. a new voltage), not a blockade.
    private const double MaxBlockadeDuration_s = 0.01;
    private const int PreTriggerSamples = 64;
    private static readonly double[] _widthFactors = [0.25, 0.5, 0.75];

    private readonly RecordingCommon _recording;
    private readonly uint _sampleRate_Hz;
    private readonly double _baselineWeight;
    private readonly double _noiseWeight;
    private readonly long _warmUpSamples;
    private readonly int _maxBlockadeSamples;

    private double _baseline_nA;
    private double _noiseVariance_nA2;
    private long _estimateSamples;

    // The samples just before the current one (ring), so a blockade's edges can be measured.
    private readonly float[] _preTrigger = new float[PreTriggerSamples];
    private int _preTriggerNext;
    private int _preTriggerCount;

    private bool _inBlockade;
    private int _samplesBackAtBaseline;
    private readonly List<float> _blockade = new();
    private ulong _blockadeFirstIndex;
    private int _triggerOffset;
    private double _blockadeBaseline_nA;
    private double _blockadeRms_nA;

    public TraceAnalysisService(RecordingCommon recording, uint sampleRate_Hz)
    {
        _recording = recording;
        _sampleRate_Hz = sampleRate_Hz;
        if (recording.SampleRate_Hz != 0 && recording.SampleRate_Hz != sampleRate_Hz)
            recording.SampleIndex = (ulong)(recording.SampleIndex * (double)sampleRate_Hz / recording.SampleRate_Hz);
        recording.SampleRate_Hz = sampleRate_Hz;

        _baselineWeight = 1 / (BaselineTimeConstant_s * sampleRate_Hz);
        _noiseWeight = 1 / (NoiseTimeConstant_s * sampleRate_Hz);
        _warmUpSamples = (long)(BaselineTimeConstant_s * sampleRate_Hz);
        _maxBlockadeSamples = (int)(MaxBlockadeDuration_s * sampleRate_Hz);
        if (recording.HasBaselineEstimate)
        {
            _baseline_nA = recording.Baseline_nA;
            _noiseVariance_nA2 = recording.NoiseVariance_nA2;
            _estimateSamples = _warmUpSamples;
        }
    }

    public void ProcessBatch(float[] batch)
    {
        var index = _recording.SampleIndex;
        foreach (var sample in batch)
        {
            if (_inBlockade)
            {
                _blockade.Add(sample);
                if (sample <= _blockadeBaseline_nA - EndThreshold_Rms * _blockadeRms_nA)
                    _samplesBackAtBaseline = 0;
                else if (++_samplesBackAtBaseline == EndSamples)
                    _endBlockade();
                if (_inBlockade && _blockade.Count > _maxBlockadeSamples)
                    _abandonBlockade();
            }
            else
            {
                var deviation = sample - _baseline_nA;
                if (_estimateSamples >= _warmUpSamples && deviation < 0
                    && deviation * deviation > TriggerThreshold_Rms * TriggerThreshold_Rms * _noiseVariance_nA2)
                {
                    _startBlockade(sample, index);
                }
                else
                {
                    // Exact averages until the time constants are reached, running averages after.
                    _estimateSamples++;
                    _baseline_nA += (sample - _baseline_nA) * Math.Max(1.0 / _estimateSamples, _baselineWeight);
                    deviation = sample - _baseline_nA;
                    _noiseVariance_nA2 += (deviation * deviation - _noiseVariance_nA2) * Math.Max(1.0 / _estimateSamples, _noiseWeight);
                    _pushPreTrigger(sample);
                }
            }

            index++;
        }

        _recording.SampleIndex = index;
        _recording.HasBaselineEstimate = _estimateSamples >= _warmUpSamples;
        _recording.Baseline_nA = _baseline_nA;
        _recording.NoiseVariance_nA2 = _noiseVariance_nA2;
        _recording.OnTraceStateUpdated(new TraceState
        {
            BaselineSignal_nA = _baseline_nA,
            AverageNoiseSignal_nA = Math.Sqrt(_noiseVariance_nA2),
            SampleTime_s = (double)index / _sampleRate_Hz,
        });
    }

    private void _pushPreTrigger(float sample)
    {
        _preTrigger[_preTriggerNext] = sample;
        _preTriggerNext = (_preTriggerNext + 1) % PreTriggerSamples;
        _preTriggerCount = Math.Min(_preTriggerCount + 1, PreTriggerSamples);
    }

    private void _startBlockade(float sample, ulong index)
    {
        _blockade.Clear();
        for (var i = _preTriggerCount; i > 0; i--)
            _blockade.Add(_preTrigger[(_preTriggerNext - i + PreTriggerSamples) % PreTriggerSamples]);
        _blockade.Add(sample);
        _triggerOffset = _preTriggerCount;
        _blockadeFirstIndex = index - (ulong)_preTriggerCount;
        _blockadeBaseline_nA = _baseline_nA;
        _blockadeRms_nA = Math.Sqrt(_noiseVariance_nA2);
        _samplesBackAtBaseline = 0;
        _inBlockade = true;
    }

    /// <summary>
    /// The blockade spans the samples below the end level around the trigger. Magnitude and widths
    /// are read from the trace smoothed over a quarter of its half-magnitude width (a first guess of
    /// that width comes from smoothing over an eighth of the span), so noise neither deepens nor
    /// widens it: the magnitude at its lowest point, the widths between the outermost crossings of
    /// each level, interpolated between samples.
    /// </summary>
    private void _endBlockade()
    {
        var samples = CollectionsMarshal.AsSpan(_blockade);
        var endLevel = _blockadeBaseline_nA - EndThreshold_Rms * _blockadeRms_nA;
        var last = samples.Length - 1 - EndSamples;
        var first = _triggerOffset;
        while (first > 0 && samples[first - 1] < endLevel)
            first--;

        // The smoothed dip reaches half a window beyond the raw one.
        var window = Math.Max(1, (last - first + 1) / 8);
        var smoothed = _smooth(samples, window, _blockadeBaseline_nA);
        var magnitude_nA = _blockadeBaseline_nA - smoothed[first..(last + 1)].Min();
        var halfWidth = _width(smoothed, Math.Max(0, first - window), Math.Min(samples.Length - 2, last + window), _blockadeBaseline_nA - 0.5 * magnitude_nA);
        window = Math.Max(1, (int)(halfWidth / 4));
        smoothed = _smooth(samples, window, _blockadeBaseline_nA);
        magnitude_nA = _blockadeBaseline_nA - smoothed[first..(last + 1)].Min();

        var durations = new List<FullWidthNthMaximumItemCommon>();
        foreach (var factor in _widthFactors)
        {
            durations.Add(new FullWidthNthMaximumItemCommon
            {
                BlockadeMagnitudeFactor = factor,
                Duration_s = _width(smoothed, Math.Max(0, first - window), Math.Min(samples.Length - 2, last + window),
                    _blockadeBaseline_nA - factor * magnitude_nA) / _sampleRate_Hz,
            });
        }

        _inBlockade = false;
        _preTriggerCount = 0;
        foreach (var sample in samples[(last + 1)..])
            _pushPreTrigger(sample);
        _recording.OnBlockadeFound(new BlockadeCommon
        {
            BaselineSignal_nA = _blockadeBaseline_nA,
            AverageNoiseSignal_nA = _blockadeRms_nA,
            BlockadeMagnitude_nA = magnitude_nA,
            BlockadeStartIndex = _blockadeFirstIndex + (ulong)first,
            BlockadeEndIndex = _blockadeFirstIndex + (ulong)last,
            Durations = durations,
        });
    }

    /// <summary>
    /// Moving average over window samples centred on each sample; outside the buffer the trace is
    /// taken to be at the baseline.
    /// </summary>
    private static float[] _smooth(ReadOnlySpan<float> samples, int window, double baseline_nA)
    {
        var smoothed = new float[samples.Length];
        double sum = 0;
        for (var j = -(window / 2); j < window - window / 2; j++)
            sum += j >= 0 && j < samples.Length ? samples[j] : baseline_nA;
        smoothed[0] = (float)(sum / window);
        for (var i = 1; i < samples.Length; i++)
        {
            int added = i - window / 2 + window - 1, removed = i - 1 - window / 2;
            sum += (added < samples.Length ? samples[added] : baseline_nA) - (removed >= 0 ? samples[removed] : baseline_nA);
            smoothed[i] = (float)(sum / window);
        }

        return smoothed;
    }

    /// <summary>
    /// Width in samples between the first and the last sample of first..last below level, each edge
    /// moved to where the line to its outer neighbour (samples[last + 1] exists) crosses level.
    /// </summary>
    private static double _width(ReadOnlySpan<float> samples, int first, int last, double level)
    {
        var left = first;
        while (left < last && samples[left] >= level)
            left++;
        var right = last;
        while (right > left && samples[right] >= level)
            right--;
        if (samples[left] >= level)
            return 0;

        var leftCrossing = left > 0 && samples[left - 1] >= level
            ? left - 1 + (samples[left - 1] - level) / (samples[left - 1] - samples[left])
            : left;
        var rightCrossing = samples[right + 1] >= level
            ? right + (level - samples[right]) / (samples[right + 1] - samples[right])
            : right;
        return rightCrossing - leftCrossing;
    }

    /// <summary>
    /// The excursion lasted too long for a blockade: the baseline moved. It is learnt again from the
    /// newer half of the excursion and nothing is reported.
    /// </summary>
    private void _abandonBlockade()
    {
        var newer = CollectionsMarshal.AsSpan(_blockade)[(_blockade.Count / 2)..];
        double mean = 0, variance = 0;
        foreach (var sample in newer)
            mean += sample;
        mean /= newer.Length;
        foreach (var sample in newer)
            variance += (sample - mean) * (sample - mean);

        _baseline_nA = mean;
        _noiseVariance_nA2 = variance / newer.Length;
        _estimateSamples = newer.Length;
        _inBlockade = false;
        _preTriggerCount = 0;
    }
}
