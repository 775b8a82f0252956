/*
 * Draws a live histogram of blockade magnitudes with ScottPlot inside an Avalonia control. When
 * the DataContext becomes the view model, the control reads the limits and bin count, builds the
 * histogram and bars, and subscribes to the point, reset and render events. Points can arrive on
 * any thread and wait in a concurrent queue. A render request posts work to the UI thread; under
 * the plot's lock, that work drains the queue, rebuilds the histogram from the values kept after
 * the percentile cut, sets the axes and redraws the bars.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ControlSuiteApplication.ViewModels.BlockadeMagnitudePlot;
using ScottPlot;
using ScottPlot.Plottables;
using ScottPlot.Statistics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ScottPlot.Avalonia;
using DraroBex.Styles;


namespace DraroBex.Views.UserControls;

public partial class BlockadeMagnitudePlot : UserControl
{
    private Histogram? _histogram;
    private BarPlot? _barPlot;

    /// <summary>
    /// Filled by _onDataAdded from whatever thread raises the event, and emptied only inside the
    /// UI-thread lock in _addPoints.
    /// </summary>
    private ConcurrentQueue<double> _dataQueue;
    /// <summary>
    /// Every point since the last reset; the histogram is rebuilt from all of them on each render.
    /// </summary>
    private List<double> _data;

    private Object _plotLock;

    private double _plotLimitFactor;

    private double _countMinLimit;
    private double _countMaxLimit;
    private double _magnitudeMinLimit;
    private double _magnitudeMaxLimit;
    /// <summary>
    /// Kept so that _resetPlot can restore the upper limit after _addPoints has moved it.
    /// </summary>
    private double _magnitudeInitialMaxLimit;
    private double _binSize;
    private int _binCount;

    public BlockadeMagnitudePlot()
    {
        InitializeComponent();

        _dataQueue = new ConcurrentQueue<double>();
        _data = new List<double>();

        // Using the plot's own Sync object keeps bar and axis changes from running while ScottPlot
        // draws.
        _plotLock = MagnitudePlot.Plot.Sync;

        Loaded += (s, e) =>
        {
            _addContextMenu();
            _resetPlot();
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if(DataContext is IBlockadeMagnitudePlotViewModel vm)
        {
            _plotLimitFactor = vm.PlotLimitFactor;
            _countMinLimit = vm.MinimumBlockadeCount;
            _countMaxLimit = vm.MaximumBlockadeCount;
            _magnitudeMinLimit = vm.MinimumBlockadeMagnitude;
            _magnitudeMaxLimit = _magnitudeInitialMaxLimit = vm.MaximumBlockadeMagnitude;
            _binCount = vm.BinCount;
            // Bin width is measured from zero. For example, a maximum of 10 with 5 bins gives a
            // width of 2.
            _binSize = _magnitudeMaxLimit / _binCount;

            _histogram = Histogram.WithBinCount(_binCount, _magnitudeMinLimit, _magnitudeMaxLimit);
            _barPlot = MagnitudePlot.Plot.Add.Bars(_histogram.Bins, _histogram.Counts);
            MagnitudePlot.Plot.XLabel(vm.PlotXLabel);
            MagnitudePlot.Plot.YLabel(vm.PlotYLabel);
            _resetPlot();
            vm.BlockadeMagnitudePointAdded += _onDataAdded;
            vm.ResetRequested += _onPointsCleared;
            vm.RenderRequested += _render;
        }
    }

    private void _onDataAdded(Object? sender, double blockadeMagnitudePoint)
    {
        _dataQueue.Enqueue(blockadeMagnitudePoint);
    }

    private void _addPoints()
    {
        bool foundData = false;
        while (_dataQueue.TryDequeue(out double blockadeMagnitudePoint))
        {
            _data.Add(blockadeMagnitudePoint);
            foundData = true;
        }

        // If nothing new was queued, the histogram and limits from the last render stay as they
        // are.
        if (!foundData) { return; }

        // Filter Data Points greater than the 99th Percentile to remove overflow/outliers
        double percentile = MathNet.Numerics.Statistics.Statistics.Percentile(_data, 99);
        List<double> filtered = _data.Where(v => v <= percentile).ToList();
        // The upper magnitude limit follows the largest kept value, so the bins stretch or shrink
        // with the data.
        _magnitudeMaxLimit = filtered.Max();
        _binSize = _magnitudeMaxLimit / _binCount;

        _histogram = Histogram.WithBinCount(_binCount, _magnitudeMinLimit, _magnitudeMaxLimit);
        _histogram.AddRange(filtered);
    }

    private void _updateLimits()
    {
        if (_histogram == null) { throw new NullReferenceException("Histogram not found"); }

        var max = _histogram.Counts.Max();
        // An all-zero histogram leaves the Y range unchanged rather than collapsing it to zero
        // height.
        if (max > 0)
        {
            // Adds headroom above the tallest bar. For example, a count of 40 with a factor of 1.2
            // gives an upper limit of 48.
            MagnitudePlot.Plot.Axes.SetLimitsY(_countMinLimit, max * _plotLimitFactor);
        }

        MagnitudePlot.Plot.Axes.SetLimitsX(_magnitudeMinLimit, _magnitudeMaxLimit);
    }

    private void _updateBars()
    {
        if (_histogram == null) { throw new NullReferenceException("Histogram not found"); }
        if (_barPlot == null) { throw new NullReferenceException("Bar Plot not found"); }

        var counts = _histogram.Counts;
        // Stops at the shorter of the bar list and the count array, so a length mismatch cannot
        // index past either.
        for (int i = 0; i < _barPlot.Bars.Count && i < counts.Length; i++)
        {
            // Centres bar i in its bin. With a maximum of 10 and 5 bins, bar 0 sits at 1 and bar 1
            // at 3.
            _barPlot.Bars[i].Position = _magnitudeMaxLimit * i / _binCount + _binSize / 2;
            _barPlot.Bars[i].Value = counts[i];
            _barPlot.Bars[i].FillColor = PlotStyles.DataFillColor;
            _barPlot.Bars[i].LineColor = PlotStyles.BarSeparatorColor;
            _barPlot.Bars[i].LineWidth = PlotStyles.BarSeparatorWidth;
            _barPlot.Bars[i].Size = _binSize;
        }
    }

    private void _render(Object? sender, EventArgs e)
    {
        // Event handlers may run off the UI thread, so all plot work is posted to the UI thread at
        // render priority.
        Dispatcher.UIThread.Post(() =>
        {
            lock (_plotLock)
            {
                _addPoints();
                _updateLimits();
                _updateBars();

                MagnitudePlot.Refresh();
            }
        }, DispatcherPriority.Render);
    }

    private void _onPointsCleared(Object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            lock (_plotLock)
            {
                _resetPlot();
                MagnitudePlot.Refresh();
            }
        }, DispatcherPriority.Render);
    }

    private void _addContextMenu()
    {
        MagnitudePlot.Menu?.Clear();
        var menu = new AvaPlotMenu(MagnitudePlot);
        menu.ContextMenuItems = new()
        {
            new ContextMenuItem()
            {
                Label = "Save Image",
                OnInvoke = (plot) =>
                {
                    // The file name carries the time to the minute, so two saves within one minute
                    // propose the same name.
                    menu.DefaultSaveImageFilename = "blockade_magnitude_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".png";
                    menu.OpenSaveImageDialog(plot);
                }
            }
        };

        MagnitudePlot.Menu = menu;

        // Every default response except the single-click context menu is removed, so mouse input
        // no longer pans or zooms the axes.
        MagnitudePlot.UserInputProcessor.UserActionResponses.RemoveAll(r => r is not ScottPlot.Interactivity.UserActionResponses.SingleClickContextMenu);
    }


    private void _resetPlot()
    {
        _data.Clear();
        _dataQueue.Clear();
        // The histogram is cleared rather than replaced, so the existing bars are redrawn with
        // zero counts.
        _histogram?.Clear();

        // _addPoints moves the upper limit with the data; a reset goes back to the initial range.
        _magnitudeMaxLimit = _magnitudeInitialMaxLimit;
        _binSize = _magnitudeMaxLimit / _binCount;
        MagnitudePlot.Plot.Axes.SetLimits(_magnitudeMinLimit, _magnitudeMaxLimit, _countMinLimit, _countMaxLimit);
        _updateBars();
    }
}
