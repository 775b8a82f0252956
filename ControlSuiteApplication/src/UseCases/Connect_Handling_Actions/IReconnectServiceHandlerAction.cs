/*
 * Declares a single awaitable reconnection operation returning a Task.
 */
namespace ControlSuiteApplication.UseCases.Connect_Handling_Actions
{
    public interface IReconnectServiceHandlerAction
    {
        Task ReconnectAsync();
    }

}
