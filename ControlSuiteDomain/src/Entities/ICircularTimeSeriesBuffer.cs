namespace ControlSuiteDomain.Entities;

using System;

/// <summary>
/// Provides both:
/// - Fixed-size sample buffers containing a view on whichever samples have been added to the buffer since StartFromZero was called. Once the buffer is full, "wraps around" so that the oldest samples are overwritten by the newest ones. The time values represent seconds elapsed since TimeOffset and are spaced according to the sample rate.
/// - Methods to update those buffers based on new sample rates, buffer sizes, and new samples.
/// </summary>
public interface ICircularTimeSeriesBuffer
{
    /// <summary>
    /// A fixed size buffer containing the samples in the time series.
    /// </summary>
    float[] DataBuffer { get; }

    /// <summary>
    /// A fixed size buffer containing the timestamps of each corresponding sample in DataBuffer, relative to TimeOffset.
    /// The size of this buffer is always equal to the size of the DataBuffer.
    /// </summary>
    float[] TimeBuffer { get; }

    /// <summary>
    /// The number of seconds to subtract from each value of TimeBuffer to get actual timestamps in seconds.
    /// </summary>
    double TimeOffset { get; }

    /// <summary>
    /// The number of samples written to the time series buffer since the last StartFromZero call.
    /// Not valid until at least one sample has been written since calling StartFromZero. After that, if this value it greater
    /// than the size of one of the timeSeriesBuffers, then it will wrap around and overwrite the oldest values in that buffer.
    /// </summary>
    int WrittenSampleCount { get; }

    /// <summary>
    /// Sets the DataBuffer and TimeBuffer sizes based on the specified sample rate and bufferSizeSeconds.
    /// </summary>
    public void Resize(uint sampleRate, double bufferSizeSeconds);

    /// <summary>
    /// Sets the sample rate without affecting the buffer size, so that the buffer contains data at a different time rate.
    /// </summary>
    public void SampleRateChange(uint newSampleRate, double bufferSizeSeconds);

    /// <summary>
    /// Processes a new series of samples, writing these to the buffers.
    /// </summary>
    void AppendSamples(float[] samples);

    /// <summary>
    /// Restarts the buffer so that it holds only the samples appended from now on.
    /// </summary>
    void StartFromZero();

    /// <summary>
    /// Event which is triggered when the size of one or more internal circular buffers changes as a result of Resize.
    /// </summary>
    public event EventHandler BuffersResized;

    /// <summary>
    /// Event which is triggered when the write head reaches the end of the buffer and wraps around to the start.
    /// </summary>
    public event EventHandler WrappedAround;
}
