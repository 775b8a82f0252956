/*
 * Holds the device, logger and window manager so that each call can build a fresh
 * UpdateFirmwareAction over them.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteInfrastructure;
using ControlSuiteInfrastructure.Services;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases.Update_Firmware
{
    public class UpdateFirmwareActionFactory : IUpdateFirmwareActionFactory
    {
        IDevice _device;
        ILogger<UpdateFirmwareAction> _logger;
        IWindowManager _windowManager;

        public UpdateFirmwareActionFactory(IDevice device, ILogger<UpdateFirmwareAction> logger,
                IWindowManager windowManager)
        {
            _device = device;
            _logger= logger;
            _windowManager = windowManager;
        }

        /// <summary>
        /// Each call returns a new action with its own command, while all of them share the same
        /// device and window manager.
        /// </summary>
        public IUpdateFirmwareAction CreateUpdateFirmwareAction()
        {
            return new UpdateFirmwareAction(_device, _logger, _windowManager);
        }
    }
}
