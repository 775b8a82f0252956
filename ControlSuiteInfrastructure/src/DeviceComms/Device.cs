/*
 * Wraps one device behind a packet router. ConnectAsync keeps asking the router factory for a
 * router, reads the firmware version through it, marks the device Connected and subscribes to its
 * sample, timeout and disconnect events. Each sample packet is passed through the Bessel filter
 * and raised both raw and filtered; pressure, lid and APS state are raised only when they change.
 * Commands are built by the command packet factory and sent through _packetRouter. The router is
 * torn down either by its own disconnect event or by DisconnectAsync, both under
 * _packetRouterLock, so only one of them disposes it.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.DataStructures;
using ControlSuiteInfrastructure.Services.FirmwareUpdates;
using Microsoft.Extensions.Logging;
using RpsCommonDomain.TraceAnalysis.Helpers;
using System;
using System.Threading.Tasks;

namespace ControlSuiteInfrastructure.Services.DeviceComms
{
    public class Device : IDevice, ISampleReceiver
    {
        private IPacketRouterFactory _packetRouterFactory;
        private ICommandPacketFactory _commandPacketFactory;
        /// <summary>
        /// Null until ConnectAsync makes a router; set back to null by DisconnectAsync or the
        /// port-disconnect handler.
        /// </summary>
        private IPacketRouter _packetRouter;
        private IStm32ProgrammerServiceManager _stm32ProgrammerServiceManager;
        /// <summary>
        /// Replaced only when the settings' sample rate changes, so it matches
        /// DeviceSettings.TargetSampleRate_Hz.
        /// </summary>
        private ISampleFilter _sampleFilter;
        private readonly ILogger<Device> _logger;

        public string FirmwareVersion { get; private set; } = "";
        public int LivePressure { get; private set; }
        public int LiveVoltage { get; private set; }
        public bool LidOpen { get; private set; }
        public ApsStatusCodes ApsStatus { get; private set; }

        public event EventHandler<float[]> SamplesReceived;
        public event EventHandler<float[]> FilteredSamplesReceived;
        public event EventHandler<ControlSuiteDomain.Entities.DeviceSettings> DeviceSettingsChanged;
        public event EventHandler<ConnectionStatusType> ConnectionStatusChanged;
        public event EventHandler<bool> FirmwareUpdateProgressChanged;
        public event EventHandler<bool> LidStatusChanged;
        public event EventHandler<int> LivePressureChanged;
        public event EventHandler<ApsStatusCodes> ApsStatusChanged;
        public event EventHandler<int> LiveVoltageChanged;

        /// <summary>
        /// Runs for each sample packet from the router. Any packet ends a TimedOut state, because
        /// the timeout handler only marks the stream as stalled and leaves the router in place. The
        /// filter runs before either event is raised, so listeners of both events get data for the
        /// same packet.
        /// </summary>
        private void _samplePacketReceivedEventHandler(object sender, SamplePacket packet)
        {
            float[] filteredSamples = _sampleFilter.ApplyBesselFilter(packet.PacketData);
            

            if (ConnectionState == ConnectionStatusType.TimedOut)
            {
                ConnectionState = ConnectionStatusType.Connected;
            }

            SamplesReceived?.Invoke(this, packet.PacketData);
            FilteredSamplesReceived?.Invoke(this, filteredSamples);

            // Pressure, lid and APS events fire only on a change. A steady device raises none
            // after the first packet that differs from the starting values (0 Pa, lid closed, the
            // enum's default status).
            if (packet.Pressure_Pa != LivePressure)
            {
                LivePressure = packet.Pressure_Pa;
                LivePressureChanged?.Invoke(this, LivePressure);
            }

            if (packet.LidOpen != LidOpen)
            {
                LidOpen = packet.LidOpen;
                LidStatusChanged?.Invoke(this, LidOpen);
            }

            // The raw mode code is cast straight to the enum, so a code with no named member is
            // still compared and stored.
            ApsStatusCodes newApsStatusCode = (ApsStatusCodes)packet.ApsModeCode;
            if (newApsStatusCode != ApsStatus)
            {
                _logger.LogInformation($"APS mode changed from {ApsStatus} to {newApsStatusCode} (live pressure {LivePressure}Pa, target {DeviceSettings.TargetPressure_Pa}Pa).");
                ApsStatus = newApsStatusCode;
                ApsStatusChanged?.Invoke(this, newApsStatusCode);
            }
        }

        /// <summary>
        /// Only marks the state; the router stays open and subscribed. Each call raises
        /// ConnectionStatusChanged, even when the state is already TimedOut.
        /// </summary>
        private void _samplePacketTimeoutElapsedEventHandler(object sender, EventArgs args)
        {
            

            ConnectionState = ConnectionStatusType.TimedOut;
        }

        /// <summary>
        /// Sends the major query, then the minor one, and reads the first two bytes of each reply
        /// as an unsigned number. Replies of 2 and 5 give "2.5". A reply shorter than two bytes
        /// makes BitConverter throw.
        /// </summary>
        private async Task _setFirmwareVersionAsync()
        {
            CommandPacket commandPacketMajor = _commandPacketFactory.CreateGetFirmwareVersionMajorCommand();
            var versionMajor = await _packetRouter.SendCommandAsync(commandPacketMajor);

            CommandPacket commandPacketMinor = _commandPacketFactory.CreateGetFirmwareVersionMinorCommand();
            var versionMinor = await _packetRouter.SendCommandAsync(commandPacketMinor);

            FirmwareVersion = $"{BitConverter.ToUInt16(versionMajor)}.{BitConverter.ToUInt16(versionMinor)}";
        }

        private void _portDisconnectedEventHandler(object sender, EventArgs args)
        {
            // DisconnectAsync may be closing the same router at this moment; whichever comes second
            // finds it gone and leaves it.
            lock (_packetRouterLock)
            {
                // The sender test stops an event from a router that was already replaced or
                // disposed from tearing down the current one.
                if (_packetRouter != sender)
                {
                    return;
                }

                // Handlers are removed before Dispose, so the old router can no longer call into
                // this object.
                _packetRouter.SamplePacketReceived -= _samplePacketReceivedEventHandler;
                _packetRouter.SamplePacketTimeoutElapsed -= _samplePacketTimeoutElapsedEventHandler;
                _packetRouter.PortDisconnected -= _portDisconnectedEventHandler;
                ConnectionState = ConnectionStatusType.Disconnected;

                _packetRouter.Dispose();
                _packetRouter = null;
            }
        }

        /// <summary>
        /// Backing field, written only through ConnectionState so that every change raises
        /// ConnectionStatusChanged.
        /// </summary>
        ConnectionStatusType _connectionStatus;
        public ConnectionStatusType ConnectionState
        {
            get => _connectionStatus;
            // Raises the event on every assignment, including repeats of the same value.
            private set
            {
                _connectionStatus = value;
                ConnectionStatusChanged?.Invoke(this, value);
            }
        }

        public ControlSuiteDomain.Entities.DeviceSettings DeviceSettings { get; private set; }


        /// <summary>
        /// Guards _isReconnecting so that two ConnectAsync calls cannot both start retrying.
        /// </summary>
        private object _reconnectLock = new object();
        private readonly object _packetRouterLock = new object();
        private bool _isReconnecting = false;
        /// <summary>
        /// Read and written only through ResumeRecordingOnReconnect; nothing else in this class
        /// uses it.
        /// </summary>
        private bool _resumeRecordingOnReconnect;

        public Device(IPacketRouterFactory packetRouterFactory, ICommandPacketFactory commandPacketFactory, IStm32ProgrammerServiceManager stm32ProgrammerServiceManager, ILogger<Device> logger)
        {
            _packetRouterFactory = packetRouterFactory;
            _commandPacketFactory = commandPacketFactory;
            _stm32ProgrammerServiceManager = stm32ProgrammerServiceManager;
            _logger = logger;

            ConnectionState = ConnectionStatusType.Disconnected;

            DeviceSettings = new ControlSuiteDomain.Entities.DeviceSettings();
            // The defaults are 250000 Hz, the high (200) current range, 0 mV and 0 Pa. They are
            // only held here; nothing reaches the device until UpdateDeviceSettingsAsync.
            DeviceSettings.TargetSampleRate_Hz = 250000;
            DeviceSettings.TargetCurrentRangeHigh = true;
            DeviceSettings.TargetVoltage_mV = 0;
            DeviceSettings.TargetPressure_Pa = 0;

            // The filter is built for the default sample rate; UpdateDeviceSettingsAsync rebuilds it
            // when the rate changes.
            _sampleFilter = new SampleFilter(DeviceSettings.TargetSampleRate_Hz, 20000);
        }

        /// <summary>
        /// Retries router creation every second until it succeeds or DisconnectAsync clears
        /// _isReconnecting; then it throws OperationCanceledException. A second call made while one
        /// is already retrying throws.
        /// </summary>
        public async Task ConnectAsync()
        {
             // The whole connect runs on a pool thread, so the caller's thread is not held during
             // the one-second retries.
             await Task.Run(async () =>
             {
                lock (_reconnectLock)
                {
                    if (_isReconnecting == true)
                    {
                        throw new InvalidOperationException("Already reconnecting");
                    }
                    _isReconnecting = true;
                }

                // The loop ends when _isReconnecting is cleared: either here, on success, or by
                // DisconnectAsync, which leaves no router.
                while (_isReconnecting)
                {
                    try
                    {
                        _packetRouter = _packetRouterFactory.CreatePacketRouter();
                        _isReconnecting = false;
                    }
                    catch (Exception)
                    {
                        // Any exception from the factory counts as not yet connected, and there is
                        // no retry limit.
                        await Task.Delay(1000);
                        //try again
                    }
                }

                // DisconnectAsync ended the retries before a router was made.
                if (_packetRouter == null)
                {
                    throw new OperationCanceledException("Disconnected while connecting");
                }

                //Get firmware version upon connect
                await _setFirmwareVersionAsync();

                // The state is set before the handlers are attached, so listeners see Connected
                // before the first sample event can arrive through this object.
                ConnectionState = ConnectionStatusType.Connected;

                _packetRouter.SamplePacketReceived += _samplePacketReceivedEventHandler;
                _packetRouter.SamplePacketTimeoutElapsed += _samplePacketTimeoutElapsedEventHandler;
                _packetRouter.PortDisconnected += _portDisconnectedEventHandler;
            });
        }

        /// <summary>
        /// Refuses only when Disconnected, so it still runs while TimedOut. All four packets are
        /// built before the first is sent, so a value the factory rejects (for example 2500 mV)
        /// throws before the device receives any command.
        /// </summary>
        public async Task UpdateDeviceSettingsAsync(ControlSuiteDomain.Entities.DeviceSettings deviceSettings)
        {
            if (ConnectionState == ConnectionStatusType.Disconnected)
            {
                throw new InvalidOperationException("Device is not connected");
            }

            if (!deviceSettings.IsValid)
            {
                throw new ArgumentException("Invalid device settings");
            }

            CommandPacket updateVoltageCommand = _commandPacketFactory.CreateSetClampVoltageCommand((short)deviceSettings.TargetVoltage_mV);
            CommandPacket updatePressureCommand = _commandPacketFactory.CreatePressureSetpointCommand((short)deviceSettings.TargetPressure_Pa);
            CommandPacket updateSignalCurrentRangeCommand = _commandPacketFactory.CreateSignalCurrentRangeCommand(deviceSettings.TargetCurrentRangeHigh ? (short)200 : (short)20);
            // The rate goes out divided by 1000, so 250000 Hz is sent as 250; integer division
            // drops any remainder.
            CommandPacket updateSampleFrequencyCommand = _commandPacketFactory.CreateSignalSampleRateCommand((short)(deviceSettings.TargetSampleRate_Hz / 1000));

            // Sent one after another in this order. If one fails, the earlier ones have already
            // taken effect while DeviceSettings keeps its old value.
            await _packetRouter.SendCommandAsync(updateVoltageCommand);
            await _packetRouter.SendCommandAsync(updatePressureCommand);
            await _packetRouter.SendCommandAsync(updateSignalCurrentRangeCommand);
            await _packetRouter.SendCommandAsync(updateSampleFrequencyCommand);

            // The voltage is read back from the device rather than taken from the request, and
            // LiveVoltageChanged fires only if the reading differs.
            int voltageFromDevice = await SendGetClampVoltageAsync();
            if (voltageFromDevice != LiveVoltage)
            {
                LiveVoltage = voltageFromDevice;
                LiveVoltageChanged?.Invoke(this, LiveVoltage);
            }


            // The filter's cutoff is set against the rate it is built for, so it follows the
            // settings' rate.
            if (deviceSettings.TargetSampleRate_Hz != DeviceSettings.TargetSampleRate_Hz)
            {
                _sampleFilter = new SampleFilter(deviceSettings.TargetSampleRate_Hz, 20000);
            }

            // Assigned after the rate comparison above, which needs the old settings. The caller's
            // object itself is stored and raised.
            DeviceSettings = deviceSettings;
            DeviceSettingsChanged?.Invoke(this, deviceSettings);
        }

        /// <summary>
        /// Raises progress true at the start and false in the finally block, whether flashing
        /// succeeds or throws. Only a TimeoutException from the DFU command is ignored; any other
        /// error from it ends the update. After flashing, ConnectAsync builds a new router, which
        /// replaces _packetRouter.
        /// </summary>
        public async Task UpdateDeviceFirmwareAsync(string firmwarePath)
        {

            FirmwareUpdateProgressChanged?.Invoke(this, true);
            try
            {
                

                //Force into DFU mode (This will timeout since the device goes straight into DFU mode)
                try
                {
                    CommandPacket forceIntoDfuModeCommand = _commandPacketFactory.CreateForceDeviceIntoDFUModeCommand();
                    await _packetRouter.SendCommandAsync(forceIntoDfuModeCommand);
                }
                catch (TimeoutException)
                {
                }

                //Confirm DFU mode (Scan for device)
                bool dfuModeDetected = await _stm32ProgrammerServiceManager.TryConnectAvailableDfuDeviceAsync(TimeSpan.FromSeconds(5));

                if (dfuModeDetected == false)
                {
                    // Thrown when no DFU device appears within the 5-second scan; the finally
                    // block still reports the update as finished.
                    throw new Exception("Failed to detect DFU device");
                }

                //Flash device
                var (flashResult, flashOutput) = await _stm32ProgrammerServiceManager.FlashDeviceAsync(firmwarePath);

                if (flashResult == false)
                {
                    throw new Exception("Failed to flash dfu device even though it was detected. Output shown: " + flashOutput);
                }

                // Waits until a router can be made again, since ConnectAsync retries without
                // limit.
                await ConnectAsync();
            }
            finally
            {
                FirmwareUpdateProgressChanged?.Invoke(this, false);
            }
        }

        //Send start sampling command
        public async Task SendStartSamplingCommandAsync()
        {
            if (ConnectionState == ConnectionStatusType.Disconnected)
            {
                throw new InvalidOperationException("Device is not connected");
            }

            var command = _commandPacketFactory.CreateStartSamplingCommand();
            await _packetRouter.SendCommandAsync(command);
        }

        //Send stop sampling command
        public async Task SendStopSamplingCommandAsync()
        {
            if (ConnectionState == ConnectionStatusType.Disconnected)
            {
                throw new InvalidOperationException("Device is not connected");
            }


            var command = _commandPacketFactory.CreateStopSamplingCommand();
            await _packetRouter.SendCommandAsync(command);
        }

        public async Task DisconnectAsync()
        {
            await Task.Run(() =>
            {
                // Stops a ConnectAsync retry loop by clearing _isReconnecting (it retries while
                // disconnected), then returns at once if already disconnected. A router left by a
                // connect that failed after opening the port is still closed, or its reads would
                // keep the port.
                lock (_reconnectLock)
                {
                    // Cleared under the same lock that ConnectAsync uses to set it.
                    _isReconnecting = false;
                }

                if (ConnectionState == ConnectionStatusType.Disconnected && _packetRouter == null)
                {
                    return;
                }

                // Shares this lock with the port-disconnect handler, so only one of them
                // unsubscribes and disposes a given router.
                lock (_packetRouterLock)
                {
                    if (_packetRouter != null)
                    {
                        _packetRouter.SamplePacketReceived -= _samplePacketReceivedEventHandler;
                        _packetRouter.SamplePacketTimeoutElapsed -= _samplePacketTimeoutElapsedEventHandler;
                        _packetRouter.PortDisconnected -= _portDisconnectedEventHandler;
                        _packetRouter.Dispose();
                        _packetRouter = null;
                    }
                }
                
                // Set after the lock is released, so ConnectionStatusChanged listeners run without
                // holding it.
                ConnectionState = ConnectionStatusType.Disconnected;
            });
        }

        /// <summary>
        /// Reads the first two bytes of the reply as a signed value and returns it as the device
        /// sends it, with no unit or sign change.
        /// </summary>
        public async Task<short> SendGetPressureReadingAsync()
        {
            if (ConnectionState == ConnectionStatusType.Disconnected)
            {
                throw new InvalidOperationException("Device is not connected");
            }

            CommandPacket commandPacket = _commandPacketFactory.CreateGetPressureReadingCommand();
            return BitConverter.ToInt16(await _packetRouter.SendCommandAsync(commandPacket));
        }

        public async Task<short> SendGetClampVoltageAsync()
        {
            if (ConnectionState == ConnectionStatusType.Disconnected)
            {
                throw new InvalidOperationException("Device is not connected");
            }

            CommandPacket commandPacket = _commandPacketFactory.CreateGetClampVoltageCommand();

            //convert into standard convention
            var received = BitConverter.ToInt16(await _packetRouter.SendCommandAsync(commandPacket));
            // Flips the device's sign back to the one callers use, matching the negation in
            // CreateSetClampVoltageCommand. A reading of -500 returns 500.
            return (short)(-received);
        }

        public bool ResumeRecordingOnReconnect
        {
            get
            {
                return _resumeRecordingOnReconnect;
            }
            set
            {
                _resumeRecordingOnReconnect = value;
            }
        }
    }
}
