/*
 * Hands command packets from any thread that enqueues them to CommandPacketReceived, raised on one
 * background task. That task polls the queue and waits 50 ms whenever it is empty. Packets are
 * raised one at a time in the order they were enqueued. Stop ends the loop and blocks until it
 * returns; packets still queued at that point are never raised.
 */
using ControlSuiteInfrastructure.DataStructures;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ControlSuiteInfrastructure.Services.DeviceComms
{
    public class IncomingCommandChannel : IIncomingCommandChannel
    {
        /// <summary>
        /// Stored from the constructor; nothing in this class uses it.
        /// </summary>
        private IPacketRouter _packetRouter;
        private ConcurrentQueue<CommandPacket> _commandPackets = new ConcurrentQueue<CommandPacket>();
        private object _handlerLock = new object();
        private bool _isRunning;
        private Task _listenForCommandsTask;

        public event EventHandler<CommandPacket> CommandPacketReceived;

        public IncomingCommandChannel(IPacketRouter packetRouter)
        {
            _packetRouter = packetRouter;
            _isRunning = true;

            // Polling starts as soon as the object exists, so a packet dequeued while no handler
            // is attached is dropped.
            _listenForCommandsTask = Task.Run(_listenForCommands);
        }

        private async Task _listenForCommands()
        {
            while (_isRunning)
            {
                if (_commandPackets.TryDequeue(out CommandPacket packet))
                {
                    CommandPacketReceived?.Invoke(this, packet);
                    continue;
                }
                else
                {
                    await Task.Delay(50);
                }
            }
        }

        public void EnqueuePacket(CommandPacket packet)
        {
            lock (_handlerLock)
            {
                _commandPackets.Enqueue(packet);
            }
        }

        public void Stop()
        {
            _isRunning = false;
            // Blocks the caller until the loop sees the flag, which takes up to one 50 ms wait
            // plus any handler still running.
            _listenForCommandsTask.Wait();
        }
    }
}
