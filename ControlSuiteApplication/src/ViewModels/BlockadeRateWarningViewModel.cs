/*
 * Exposes a flag telling the view that the blockade rate is too high to display, driven by the
 * trace analysis state's BlockadeRateChanged event. A null rate sets the flag, and any number
 * clears it.
 */
using ControlSuiteDomain.ValueObjects;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class BlockadeRateWarningViewModel : IBlockadeRateWarningViewModel, INotifyPropertyChanged
    {
        public bool IsBlockadeRateTooHigh { get; private set; }
        public string WarningText { get; } = "Blockade rate too high to display";

        public BlockadeRateWarningViewModel(ControlSuiteDomain.Entities.TraceAnalysisState traceAnalysisState)
        {
            traceAnalysisState.BlockadeRateChanged += _blockadeRateChangedHandler;
        }

        private void _blockadeRateChangedHandler(object? sender, int? rate)
        {
            var newIsBlockadeRateTooHighState = (rate == null);
            // Notifies only on an actual change, so repeated null rates or repeated numeric rates
            // raise nothing.
            if (IsBlockadeRateTooHigh == newIsBlockadeRateTooHighState)
            {
                return;
            }

            IsBlockadeRateTooHigh = newIsBlockadeRateTooHighState;
            PropertyChanged?.Invoke(this, new(nameof(IsBlockadeRateTooHigh)));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
