/*
 * Finds the device's serial port through a WMI query on the port's plug-and-play ID, then opens it
 * at fixed line settings. It then hands it to a PacketRouter built with the standard serializer,
 * deserializer and ADC converter. The router takes ownership of the open port and disposes it.
 */
using System.IO.Ports;
using System.Management; // WMI is needed to find the Brirorex port

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public class WindowsPacketRouterFactory : IPacketRouterFactory
{
    private string _vendorId = "VID_0483&PID_5740";
    private int _baudRate = 115200;

    private string _findBrirorexPortName()
    {
        // Matches any serial port whose PNP device ID contains the ID string, and uses the first
        // result if several match.
        using var deviceSearcher = new ManagementObjectSearcher(
            "SELECT * FROM Win32_SerialPort " +
            $"WHERE PNPDeviceID LIKE '%{_vendorId}%'"
        );
        using var deviceCollection = deviceSearcher.Get();
        var devices = deviceCollection.Cast<ManagementObject>();
        var brirorexDevice = devices.FirstOrDefault();
        if (brirorexDevice is not null)
            return brirorexDevice["DeviceID"].ToString()!;

        // If no port matches, a plain Exception is thrown and no router is created.
        throw new Exception("Device not found");
    }

    public IPacketRouter CreatePacketRouter()
    {
        // The settings are 115200 baud, no parity, two stop bits, no flow control and an 8192-byte
        // driver read buffer.
        var serialPort = new SerialPort(
            _findBrirorexPortName(),
            _baudRate)
        {
            Parity = Parity.None,
            StopBits = StopBits.Two,
            Handshake = Handshake.None,
            ReadBufferSize = 8192,
            Encoding = System.Text.Encoding.UTF8
        };

        // The port must be open before the router is built, because the router starts its read
        // loop in the constructor.
        serialPort.Open();
        return new PacketRouter(serialPort, new PacketDeserializer(new AdcToSampleConverter()), new PacketSerializer());
    }
}
