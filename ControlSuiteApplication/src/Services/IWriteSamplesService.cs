/*
 * Sample writer lifecycle contract; pause and stop are awaitable, start and resume are not.
 */
namespace ControlSuiteApplication.Services
{
    public interface IWriteSamplesService
    {
        void Resume();
        void Start();
        Task PauseAsync();
        Task StopAsync();
    }

}
