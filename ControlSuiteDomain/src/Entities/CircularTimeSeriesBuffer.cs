/*
 * Keeps a ring of float samples with a matching array of slot times. AppendSamples copies each
 * packet at the write index, splits it across the end when needed and raises WrappedAround. Resize
 * and SampleRateChange reallocate both arrays, zero the index and raise BuffersResized. TimeOffset
 * adds up the time of each finished pass. Resize, AppendSamples and StartFromZero share one lock,
 * and both events fire while it is held.
 */
using System;

namespace ControlSuiteDomain.Entities
{
    public class CircularTimeSeriesBuffer : ICircularTimeSeriesBuffer
    {
        private float[] _dataBuffer;
        private float[] _timeBuffer;
        private int _currentIndex;
        private readonly object _bufferLock = new();
        private float _timeStep;
        /// <summary>
        /// Holds the last packet length; Resize rounds the buffer up to a multiple of it, and it
        /// stays 508 until the first AppendSamples.
        /// </summary>
        private int _samplePacketSize = 508;

        public CircularTimeSeriesBuffer(uint sampleRate)
        {
            // Set before Resize because FillTimeBuffer reads it.
            _timeStep = 1.0f / sampleRate;
            // Single-element arrays so the buffers are never null before the first Resize replaces
            // them.
            _dataBuffer = new float[1];
            _timeBuffer = new float[1];
            Resize(sampleRate, 10.0);
        }

        public float[] DataBuffer
        {
            get => _dataBuffer;
            private set => _dataBuffer = value;
        }

        public float[] TimeBuffer
        {
            get => _timeBuffer;
            private set => _timeBuffer = value;
        }

        public int CurrentIndex => _currentIndex;
        public double TimeOffset { get; private set; }
        public int WrittenSampleCount { get; private set; }

        public event EventHandler? BuffersResized;
        public event EventHandler? WrappedAround;

        public void Resize(uint sampleRate, double bufferSizeSeconds)
        {
            lock (_bufferLock)
            {
                // Carries the time of the last written slot into the offset; in SampleRateChange
                // this still reads the old-rate TimeBuffer, since the refill happens below.
                TimeOffset += _currentIndex == 0 ? 0 : TimeBuffer[_currentIndex - 1];
                int totalSamples = (int)(sampleRate * bufferSizeSeconds);
                // Rounds up to whole packets: 250000 Hz for 10 s is 2500000 samples, or 4921.26
                // packets of 508, so 4922 × 508 = 2500376 slots.
                int samplesCeil = (int)(Math.Ceiling(totalSamples / (double)_samplePacketSize) * _samplePacketSize);
                _dataBuffer = new float[samplesCeil];
                _timeBuffer = new float[samplesCeil];
                FillTimeBuffer();
                _currentIndex = 0;
                WrittenSampleCount = 0;
                BuffersResized?.Invoke(this, EventArgs.Empty);
            }
        }

        private void FillTimeBuffer()
        {
            for(int i = 0; i < _timeBuffer.Length; i++)
            {
                // Slot i holds (i + 1) time steps, so at 250000 Hz slot 0 is 4 µs, not zero.
                _timeBuffer[i] = (i + 1) * _timeStep;
            }
        }

        public void SampleRateChange(uint newSampleRate, double bufferSizeSeconds)
        {
            _timeStep = 1.0f / newSampleRate;
            Resize(newSampleRate, bufferSizeSeconds);
        }

        public void AppendSamples(float[] samples)
        {
            lock (_bufferLock)
            {
                _samplePacketSize = samples.Length;
                // Uses >= so a packet that exactly reaches the end also wraps: the second copy is
                // empty, the index returns to 0 and WrappedAround fires.
                if (_currentIndex + _samplePacketSize >= DataBuffer.Length)
                {
                    int firstHalfSize = DataBuffer.Length - _currentIndex;
                    int secondHalfSize = _samplePacketSize - firstHalfSize;
                    Buffer.BlockCopy(samples, 0, _dataBuffer, _currentIndex * sizeof(float), firstHalfSize * sizeof(float));
                    _currentIndex = 0;
                    Buffer.BlockCopy(samples, firstHalfSize * sizeof(float), _dataBuffer, 0, secondHalfSize * sizeof(float));
                    _currentIndex = secondHalfSize;
                    TimeOffset += TimeBuffer[TimeBuffer.Length - 1];
                    WrappedAround?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Buffer.BlockCopy(samples, 0, _dataBuffer, _currentIndex * sizeof(float), samples.Length * sizeof(float));
                    _currentIndex += _samplePacketSize;
                    
                }
                // Capped at the buffer length, so after the first wrap it reports a full buffer.
                WrittenSampleCount = Math.Min(WrittenSampleCount + samples.Length, DataBuffer.Length);
            }
        }

        public void StartFromZero()
        {
            lock (_bufferLock)
            {
                TimeOffset = 0.0;
                Array.Clear(_dataBuffer, 0, _dataBuffer.Length);
                _currentIndex = 0;
                WrittenSampleCount = 0;
            }
        }
    }
}
