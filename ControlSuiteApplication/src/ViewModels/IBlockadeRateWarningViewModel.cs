/*
 * Exposes whether the blockade rate is too high and the warning text to show.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public interface IBlockadeRateWarningViewModel : INotifyPropertyChanged
    {
        bool IsBlockadeRateTooHigh { get; }
        string WarningText { get; }
    }
}
