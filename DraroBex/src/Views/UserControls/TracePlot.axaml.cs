/*
 * Draws a live trace from the trace view model's plot buffers in a ScottPlot control and redraws
 * it on a timer. When a trace view model arrives as DataContext, the control adds a SignalXY over
 * the time and data buffers and a vertical position marker, subscribes to the buffer-resize and
 * axis-rescale events, and starts the timer. Each timer tick and each event posts its plot work to
 * the UI thread and holds the plot's Sync object while it runs. The signal is cut off at the
 * samples written so far, and the marker follows the buffer's current index.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using ControlSuiteApplication.ViewModels;
using DraroBex.Styles;
using ScottPlot;
using ScottPlot.Avalonia;
using ScottPlot.Plottables;
using ScottPlot.TickGenerators;
using System;
using System.Collections.Generic;
using System.Timers;

namespace DraroBex.Views.UserControls
{
  public partial class TracePlot : UserControl
  {

    /// <summary>
    /// Each tick posts one refresh, so at 10 ms there are up to about 100 refreshes per second when
    /// the UI thread keeps up.
    /// </summary>
    private const int REFRESH_INTERVAL_MS = 10;


    private readonly AvaPlot _plot;
    private SignalXY _signal;
    private VerticalLine _vLine;


    /// <summary>
    /// Elapsed fires on a thread-pool thread, so every handler it drives must hand its work to the
    /// UI thread.
    /// </summary>
    private readonly System.Timers.Timer _updateTimer;
    /// <summary>
    /// This is set from the plot's own Sync object, so locking it keeps plottable and axis changes
    /// from interleaving with other work that locks the plot.
    /// </summary>
    private readonly object _plotLock;


    /// <summary>
    /// This stays null until a matching DataContext arrives, and the timer is only started after it
    /// is set.
    /// </summary>
    private ITracePlotViewModel _tracePlotViewModel;

    /// <summary>
    /// Formats bottom-axis ticks and also switches the X label to match the chosen unit, which
    /// follows the axis's upper limit so that all ticks share it. For example, 3725.5 s gives
    /// "1:02:05.5" and the label "Time [h]".
    /// </summary>
    private string _customFormatter(double value_seconds)
    {

      TimeSpan time = TimeSpan.FromSeconds(value_seconds);
      // Milliseconds are printed with three digits and trailing zeros are trimmed, so 500 ms
      // becomes ".5", 50 ms ".05" and 0 ms prints nothing.
      string milliseconds = time.Milliseconds > 0 ? $".{time.Milliseconds:D3}".TrimEnd('0') : "";
    
      double axisMax_seconds = _plot.Plot.Axes.Bottom.Max;
      if (axisMax_seconds >= 3600)
      {
        _plot.Plot.XLabel("Time [h]");
        // The hours come from TotalHours, so they don't wrap at a day: 90000 s gives "25:00:00".
        return $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}{milliseconds}";
      }
      else if (axisMax_seconds >= 60)
      {
        _plot.Plot.XLabel("Time [m]");
        return $"{(int)time.TotalMinutes}:{time.Seconds:D2}{milliseconds}";
      }
      else
      {
        _plot.Plot.XLabel("Time [s]");
        return $"{(int)time.TotalSeconds}{milliseconds}";
      }
    }

    private void _resetZoom()
    {

      _tracePlotViewModel.ZoomManager.ResetZoom();
    }

    public TracePlot()
    {

      InitializeComponent();
    

      // The null-forgiving operator assumes the XAML declares a control named "Plot".
      _plot = this.FindControl<AvaPlot>("Plot")!;
    

      _plotLock = _plot.Plot.Sync;
    

      _plot.Plot.XLabel("Time [s]");
      _plot.Plot.YLabel("Current [nA]");
      _plot.Plot.Axes.SetLimitsX(0, 10);
    

      _plot.Menu?.Clear();
      var menu = new AvaPlotMenu(_plot);
      menu.ContextMenuItems = new List<ContextMenuItem>
            {
                 new ContextMenuItem {Label = "Save Image", OnInvoke = plot => {
                 // The filename is built when the item is clicked, so it carries the time of the
                 // save rather than the time the control was created.
                 menu.DefaultSaveImageFilename = "trace_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".png";

                 menu.OpenSaveImageDialog(plot);
               }},
               new ContextMenuItem {Label = "Reset Zoom", OnInvoke = plot => {
                 _resetZoom();
               }}
      };
            
      _plot.Menu = menu;
    

      // Every default mouse response except the right-click menu is removed, so dragging and
      // scrolling cannot move the axes; only this code and the menu's reset change the limits.
      _plot.UserInputProcessor.UserActionResponses.RemoveAll(r => r is not ScottPlot.Interactivity.UserActionResponses.SingleClickContextMenu);
      _plot.Plot.Axes.Bottom.TickGenerator = new NumericAutomatic()
      {
        LabelFormatter = _customFormatter
      };


      this.DataContextChanged += OnDataContextChanged;


      _updateTimer = new System.Timers.Timer(REFRESH_INTERVAL_MS);
      // The timer is not started here, because UpdatePlot needs the view model that
      // OnDataContextChanged supplies.
      _updateTimer.Elapsed += UpdatePlot;
    }

    private void OnDataContextChanged(object sender, EventArgs e)
    {

      if (DataContext is ITracePlotViewModel tracePlotViewModel)
      {

        _tracePlotViewModel = tracePlotViewModel;


        _signal = CreateSignal(_tracePlotViewModel.PlotBuffer.TimeBuffer, _tracePlotViewModel.PlotBuffer.DataBuffer);
        _vLine = _plot.Plot.Add.VerticalLine(x: 0, width: 2);
        _vLine.LineWidth = 1.5f;
        _vLine.Color = PlotStyles.PositionMarkerColor;


        _tracePlotViewModel.PlotBufferResized += OnTracePlotBufferResized;
        _tracePlotViewModel.YAxisRescaleRequired += OnYAxisRescaleRequired;
        _tracePlotViewModel.XAxisRescaleRequired += OnXAxisRescaleRequired;


        // The limits are applied once at once instead of waiting for the first rescale events.
        OnYAxisRescaleRequired(this, _tracePlotViewModel.CurrentBaselineEstimate);
        OnXAxisRescaleRequired(this, EventArgs.Empty);


        _updateTimer.Start();
      }
    }

    /// <summary>
    /// The refresh timer runs only while the control is in a visual tree: a removed control stops
    /// posting refreshes, and one attached again with its trace view model starts them again.
    /// </summary>
    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
      base.OnAttachedToVisualTree(e);
      if (_tracePlotViewModel is not null)
        _updateTimer.Start();
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
      base.OnDetachedFromVisualTree(e);
      _updateTimer.Stop();
    }

    private SignalXY CreateSignal(float[] timeBuffer, float[] dataBuffer)
    {

      // SignalXY keeps the given arrays, so samples written into them later appear on the next
      // refresh.
      var signal = _plot.Plot.Add.SignalXY(timeBuffer, dataBuffer);
      signal.Data.XOffset = _tracePlotViewModel.PlotBuffer.TimeOffset;
      signal.Color = PlotStyles.SignalColor;
      signal.LineWidth = PlotStyles.SignalLineWidth;
      // A signal that was just created is clamped straight away, so the unwritten tail of a fresh
      // buffer is never drawn.
      _clampSignalToWrittenSamples(signal);
      return signal;
    }

    private void _clampSignalToWrittenSamples(SignalXY signal)
    {
      int writtenSampleCount = _tracePlotViewModel.PlotBuffer.WrittenSampleCount;
      signal.IsVisible = writtenSampleCount > 0;
      // With 250 samples written, MaximumIndex is 249. With none written, the signal is hidden and
      // the index stays at 0 rather than −1.
      signal.Data.MaximumIndex = Math.Max(writtenSampleCount - 1, 0);
    }

    private void UpdatePlot(object? sender, EventArgs e)
    {
      Dispatcher.UIThread.Post(() =>
      {
        lock (_plotLock)
        {

          _signal.Data.XOffset = _tracePlotViewModel.PlotBuffer.TimeOffset;
          _clampSignalToWrittenSamples(_signal);

          // Until tracking settles, the Y range follows the baseline on every tick, centred with
          // YZoom as half its height: a baseline of 100 with YZoom 20 gives 80–120. A zero
          // baseline is taken as no estimate, and the limits are left alone.
          if (!_tracePlotViewModel.TraceTrackingManager.IsSettled)
          {

            double baselineEstimate = _tracePlotViewModel.CurrentBaselineEstimate;
        

            if (baselineEstimate != 0)
            {
              _plot.Plot.Axes.SetLimitsY(baselineEstimate - _tracePlotViewModel.ZoomManager.YZoom,
                                            baselineEstimate + _tracePlotViewModel.ZoomManager.YZoom);
            }

          }
          _plot.Refresh();
    

          // The marker uses the same TimeOffset as the signal so that it lines up with the sample
          // at CurrentIndex.
          _vLine.X = _tracePlotViewModel.PlotBuffer.TimeBuffer[_tracePlotViewModel.PlotBuffer.CurrentIndex] + _tracePlotViewModel.PlotBuffer.TimeOffset;
        }
      });
    }

    private void OnTracePlotBufferResized(object? sender, EventArgs e)
    {
      Dispatcher.UIThread.Post(() =>
      {
        lock (_plotLock)
        {

          // After a resize the buffers are new arrays, so the old signal, which holds the old
          // arrays, is removed and a new one is built; the marker is kept.
          _plot.Plot.Remove(_signal);


          _signal = CreateSignal(_tracePlotViewModel.PlotBuffer.TimeBuffer, _tracePlotViewModel.PlotBuffer.DataBuffer);


          _plot.Refresh();
        }
      }, DispatcherPriority.Render);
    }

    private void OnYAxisRescaleRequired(object? sender, double baseline)
    {
      Dispatcher.UIThread.Post(() =>
      {
        lock (_plotLock)
        {

          _plot.Plot.Axes.SetLimitsY(baseline - _tracePlotViewModel.ZoomManager.YZoom, baseline + _tracePlotViewModel.ZoomManager.YZoom);
          _plot.Refresh();
        }
      }, DispatcherPriority.Render);
    }

    private void OnXAxisRescaleRequired(object? sender, EventArgs e)
    {
      Dispatcher.UIThread.Post(() =>
      {
        lock (_plotLock)
        {

          double offset = _tracePlotViewModel.PlotBuffer.TimeOffset;

          // The X range spans the whole buffer: an offset of 30 with times from 0 to 10 gives
          // 30–40.
          _plot.Plot.Axes.SetLimitsX(offset + _tracePlotViewModel.PlotBuffer.TimeBuffer[0],
                                     offset + _tracePlotViewModel.PlotBuffer.TimeBuffer[_tracePlotViewModel.PlotBuffer.TimeBuffer.Length - 1]);
          _plot.Refresh();
        }
      }, DispatcherPriority.Render);
    }
  }
}
