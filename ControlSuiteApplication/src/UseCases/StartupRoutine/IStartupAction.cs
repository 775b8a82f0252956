/*
 * Declares the startup routine: given an NLog logger, it asynchronously yields a ServiceProvider.
 */
using NLog;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace ControlSuiteApplication.UseCases.StartupRoutine
{
    public interface IStartupAction
    {
        Task<ServiceProvider> RunStartupRoutineAsync(Logger nlogLogger);
    }
}
