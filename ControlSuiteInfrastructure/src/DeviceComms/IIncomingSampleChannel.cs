/*
 * Receives decoded sample packets and raises SamplePacketReceived for them, plus
 * SamplePacketTimeout, which carries no payload.
 */
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IIncomingSampleChannel
{
    event EventHandler<SamplePacket> SamplePacketReceived;
    event EventHandler SamplePacketTimeout;
    void EnqueuePacket(SamplePacket packet);
    void Stop();
}
