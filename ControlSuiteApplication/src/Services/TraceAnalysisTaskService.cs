/*
 * Runs trace analysis on a background worker fed by device sample batches, and forwards found
 * blockades and trace state into the shared TraceAnalysisState. The service moves from Stopped to
 * Processing, between Processing and Paused, and back to Stopped; a call in the wrong state throws
 * InvalidOperationException. Each worker captures its own queue, token and analysis service at
 * start, so a replaced worker finishes with its own copies. Pausing only detaches blockade events,
 * so samples are still analysed and trace state still updates. All transitions run under one lock,
 * and the async ones take it on the thread pool.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using RpsCommonDomain.TraceAnalysis;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using RpsCommonDomain.Recording;
using RpsCommonDomain.TraceAnalysis.DataStructures;
using RpsCommonDomain.Blockade;

namespace ControlSuiteApplication.Services
{
	public class TraceAnalysisTaskService : ITraceAnalysisTaskService
	{
		/// <summary>
		/// This guards _state and the task fields, but the sample and result handlers do not take
		/// it.
		/// </summary>
		private object _traceAnalysisTaskServiceLock = new object();
		
		private TraceAnalysisServiceFactory _traceAnalysisServiceFactory;
		private TraceAnalysisState _traceAnalysisState;
		private IDevice _device;
		private ILogger<TraceAnalysisTaskService> _logger;

		/// <summary>
		/// This holds the current worker's queue and is replaced each time a new worker starts.
		/// </summary>
		private ConcurrentQueue<float[]> _batches;
		private CancellationTokenSource? _cancellationToken;
		private Task? _executeTraceAnalysisTask;

		private ITraceAnalysisService _traceAnalysisService;
		private State _state;
		private RecordingCommon _currentRecordingObject;
		
		private enum State { Processing, Paused, Stopped }

		// Backlog depth at which the worker is considered to be falling behind: one second of samples
		private const double BacklogWarningThreshold_Seconds = 1d;
		/// <summary>
		/// The warning is logged at most once per worker and is reset in _startNewTask.
		/// </summary>
		private bool _backlogWarningLogged;
		private uint _sampleFrequency_Hz;
		
		private void _samplesReceivedEventHandler(object sender, float[] samples)
		{
			_batches.Enqueue(samples);

			// At 10000 Hz with 500-sample batches, the warning fires once 21 batches are queued,
			// since 21 × 500 = 10500 > 10000. The product uses the arriving batch's length for
			// every queued batch.
			if (!_backlogWarningLogged && (long)_batches.Count * samples.Length > _sampleFrequency_Hz * BacklogWarningThreshold_Seconds)
			{
				_backlogWarningLogged = true;
				_logger.LogWarning("Trace analysis is falling behind: {BatchCount} batches queued (over {ThresholdSeconds} second(s) of samples).", _batches.Count, BacklogWarningThreshold_Seconds);
			}
		}
		
		private void _blockadeFoundEventHandler(object sender, BlockadeCommon blockade)
		{
			Blockade blockadeInfo = new Blockade(blockade.BaselineSignal_nA, blockade.AverageNoiseSignal_nA, blockade.BlockadeMagnitude_nA, blockade.BlockadeStartIndex, blockade.BlockadeEndIndex, blockade.Durations);
			
			// The rate used is the device's target sample rate at the time of the event, not
			// _sampleFrequency_Hz.
			_traceAnalysisState.AddBlockade(blockadeInfo, _device.DeviceSettings.TargetSampleRate_Hz);
		}
		
		private void _traceStateUpdatedEventHandler(object sender, TraceState traceState)
		{
			_traceAnalysisState.UpdateTraceState(traceState);
		}
		
		public TraceAnalysisTaskService(ILogger<TraceAnalysisTaskService> logger, TraceAnalysisServiceFactory traceAnalysisServiceFactory, TraceAnalysisState traceAnalysisState, IDevice device)
		{
			_traceAnalysisServiceFactory = traceAnalysisServiceFactory;
			_traceAnalysisState = traceAnalysisState;
			_batches = new ConcurrentQueue<float[]>();
			_device = device;
			_state = State.Stopped;
			_logger = logger;
		}

		/// <summary>
		/// The current worker is stopped synchronously (for up to 5 s inside the lock), and a new
		/// service is built on the same recording object so the handlers stay attached. _state is
		/// left unchanged, so a paused service stays paused. Samples arriving between the
		/// unsubscribe and resubscribe are not queued.
		/// </summary>
		public async Task UpdateTraceAnalysisSampleFrequencyAsync(uint sampleFrequency_Hz)
		{
			await Task.Run(() =>
			{
				lock (_traceAnalysisTaskServiceLock)
				{
					switch(_state)
					{
						case State.Processing:
						case State.Paused:
							_cancelTaskAndWait();
							_traceAnalysisService = _traceAnalysisServiceFactory.CreateTraceAnalysisService(_currentRecordingObject,
								sampleFrequency_Hz, "Brirorex");
							_sampleFrequency_Hz = sampleFrequency_Hz;
							_startNewTask();
							break;
						case State.Stopped:
							throw new InvalidOperationException("No Trace Analysis task to update");
					}
				}
			});
		}

		public void Start(uint sampleFrequency_Hz)
		{
			lock (_traceAnalysisTaskServiceLock)
			{
				switch (_state)
				{
					case State.Processing:
						throw new InvalidOperationException("Trace Analysis task already executing");
					case State.Paused:
						// Paused means still running, so Resume, not Start, must be used
						throw new InvalidOperationException("Cannot start new Trace Analysis task while paused");
					case State.Stopped:
						// Each start gets a new recording object, which both handlers are attached
						// to.
						_currentRecordingObject = new RecordingCommon();
						_currentRecordingObject.BlockadeFound += _blockadeFoundEventHandler;
						_currentRecordingObject.TraceStateUpdated += _traceStateUpdatedEventHandler;
						
						_traceAnalysisService = _traceAnalysisServiceFactory.CreateTraceAnalysisService(_currentRecordingObject, sampleFrequency_Hz, "Brirorex");
						_sampleFrequency_Hz = sampleFrequency_Hz;
						_startNewTask();
						_state = State.Processing;
						break;
				}
			}
		}

		public void Resume()
		{
			lock (_traceAnalysisTaskServiceLock)
			{
				switch (_state)
				{
					case State.Processing:
						throw new InvalidOperationException("Cannot resume when Trace Analysis task is already executing");
					case State.Paused:
						// Only BlockadeFound is reattached, because PauseAsync never detached
						// TraceStateUpdated.
						_currentRecordingObject.BlockadeFound += _blockadeFoundEventHandler;
						_state = State.Processing;
						break;
					case State.Stopped:
						throw new InvalidOperationException("Cannot Resume when Trace Analysis task is stopped");
				}
			}
		}

		public async Task StopAsync()
		{
			await Task.Run(() =>
			{
				lock (_traceAnalysisTaskServiceLock)
				{
					switch (_state)
					{
						case State.Processing:
						case State.Paused:
							// The handlers are detached first so that a retired worker still
							// draining cannot add to the state after the reset below.
							_currentRecordingObject.TraceStateUpdated -= _traceStateUpdatedEventHandler;
							_currentRecordingObject.BlockadeFound -= _blockadeFoundEventHandler;
							_retireTask();
							break;
						case State.Stopped:
							throw new InvalidOperationException("Trace Analysis task is not running");
					}

					_currentRecordingObject = null;
					_traceAnalysisState.Reset();
					// This is the same queue the retired worker drains, so clearing it lets that
					// worker exit without processing the batches that were left.
					_batches.Clear();
					_state = State.Stopped;
				}
			});
		}

		public async Task PauseAsync()
		{
			await Task.Run(() =>
			{
				lock (_traceAnalysisTaskServiceLock)
				{
					switch (_state)
					{
						case State.Processing:
							_currentRecordingObject.BlockadeFound -= _blockadeFoundEventHandler;
							_state = State.Paused;
							break;
						case State.Paused:
						case State.Stopped:
							throw new InvalidOperationException("Trace Analysis task isn't running");
					}
				}
			});
		}

		/// <summary>
		/// Begins a fresh background instance with its own sample queue. The task is captured
		/// so it can be awaited or retired when it is cancelled.
		/// </summary>
		private void _startNewTask()
		{
			_batches = new ConcurrentQueue<float[]>();
			_backlogWarningLogged = false;
			_cancellationToken = new CancellationTokenSource();
			// These locals pin this worker's inputs, so later replacement of the fields does not
			// change what it reads.
			var cancellationToken = _cancellationToken.Token;
			var batches = _batches;
			var traceAnalysisService = _traceAnalysisService;
			_executeTraceAnalysisTask = Task.Run(() => _executeTraceAnalysis(cancellationToken, batches, traceAnalysisService),
				CancellationToken.None);
			// Each subscription here is paired with one unsubscribe in _cancelTaskAndWait or
			// _retireTask.
			_device.SamplesReceived += _samplesReceivedEventHandler;
		}
		
		// Cancels a trace analysis task, waiting for the old instance if
		// it has not finished
		private void _cancelTaskAndWait()
		{
			// Unsubscribing before cancelling stops the queue from growing, so the drain loop can
			// reach an empty queue and end.
			_device.SamplesReceived -= _samplesReceivedEventHandler;
			_cancellationToken.Cancel();

			// On timeout the token source is not disposed, because the abandoned task may still
			// read its token.
			if (_executeTraceAnalysisTask.Wait(TimeSpan.FromSeconds(5)))
			{
				_cancellationToken.Dispose();
			}
			else
			{
				_logger.LogError("Trace analysis task did not stop within 5 seconds and was abandoned.");
			}

			_executeTraceAnalysisTask = null;
		}

		// Retires a trace analysis task without blocking the caller: stop handling new samples and cancel, then retire the old token and task once the task
		// has observed the cancellation, alongside a logging mechanism to alert for a task that remains in a processing/blocking state too long
		private void _retireTask()
		{
			_device.SamplesReceived -= _samplesReceivedEventHandler;
			_cancellationToken.Cancel();

			// These are captured because the fields are nulled below, before the task completes.
			var retiredTask = _executeTraceAnalysisTask;
			var retiredTokenSource = _cancellationToken;
			retiredTask.ContinueWith(
				_ =>
				{
					retiredTokenSource.Dispose();
				},
				TaskScheduler.Default);
			
			// This watchdog only logs and does not stop the task.
			Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ =>
				{
					if (!retiredTask.IsCompleted)
					{
						_logger.LogError("Trace analysis task is still running 5 seconds after cancellation; it is stuck inside batch processing.");
					}
				},
				TaskScheduler.Default);

			_executeTraceAnalysisTask = null;
			_cancellationToken = null;
		}
		
		/// <summary>
		/// The loop ends only when cancellation is requested and the queue is empty, polling every
		/// 1 ms while idle. An exception from ProcessBatch ends the worker and is logged, leaving
		/// any remaining batches unprocessed, and no replacement worker is started.
		/// </summary>
		private async Task _executeTraceAnalysis(CancellationToken ct, ConcurrentQueue<float[]> batches, ITraceAnalysisService traceAnalysisService)
		{
			try
			{
				// Cancelling does not discard samples still queued: the worker drains them first
				while (!ct.IsCancellationRequested || !batches.IsEmpty)
				{
					// waits 1ms before checking batches again
					if (!batches.TryDequeue(out float[] batch))
					{
						await Task.Delay(TimeSpan.FromMilliseconds(1));
						continue;
					}
					
					traceAnalysisService.ProcessBatch(batch);
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Error occured in Trace Analysis task");
			}
		}
	}
}
