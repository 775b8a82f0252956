using System;
using System.IO;

namespace ControlSuiteInfrastructure.Services.DeviceComms
{
    /// <summary>
    /// Turns raw ADC bytes into current samples for the 20 or 200 range.
    /// </summary>
    public class AdcToSampleConverter : IAdcToSampleConverter
    {
        /*
         * Get current range configuration (Hi vs Low) -> deduce constant
         * Convert array of bytes (4 by 4) into 24 bit signed integers
         * Multiply integers by constant to get samples
         */

        public float[] ConvertToSamples(byte[] rawAdcBytes, int currentRange)
        {
            // Each sample takes 4 bytes; a trailing 1 to 3 bytes are dropped, and an empty array
            // gives an empty result.
            float[] samples = new float[rawAdcBytes.Length / 4];

            float adcToSampleConversionConstant;

            // Any range other than 20 or 200 throws, even when the byte array is empty.
            if (currentRange == 20)
            {
                adcToSampleConversionConstant = -0.0000024990866f;
            }
            else if (currentRange == 200)
            {
                adcToSampleConversionConstant = -0.000025048315f;
            }
            else
            {
                throw new ArgumentException("Invalid current range. Must be 20 or 200.");
            }
            

            using (MemoryStream memoryStream = new MemoryStream(rawAdcBytes))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                {
                    int counter = 0;
                    byte[] buffer = new byte[4];
                    while (binaryReader.Read(buffer, 0, 4) == 4)
                    {
                        // Combine the first three bytes of the block into a 24-bit integer
                        int value = (buffer[0] << 16) | (buffer[1] << 8) | buffer[2];

                        // Handle sign extension for negative numbers
                        if ((value & 0x00800000) != 0) // 0x800000 is the 24-bit sign bit
                        {
                            value |= unchecked((int)0xFF000000); // Sign extend to 32 bits
                        }

                        float sample = value * adcToSampleConversionConstant;

                        // The constants are negative and the result is negated again, so a
                        // positive ADC count gives a positive sample. For example, 1000 counts on
                        // range 20 gives about 0.0025.
                        samples[counter++] = -1f * sample;
                    }
                }
            }

            return samples;
        }
    }
}
