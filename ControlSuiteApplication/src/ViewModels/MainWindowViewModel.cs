/*
 * Root view model for the main window: it exposes the nine panel view models it receives, one per
 * screen area. It holds no logic and raises no notifications of its own. All properties are
 * get-only, so the set of panels is fixed for the lifetime of the window.
 */
using ControlSuiteApplication.ViewModels.BlockadeCountPlot;
using ControlSuiteApplication.ViewModels.BlockadeFWMPlot;
using ControlSuiteApplication.ViewModels.BlockadeMagnitudePlot;

namespace ControlSuiteApplication.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    public ITopBannerViewModel TopBannerViewModel { get; }
    public IRecordingDetailsViewModel RecordingDetailsViewModel { get; }
    public ILiveDisplayViewModel LiveDisplayViewModel { get; }
    public IBlockadeFwhmHistogramViewModel BlockadeFwhmHistogramViewModel { get; }
    public IBlockadeMagnitudePlotViewModel BlockadeMagnitudePlotViewModel { get; }
    public IDeviceControlsViewModel DeviceControlsViewModel { get;  }
    public IBlockadeDetailsViewModel BlockadeDetailsViewModel { get; }
    public IBlockadeCountPlotViewModel BlockadeCountPlotViewModel { get; }
    public IBlockadeRateWarningViewModel BlockadeRateWarningViewModel { get; }

    /// <summary>
    /// Each argument is stored as given, with no null check, so the container that builds this
    /// class must supply every panel.
    /// </summary>
    public MainWindowViewModel(
        ITopBannerViewModel topBannerViewModel,
        IRecordingDetailsViewModel recordingDetailsViewModel,
        ILiveDisplayViewModel liveDisplayViewModel,
        IBlockadeFwhmHistogramViewModel blockadeFwhmHistogramViewModel,
        IBlockadeMagnitudePlotViewModel blockadeMagnitudePlotViewModel,
        IDeviceControlsViewModel deviceControlsViewModel,
        IBlockadeDetailsViewModel blockadeDetailsViewModel,
        IBlockadeCountPlotViewModel blockadeCountPlotViewModel,
        IBlockadeRateWarningViewModel blockadeRateWarningViewModel)
    {
        TopBannerViewModel = topBannerViewModel;
        RecordingDetailsViewModel = recordingDetailsViewModel;
        LiveDisplayViewModel = liveDisplayViewModel;
        BlockadeFwhmHistogramViewModel = blockadeFwhmHistogramViewModel;
        BlockadeMagnitudePlotViewModel = blockadeMagnitudePlotViewModel;
        DeviceControlsViewModel = deviceControlsViewModel;
        BlockadeDetailsViewModel = blockadeDetailsViewModel;
        BlockadeCountPlotViewModel = blockadeCountPlotViewModel;
        BlockadeRateWarningViewModel = blockadeRateWarningViewModel;
    }
}
