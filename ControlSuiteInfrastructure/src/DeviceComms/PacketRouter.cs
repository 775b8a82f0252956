using System.IO.Ports;
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

/// <summary>
/// A single background task owns all serial reads, while writes are serialized under
/// _serialPortWriteLock. Command replies and sample packets go to separate channels.
/// </summary>
public class PacketRouter : IPacketRouter
{
    private readonly SerialPort _brirorexDevicePort;
    private object _serialPortWriteLock;
    private readonly IPacketDeserializer _packetDeserializer;
    private readonly IPacketSerializer _packetSerializer;
    private IIncomingSampleChannel _incomingSampleChannel;
    private IIncomingCommandChannel _incomingCommandChannel;
    private Task _watchIncomingPacketsTask;
    private CancellationTokenSource _cancellationToken;
    private object _timeoutLock = new object();
    private bool _timedOut = false;

    public PacketRouter(SerialPort brirorexDevicePort, IPacketDeserializer packetDeserializer,
        IPacketSerializer packetSerializer)
    {
        _incomingSampleChannel = new IncomingSampleChannel();
        // The channels must exist before the handlers are attached and before the read loop starts
        // below.
        _incomingCommandChannel = new IncomingCommandChannel(this);
        _packetDeserializer = packetDeserializer;
        _packetSerializer = packetSerializer;
        _serialPortWriteLock = new object();
        _incomingSampleChannel.SamplePacketTimeout += _samplePacketTimeoutElapsedEventHandler;
        _incomingSampleChannel.SamplePacketReceived += _samplePacketReceivedEventHandler;

        _brirorexDevicePort = brirorexDevicePort;
        _brirorexDevicePort.ErrorReceived += _serialErrorReceivedEventHandler;

        _cancellationToken = new CancellationTokenSource();

        // The read loop starts as soon as the object is constructed, so the port must already be
        // open.
        _watchIncomingPacketsTask = Task.Run(() => _watchIncomingPackets(_cancellationToken.Token));
    }

    /// <summary>
    /// After a timeout, the timeout handler detaches itself. The first sample that arrives
    /// afterwards reattaches it, so each gap in samples reports only one timeout.
    /// </summary>
    private void _samplePacketReceivedEventHandler(object? sender, SamplePacket packet)
    {
        // _timeoutLock orders sample, timeout and disconnect notifications, so subscribers never
        // see them interleaved.
        lock (_timeoutLock)
        {
            if (_timedOut == true)
            {
                _incomingSampleChannel.SamplePacketTimeout += _samplePacketTimeoutElapsedEventHandler;
                _timedOut = false;
            }

            SamplePacketReceived?.Invoke(this, packet);
        }
    }

