/*
 * A histogram of blockade FWHM values in milliseconds, fed by a view model that implements
 * IBlockadeFwhmHistogramViewModel. Points arrive through _onDataAdded on any thread and wait in a
 * concurrent queue. Each render request then runs on the UI thread under the plot's lock. It
 * drains the queue into _data, rebuilds the histogram, adjusts the axis limits and rewrites the
 * bars in place. Resets and threshold changes are posted to the UI thread the same way. The bars
 * are created once, when the view model is attached, so that must happen before any render or
 * reset.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using ScottPlot.Avalonia;
using ScottPlot.Statistics;
using DraroBex.Styles;
using ScottPlot.Plottables;
using System.Collections.Concurrent;
using MathNet.Numerics.Statistics;
using ControlSuiteApplication.ViewModels.BlockadeFWMPlot;
using Histogram = ScottPlot.Statistics.Histogram;

namespace DraroBex.Views.UserControls;

public partial class BlockadeFwhmPlot : UserControl
{
    private readonly AvaPlot _plot;

    private Histogram _histogram;
    private BarPlot _barPlot;
    /// <summary>
    /// Headroom multiplier, used for the y limit above the tallest bin and for the minimum x range
    /// above the threshold.
    /// </summary>
    private double _plotLimitFactor = 1.25;
    private ConcurrentQueue<double> _dataQueue;
    private List<double> _data;
    private VerticalLine _thresholdLine;
    /// <summary>
    /// Set to the plot's own Sync object, so the updates here and any other code locking that
    /// object do not run at the same time.
    /// </summary>
    private readonly object _plotLock;
    
    private double _countMinLimit;
    private double _fwhmMinLimit;
    private double _countMaxLimit = 20;
    private double _fwhmInitialMaxLimit = 0.1;

    /// <summary>
    /// Current upper x limit; it is also the top edge of the histogram range.
    /// </summary>
    private double _maxFwhmMs;
    private double _validFwhmThreshold;
    private double _binSizeMs;
    private int _binCount;
    
    public BlockadeFwhmPlot()
    {
        InitializeComponent();
        _dataQueue = new ConcurrentQueue<double>();
        _data = new List<double>();
        _plot = _getPlot();
        _plotLock = _plot.Plot.Sync;
        _addContextMenu(_plot);
    }
    
    /// <summary>
    /// Observer callback invoked when data on the FWHM Histogram changes
    /// </summary>
    private void _onDataAdded(object? sender, double fwhmPoint)
    {
        // Enqueuing only, so the producer thread never touches _data or the plot; the UI thread
        // drains the queue on the next render.
        _dataQueue.Enqueue(fwhmPoint);
    }

    private void _addPoints()
    {
        bool hasChanges = false;

        // Every render rebuilds the histogram from all accumulated points, not only the new ones.
        while (_dataQueue.TryDequeue(out var value))
        {
            _data.Add(value);
            hasChanges = true;
        }

        // With no new points the previous histogram and limits are kept as they are.
        if(!hasChanges)
            return;
        
        // Values above the 99th percentile are dropped, so a few outliers cannot stretch the x
        // axis.
        var percentile = Statistics.Percentile(_data, 99);
        var filteredData = _data.Where(v => v <= percentile).ToList();
        _maxFwhmMs = filteredData.Max() ;
        
        // The range never ends below 1.25 times the threshold, so the threshold line stays
        // visible. Example: threshold 0.2 and data max 0.1 give _maxFwhmMs = 0.25.
        if (_maxFwhmMs < _validFwhmThreshold * _plotLimitFactor)
            _maxFwhmMs = _validFwhmThreshold * _plotLimitFactor;

        _binSizeMs = _maxFwhmMs / _binCount;
        _histogram = Histogram.WithBinCount(_binCount, _fwhmMinLimit, _maxFwhmMs);
        _histogram.AddRange(filteredData);
    }

    private void _updateLimits()
    {
        if (_histogram is null)
            throw new NullReferenceException("Histogram not found");

        double maxCount = _histogram.Counts.Max();

        // If every bin is empty, the y limits stay where they were.
        if (maxCount > 0)
        {
            // Example: a tallest bin of 40 gives a y range up to 50.
            _plot.Plot.Axes.SetLimitsY(_countMinLimit, maxCount * _plotLimitFactor);
        }

        _plot.Plot.Axes.SetLimitsX(_fwhmMinLimit, _maxFwhmMs);
    }

    private void _updateBars()
    {
        if (_histogram is null)
            throw new NullReferenceException("Histogram not found");

        if (_barPlot is null)
            throw new NullReferenceException("Bar Plot not found");

        int[] counts = _histogram.Counts;

        // Bars are updated in place, bounded by both lengths, so a mismatch between bar and bin
        // counts cannot index out of range.
        for (int i = 0; i < _barPlot.Bars.Count && i < counts.Length; i++)
        {
            // Centre of bin i. Example: max 0.25 and 50 bins give a size of 0.005, so bar 0 sits
            // at 0.0025 and bar 1 at 0.0075.
            _barPlot.Bars[i].Position = _maxFwhmMs * i / _binCount + _binSizeMs / 2;
            _barPlot.Bars[i].Value = counts[i];
            _barPlot.Bars[i].FillColor = PlotStyles.DataFillColor;
            _barPlot.Bars[i].LineColor = PlotStyles.BarSeparatorColor;
            _barPlot.Bars[i].LineWidth = PlotStyles.BarSeparatorWidth;
            _barPlot.Bars[i].Size = _binSizeMs;
        }
    }
    
    /// <summary>
    /// Observer callback invoked when the plot renders points
    /// </summary>
    private void _render(object? sender, EventArgs e)
    {
        // Rendering may be requested from a background thread; the work is marshalled to the UI
        // thread at render priority.
        Dispatcher.UIThread.Post(() =>
            {
                lock (_plotLock)
                {
                    _addPoints();
                    _updateLimits();
                    _updateBars();
                    _plot.Refresh();
                }
            }, 
            DispatcherPriority.Render );
    }

    private void _resetPlot()
    {
        _data.Clear();
        _dataQueue.Clear();
        _histogram?.Clear();
        
        // _addPoints moves the upper limit with the data; a reset goes back to the initial range,
        // which a render with no new points keeps.
        _maxFwhmMs = _fwhmInitialMaxLimit;
        _binSizeMs = _maxFwhmMs / _binCount;
        _plot.Plot.Axes.SetLimits(_fwhmMinLimit, _fwhmInitialMaxLimit, _countMinLimit, _countMaxLimit);
        // The bars go back over the initial range and take zero counts from the cleared histogram.
        _updateBars();
    }
    
    private void _onPointsCleared(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
            {
                lock (_plotLock)
                {
                    _resetPlot();
                    _plot.Refresh();
                }
            },
            DispatcherPriority.Render );
    }

    private void _drawThresholdLine(double threshold)
    {
        _validFwhmThreshold = threshold;
        // Only records and draws the line; the new threshold changes the x range on the next
        // render that brings new points.
        _thresholdLine = _plot.Plot.Add.VerticalLine(threshold);
        _thresholdLine.Color = PlotStyles.GuideLineColor;
        _thresholdLine.LineWidth = PlotStyles.GuideLineWidth;
        _thresholdLine.LinePattern = ScottPlot.LinePattern.Dashed;
    }
    
    /// <summary>
    /// Observer callback invoked when the user changes the FWHM threshold
    /// </summary>
    private void _onFwhmThresholdChanged(object? sender, double threshold)
    {
        Dispatcher.UIThread.Post(() =>
                {
                    lock (_plotLock)
                    {
                        // The old line is removed first, so only one threshold line is ever shown.
                        if(_thresholdLine is not null)
                            _plot.Plot.Remove(_thresholdLine);
                        
                        _drawThresholdLine(threshold);
                        _plot.Refresh();
                    }
                }, 
            DispatcherPriority.Render );
    }

    private AvaPlot _getPlot()
    {
        AvaPlot? plot = this.FindControl<AvaPlot>("FwhmPlot");
        
        if (plot is null)
            throw new NullReferenceException("FwhmPlot not found");
        
        return plot;
    }
    
    private void _addContextMenu(AvaPlot plot)
    {
        // The default menu is replaced by a single Save Image item.
        _plot.Menu?.Clear();
        AvaPlotMenu avaPlotMenu = new AvaPlotMenu(_plot);
        
        avaPlotMenu.ContextMenuItems =
        [
            new()
            {
                Label = "Save Image",
                OnInvoke = v =>
                {
                    // The timestamp has minute resolution, so two saves within the same minute
                    // propose the same file name.
                    avaPlotMenu.DefaultSaveImageFilename = "blockade_fwhm_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".png";
                    avaPlotMenu.OpenSaveImageDialog(v);
                }
            }
        ];
        
        _plot.Menu = avaPlotMenu;
        // Every other mouse and keyboard response is removed, which leaves right-click for the
        // menu and no interactive pan or zoom.
        _plot.UserInputProcessor.UserActionResponses.RemoveAll(
            (r) => r is not ScottPlot.Interactivity.UserActionResponses.SingleClickContextMenu);
    }

    /// <summary>
    /// Invoked when the DataContext is changed
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Any other DataContext leaves the plot untouched.
        if (DataContext is not IBlockadeFwhmHistogramViewModel vm)
            return;

        // The bin count has to be set before the bin size, the histogram and the bars are derived
        // from it.
        _binCount = vm.BinCount;
        _binSizeMs = _fwhmInitialMaxLimit / _binCount;
        _histogram = Histogram.WithBinCount(_binCount, _fwhmMinLimit, _fwhmInitialMaxLimit);
        _barPlot = _plot.Plot.Add.Bars(_histogram.Bins, _histogram.Counts);
        
        _plot.Plot.XLabel(vm.PlotXLabel);
        _plot.Plot.YLabel(vm.PlotYLabel);
        // _resetPlot needs _barPlot, so it must come after the bars are added.
        _resetPlot();

        _drawThresholdLine(vm.FwhmThreshold);
        // Handlers are subscribed last, so no callback runs before the histogram, bars and
        // threshold exist.
        vm.FwhmPointAdded += _onDataAdded;
        vm.ResetRequested += _onPointsCleared;
        vm.RenderRequested += _render;
        vm.FwhmThresholdChanged += _onFwhmThresholdChanged;
    }
}
