namespace ControlSuiteApplication.Services
{
	/// <summary>Async mutex serializing recording transitions onto the shared device and trace analysis, which are not safe to drive from two entry points concurrently.</summary>
	public class RecordingTransitionLock : IRecordingTransitionLock
	{
		/// <summary>
		/// Count 1 with max 1: exactly one holder, and a Release without a matching WaitAsync
		/// throws SemaphoreFullException.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		public Task WaitAsync() => _semaphore.WaitAsync();

		public void Release() => _semaphore.Release();
	}
}
