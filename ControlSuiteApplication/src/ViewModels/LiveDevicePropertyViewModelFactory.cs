/*
 * Defines the contract for a live readout (heading, value text, unit), two readouts driven by
 * trace analysis events, and a factory that builds five readouts from one device and one trace
 * analysis state. The count readout re-reads the blockade collection on each BlockadeAdded. The
 * rate readout formats each BlockadeRateChanged value. Both reset to "0" on BlockadesCleared. Each
 * readout subscribes in its constructor and keeps Value as display text, not as a number.
 */
using ControlSuiteDomain.Entities.Device;
using System;
using System.ComponentModel;
using ControlSuiteDomain.Entities;

namespace ControlSuiteApplication.ViewModels
{
    public interface ILiveDevicePropertyViewModel : INotifyPropertyChanged
    {
        public string? Heading { get; }
        /// <summary>
        /// A default interface member computed on each read from Heading, so implementers get it
        /// without storing it. A null Heading gives null.
        /// </summary>
        public string? HeadingUpperCase => Heading?.ToUpper();
        public string? Value { get; }
        public string Unit { get; }
    }

    public class LiveBlockadeCountViewModel : ILiveDevicePropertyViewModel, INotifyPropertyChanged
    {
        private TraceAnalysisState _traceAnalysisState;
        const string _zeroCountText = "0";
        public string Heading { get; } = "Count";
        public string Value { get; set; } = _zeroCountText;
        public string Unit { get; } = "";

        public LiveBlockadeCountViewModel(TraceAnalysisState traceAnalysisState)
        {
            _traceAnalysisState = traceAnalysisState;

            // Reads the collection's Count when the event fires instead of counting events, so
            // blockades present before this view model subscribed are included.
            _traceAnalysisState.BlockadeAdded += (sender, blockade) =>
            {
                Value = _traceAnalysisState.Blockades.Count.ToString();
                PropertyChanged?.Invoke(this, new(nameof(Value)));
            };

            // Resets to the same text used as the initial value.
            _traceAnalysisState.BlockadesCleared += (sender, args) =>
            {
                Value = _zeroCountText;
                PropertyChanged?.Invoke(this, new(nameof(Value)));
            };
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
    public class LiveBlockadeRateViewModel : ILiveDevicePropertyViewModel, INotifyPropertyChanged
    {
        const string InvalidRateText = "N/A";
        const string ZeroRateText = "0";
        public string Heading { get; } = "Rate";
        public string Value { get; set; } = ZeroRateText;
        public string Unit { get; } = "(/min)";

        public LiveBlockadeRateViewModel(TraceAnalysisState traceAnalysisState)
        {
            // A numeric rate is shown through its default ToString, so 12 displays as "12". Null
            // is the same signal BlockadeRateWarningViewModel treats as too high.
            traceAnalysisState.BlockadeRateChanged += (sender, rate) =>
            {
                if (rate != null)
                {
                    Value = rate.Value.ToString();
                }
                else
                {
                    Value = InvalidRateText; // we don't want to blank out the text, just inform the user that this is no longer a good reading
                }
                PropertyChanged?.Invoke(this, new(nameof(Value)));
            };

            // Clearing shows "0", not "N/A", even if the last rate received was null.
            traceAnalysisState.BlockadesCleared += (sender, args) =>
            {
                Value = ZeroRateText;
                PropertyChanged?.Invoke(this, new(nameof(Value)));
            };
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
    /// <summary>
    /// Pressure and voltage readouts read the device, while RMS, count and rate read the trace
    /// state. Each call returns a new instance.
    /// </summary>
    public class LiveDevicePropertyViewModelFactory : ILiveDevicePropertyViewModelFactory
    {
        IDevice _device;
        TraceAnalysisState _traceAnalysisState;
        public LiveDevicePropertyViewModelFactory(IDevice device, TraceAnalysisState traceAnalysisState)
        {
            _device = device;
            _traceAnalysisState = traceAnalysisState;
        }

        public ILiveDevicePropertyViewModel CreateLivePressureViewModel()
        {
            return new LivePressureViewModel(_device);
        }

        public ILiveDevicePropertyViewModel CreateLiveVoltageViewModel()
        {
            return new LiveVoltageViewModel(_device);
        }

        public ILiveDevicePropertyViewModel CreateLiveRMSViewModel()
        {
            return new LiveRMSViewModel(_traceAnalysisState);
        }

        public ILiveDevicePropertyViewModel CreateLiveBlockadeCountViewModel()
        {
            return new LiveBlockadeCountViewModel(_traceAnalysisState);
        }

        public ILiveDevicePropertyViewModel CreateLiveBlockadeRateViewModel()
        {
            return new LiveBlockadeRateViewModel(_traceAnalysisState);
        }
    }
}
