/*
 * Converts raw ADC payload bytes to floats using the header's current range.
 */
namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IAdcToSampleConverter
{
    float[] ConvertToSamples(byte[] rawAdcBytes, int currentRange);
}
