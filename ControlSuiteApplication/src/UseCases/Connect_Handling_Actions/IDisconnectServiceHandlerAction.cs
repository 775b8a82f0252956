/*
 * Declares one awaitable disconnect-handling operation returning a Task.
 */
namespace ControlSuiteApplication.UseCases.Connect_Handling_Actions
{
    public interface IDisconnectServiceHandlerAction
    {
        Task HandleDisconnect();
    }

}
