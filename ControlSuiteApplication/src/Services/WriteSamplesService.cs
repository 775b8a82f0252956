/*
 * Buffers sample arrays raised by the device and writes them to a sample file borrowed from the
 * current recording working directory. The device event handler only enqueues, and a background
 * loop dequeues and writes, so file writes never run inside the event callback. A state machine
 * guarded by _taskLock covers the transitions. Start moves Stopped to Writing, PauseAsync and
 * Resume switch between Writing and Paused, and StopAsync returns to Stopped and hands the file
 * back.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Services;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Logging;
using RpsCommon.Idfs.Vcax;
using System.Collections.Concurrent;

namespace ControlSuiteApplication.Services
{
    public class WriteSamplesService : IWriteSamplesService
    {
        private enum State
        {
            Writing,
            Paused,
            Stopped
        }

        /// <summary>
        /// After construction this is read and changed only inside lock (_taskLock).
        /// </summary>
        private State _state;

        private ISampleReceiver _device;
        private IWorkingDirectoryService _workingDirectoryService;
        private IVcaxFile _sampleFile;
        private ILogger<WriteSamplesService> _logger;
        private ConcurrentQueue<float[]> _samplesQueue;
        private Task _writeSamplesTask;
        /// <summary>
        /// Each Start and Resume creates a new source, which is disposed once the writer task has
        /// finished.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        private object _taskLock;

        /// <summary>
        /// The loop ends only when cancellation is requested and the queue is empty. For example,
        /// if three arrays are queued when Cancel is called, all three are written before the loop
        /// returns.
        /// </summary>
        private async Task _writeSamples(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested || !_samplesQueue.IsEmpty)
                {
                    if (_samplesQueue.TryDequeue(out float[] samples))
                    {
                        _sampleFile.WriteSamples(samples, samples.Length);
                    }
                    else
                    {
                        // When the queue is empty, a short delay between polls lets the loop check
                        // for cancellation on the next pass.
                        await Task.Delay(1);
                    }
                }
            }
            catch (Exception e)
            {
                // Samples stop being queued, and the exception is rethrown so that the next
                // Wait() in pause or stop throws it instead of reporting the recording as written.
                _logger.LogError(e, "Error occured in sample writing task.");
                _device.SamplesReceived -= _samplesReceivedEventHandler;
                throw;
            }
        }

        /// <summary>
        /// Runs on whichever thread raises SamplesReceived; ConcurrentQueue lets this enqueue while
        /// the writer dequeues on another thread.
        /// </summary>
        private void _samplesReceivedEventHandler(object? sender, float[] samples)
        {
            _samplesQueue.Enqueue(samples);
        }

        public WriteSamplesService(ILogger<WriteSamplesService> logger, IDevice device, IWorkingDirectoryService workingDirectoryService)
        {
            _device = device;
            _workingDirectoryService = workingDirectoryService;
            _samplesQueue = new ConcurrentQueue<float[]>();
            _taskLock = new object();
            _state = State.Stopped;
            _logger = logger;
        }

        public void Start()
        {
            lock (_taskLock)
            {
                // A paused writer still holds the file it borrowed, so only a stopped one starts.
                if (_state != State.Stopped)
                {
                    throw new InvalidOperationException("Write Samples task already started");
                }
                _cancellationToken = new CancellationTokenSource();
                IRecordingWorkingDirectory workingDirectory = _workingDirectoryService.CurrentRecordingWorkingDirectory;
                // The file stays borrowed through pauses and is handed back only in StopAsync.
                _sampleFile = workingDirectory.BorrowVcaxFile();
                // Task.Run with an async lambda yields a task for the whole loop, so a later
                // Wait() blocks until the loop finishes, not merely until it starts.
                _writeSamplesTask = Task.Run(() => _writeSamples(_cancellationToken.Token));
                _device.SamplesReceived += _samplesReceivedEventHandler;
                _state = State.Writing;
            }
        }

        /// <summary>
        /// The blocking Wait() runs on a thread-pool thread. From Paused no writer exists, so the
        /// switch skips straight to returning the file.
        /// </summary>
        public async Task StopAsync() => await Task.Run(() =>
        {
            lock (_taskLock)
            {
                switch (_state)
                {
                    case State.Writing:
                        // Unsubscribe first, then cancel, so no sample is queued after the writer
                        // saw the queue empty. The writer drains whatever is left in the queue
                        // before Wait() returns.
                        _device.SamplesReceived -= _samplesReceivedEventHandler;
                        _cancellationToken.Cancel();
                        _writeSamplesTask.Wait();
                        _cancellationToken.Dispose();
                        _writeSamplesTask = null;
                        break;
                    case State.Stopped:
                        throw new InvalidOperationException("WriteSamplesService is already stopped");
                }
                // Passing _sampleFile by ref lets the working directory assign the field when it
                // takes the file back.
                _workingDirectoryService.CurrentRecordingWorkingDirectory.ReturnVcaxFile(ref _sampleFile);
                _state = State.Stopped;
            }
        });

        /// <summary>
        /// Shuts the writer down like StopAsync's Writing case but keeps the file and the queue, so
        /// Resume continues into the same file.
        /// </summary>
        public async Task PauseAsync() => await Task.Run(() =>
        {
            lock (_taskLock)
            {
                switch (_state)
                {
                    case State.Stopped:
                    case State.Paused:
                        throw new InvalidOperationException("WriteSamplesService is not running");
                    case State.Writing:
                        _device.SamplesReceived -= _samplesReceivedEventHandler;
                        _cancellationToken.Cancel();
                        _writeSamplesTask.Wait();
                        _cancellationToken.Dispose();
                        _writeSamplesTask = null;
                        _state = State.Paused;
                        break;
                }
            }
        });

        /// <summary>
        /// Valid only from Paused. No handler is attached while paused, so samples raised in that
        /// interval are never written.
        /// </summary>
        public void Resume()
        {
            lock (_taskLock)
            {
                switch (_state)
                {
                    case State.Stopped:
                        throw new InvalidOperationException("WriteSamplesService has been stopped");
                    case State.Writing:
                        throw new InvalidOperationException("WriteSamplesService is already running");
                    case State.Paused:
                        _cancellationToken = new CancellationTokenSource();
                        _writeSamplesTask = Task.Run(() => _writeSamples(_cancellationToken.Token));
                        _device.SamplesReceived += _samplesReceivedEventHandler;
                        _state = State.Writing;
                        break;
                }
            }
        }

    }
}