    private void _serialErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs args)
    {
        switch (args.EventType)
        {
            // Bytes were lost or garbled, so the framing can no longer be trusted. This runs on the
            // port's event thread, where a throw would end the process, so the link is reported
            // lost instead, as a failed read reports it.
            case SerialError.RXOver:
            case SerialError.RXParity:
                lock (_timeoutLock)
                {
                    PortDisconnected?.Invoke(this, EventArgs.Empty);
                }
                break;
            default:
                break;
        }
    }

    public event EventHandler<SamplePacket>? SamplePacketReceived;
    public event EventHandler? SamplePacketTimeoutElapsed;
    public event EventHandler? PortDisconnected;
    
    /// <summary>
    /// This detaches itself so repeated channel timeouts do not re-raise the event until a sample
    /// has arrived.
    /// </summary>
    private void _samplePacketTimeoutElapsedEventHandler(object? sender, EventArgs args)
    {
        lock (_timeoutLock)
        {
            _timedOut = true;
            _incomingSampleChannel.SamplePacketTimeout -= _samplePacketTimeoutElapsedEventHandler;
            SamplePacketTimeoutElapsed?.Invoke(this, args);
        }
    }

    private async Task _watchIncomingPackets(CancellationToken cancellationToken)
    {
        try
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                // The buffer is 8192 bytes to match the port's ReadBufferSize; a larger payload
                // gets a bigger array below.
                byte[] buffer = new byte[8192];

                var packetType =
                    await _packetDeserializer.ReceivePacketTypeAsync(_brirorexDevicePort, buffer);

                // A command frame is 4 bytes in total and a sample header is 16 bytes, so 3 or 15
                // bytes remain after the type byte.
                int headerSize_Bytes = packetType == IPacketDeserializer.PacketType.CommandPacketType ? 4 : 16;

                // We've already read the first byte of the header to determine the packet type.
                // So we need to read the remaining header bytes by starting the read one byte into
                // the buffer
                await _packetDeserializer.ReceiveBytesAsync(_brirorexDevicePort, headerSize_Bytes - 1, buffer, 1);

                if (packetType == IPacketDeserializer.PacketType.CommandPacketType)
                {
                    var packet = _packetDeserializer.DeserializeCommandPacket(buffer);
                    _incomingCommandChannel.EnqueuePacket(packet);
                    continue;
                }

                int payloadSize_Bytes = _packetDeserializer.GetSamplePacketPayloadSize(buffer);

                if (payloadSize_Bytes < 0)
                    throw new InvalidDataException("Sample packet payload size is negative");

                // With a 16-byte header, a payload of 8177 bytes or more does not fit. Only the
                // header is copied, because the payload has not been read yet.
                if (headerSize_Bytes + payloadSize_Bytes > buffer.Length)
                {
                    var largerBuffer = new byte[headerSize_Bytes + payloadSize_Bytes];
                    Array.Copy(buffer, largerBuffer, headerSize_Bytes);
                    buffer = largerBuffer;
                }

                await _packetDeserializer.ReceiveBytesAsync(_brirorexDevicePort, payloadSize_Bytes, buffer,
                    headerSize_Bytes);

                var samplePacket = _packetDeserializer.DeserializeSamplePacket(buffer);
                _incomingSampleChannel.EnqueuePacket(samplePacket);
            }
        }
        catch (Exception exception) when (exception is SerialPortClosedException or IOException
                                              or TimeoutException or InvalidOperationException
                                              or InvalidDataException or ArgumentException)
        {
            // A closed or unplugged port, a failed read or data that does not parse ends the reads
            // for good, so each is reported as a disconnect. Taking the same lock as the sample and
            // timeout handlers means a disconnect is never raised in the middle of their callbacks.
            lock (_timeoutLock)
            {
                PortDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// This sends a command and returns the two value bytes of the first incoming reply with the
    /// same command number, waiting up to 200 ms.
    /// </summary>
    public async Task<byte[]> SendCommandAsync(CommandPacket packet)
    {
        TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions
            .RunContinuationsAsynchronously);

        EventHandler<CommandPacket> responseCallback = (_, response) =>
        {
            // Replies are matched on the command number only. Two concurrent calls for the same
            // command could both complete from a single reply.
            if (response.Command == packet.Command)
                tcs.TrySetResult(response.Value);
        };

        var serializedPacket = _packetSerializer.SerializeCommandPacket(packet);

        // The callback is subscribed before writing, so a fast reply cannot be missed.
        _incomingCommandChannel.CommandPacketReceived += responseCallback;

        /* Because SerialPort isn't designed to handle operations on multiple threads we need to ensure
         * that writes are handled atomically */
        lock (_serialPortWriteLock)
        {
            try
            {
                _brirorexDevicePort.Write(serializedPacket, 0, serializedPacket.Length);
            }
            catch (InvalidOperationException)
            {
                lock (_timeoutLock)
                {
                    _incomingCommandChannel.CommandPacketReceived -= responseCallback;
                    PortDisconnected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // If the write failed and disconnect was already raised, this path still waits out the 200
        // ms and then throws TimeoutException.
        if (await Task.WhenAny(tcs.Task, Task.Delay(200)) != tcs.Task)
        {
            _incomingCommandChannel.CommandPacketReceived -= responseCallback;
            throw new TimeoutException($"Sent {packet.Command} and got no response");
        }

        _incomingCommandChannel.CommandPacketReceived -= responseCallback;
        return tcs.Task.Result;
    }

    public void Dispose()
    {
        _cancellationToken.Cancel();
        _brirorexDevicePort.Dispose();
        // A channel's listener may be waiting for _timeoutLock, which the read loop holds while it
        // raises PortDisconnected, so the channels are stopped off this thread.
        Task.Run(() =>
        {
            _incomingSampleChannel.Stop();
            _incomingCommandChannel.Stop();
        });
    }
}
