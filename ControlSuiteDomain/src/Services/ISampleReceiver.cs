namespace ControlSuiteDomain.Services;

using System;

/// <summary>
/// Describes an object that receives motion data from Brirorex
/// </summary>
public interface ISampleReceiver
{
    /// <summary>
    /// Triggered when new raw motion data is processed.
    /// </summary>
    event EventHandler<float[]> SamplesReceived;

    /// <summary>
    /// Triggered when new filtered motion data is processed.
    /// </summary>
    event EventHandler<float[]> FilteredSamplesReceived;
}
