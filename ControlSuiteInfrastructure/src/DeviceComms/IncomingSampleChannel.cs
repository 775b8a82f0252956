/*
 * Delivers sample packets on a background task that polls the queue every 5 ms and raises
 * SamplePacketReceived for each one, in order. It also tracks the gap since the last packet,
 * counted from when the task began. Once that gap passes 500 ms, SamplePacketTimeout is raised on
 * every empty poll until a packet arrives. Stop ends the loop and waits for it.
 */
using ControlSuiteInfrastructure.DataStructures;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ControlSuiteInfrastructure.Services.DeviceComms
{
    public class IncomingSampleChannel : IIncomingSampleChannel
    {
        private ConcurrentQueue<SamplePacket> _samplePackets = new ConcurrentQueue<SamplePacket>();
        private object _handlerLock = new object();
        private Task _listenForSamplesTask;
        private bool _isRunning;

        public event EventHandler<SamplePacket> SamplePacketReceived;
        public event EventHandler SamplePacketTimeout;

        public IncomingSampleChannel()
        {
            _isRunning = true;
            _listenForSamplesTask = Task.Run(_listenForSamples);
        }
        private async Task _listenForSamples()
        {
            DateTime lastReceivedTime = DateTime.Now;
            while (_isRunning)
            {
                if (_samplePackets.TryDequeue(out SamplePacket packet))
                {
                    SamplePacketReceived?.Invoke(this, packet);
                    lastReceivedTime = DateTime.Now;
                    continue;
                }
                else
                {
                    // This is not one-shot. With no packets, it fires about every 5 ms once the
                    // first 500 ms have passed, and stops only when a packet resets
                    // lastReceivedTime.
                    if (DateTime.Now - lastReceivedTime > TimeSpan.FromMilliseconds(500))
                    {
                        // The event arguments are null, not EventArgs.Empty.
                        SamplePacketTimeout?.Invoke(this, null);
                    }
                    await Task.Delay(5);
                }
            }
        }

        public void EnqueuePacket(SamplePacket packet)
        {
            lock (_handlerLock)
            {
                _samplePackets.Enqueue(packet);
            }
        }

        public void Stop()
        {
            _isRunning = false;
            // Blocks until the loop exits; any packets still queued are never raised.
            _listenForSamplesTask.Wait();
        }
    }
}
