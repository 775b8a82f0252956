using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using ControlSuiteApplication.ViewModels.BlockadeCountPlot;
using DraroBex.Styles;
using ScottPlot;
using ScottPlot.Avalonia;
using ScottPlot.Plottables;
using ScottPlot.TickGenerators;

namespace DraroBex.Views.UserControls;

public partial class BlockadeCountPlot : UserControl
{
    //per capire quantì punti fissare c'è un doppio criterio:
    //non importa avere una finestra di mille punti se già 500 servono per coprire
    //tutta l'area dello schermo di una misura da 1000 secondi. Al contrario,
    //è necessario avere punti a sufficienza da poter raccogliere i relativi dati
    //e popolare il singolo pixel fisico dell'asse x nell'area di plot.
    //Facendo la media per dare un valore solo a questi 500 punti,
    //si illude lo scienziato che non ci sia stata attività nei punti non registrati.
    //La scelta di 10000 punti è quindi dovuta al criterio arbitrario di illudere
    //lo scienziato di non perdere troppo dettaglio.

    private const int MAX_POINTS = 10000;
    private readonly AvaPlot _plot;
    private LinePlot _trendLine;
    private Scatter _signal;
    private double? _lastPlottedTime = null;
    private double? _lastPlottedCount = null ;

    // ConcurrentQueue è thread-safe
    private ConcurrentQueue<Tuple<TimeSpan, int>> _dataQueue = new ConcurrentQueue<Tuple<TimeSpan, int>>();
    //prealloco la dimensione dopo aver calcolato le mie dimensioni di interesse
    
    private readonly List<double> _timeArray = new List<double>(MAX_POINTS);
    private readonly List<double> _countArray = new List<double>(MAX_POINTS);
    
    
    private readonly object _plotLock;

    public BlockadeCountPlot()
    {
        InitializeComponent();

        _plot = this.FindControl<AvaPlot>("RatePlot") 
                ?? throw new NullReferenceException("RatePlot not found");
        // The plot's own Sync object is used as the lock, so updates here exclude ScottPlot's
        // rendering of the same plot.
        _plotLock = _plot.Plot.Sync;
        
        _plot.Menu?.Clear();
        var menu = new AvaPlotMenu(_plot);
        menu.ContextMenuItems = new List<ContextMenuItem>(1)
        {
            new()
            {
                Label = "Save Image", OnInvoke = (ScottPlot.Plot plot) =>
                {
                    // The file name is stamped when the menu item is clicked, not when the menu is
                    // built.
                    menu.DefaultSaveImageFilename = "blockade_rate_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".png";
                    menu.OpenSaveImageDialog(plot);
                }
            }
        };
        _plot.Menu = menu;
        
        // remove all user interactions except context menu
        _plot.UserInputProcessor.UserActionResponses.RemoveAll(r =>
            r is not ScottPlot.Interactivity.UserActionResponses.SingleClickContextMenu);

        
        DataContextChanged += OnDataContextChanged;
    }
    private string _customFormatter(double value_seconds)
    {    
        var ts = TimeSpan.FromSeconds(value_seconds);
        // Trailing zeros are trimmed from the milliseconds, so 0.250 s shows ".25"; whole seconds
        // get no fraction.
        string msStr = ts.Milliseconds > 0 ? $".{ts.Milliseconds:D3}".TrimEnd('0') : "";
        
        // The unit follows the axis's upper limit, so all ticks share it: from 3600 s they read
        // h:mm:ss, e.g. 3725.5 gives "1:02:05.5"; from 60 s they read m:ss, e.g. 125 gives "2:05"
        // and 20 gives "0:20".
        double axisMax_seconds = _plot.Plot.Axes.Bottom.Max;
        if (axisMax_seconds >= 3600)
        {
            // The axis label is set from inside the formatter, to the unit that every tick shares.
            _plot.Plot.XLabel("Time [h]");

            return $"{(int)ts.TotalHours}:{ts.Minutes:D2}:{ts.Seconds:D2}{msStr}";
        }
        if (axisMax_seconds >= 60)
        {
            _plot.Plot.XLabel("Time [m]");

            return $"{(int)ts.TotalMinutes}:{ts.Seconds:D2}{msStr}";
        }
        else
        {
            _plot.Plot.XLabel("Time [s]");
            
            return $"{(int)ts.TotalSeconds}{msStr}";
        }
        
        
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is IBlockadeCountPlotViewModel vm)
        {
            // The scatter is bound to the two lists themselves, so every Add or Clear on them
            // shows up at the next refresh without re-adding the plottable.
            _signal = _plot.Plot.Add.Scatter(_timeArray, _countArray);
            _signal.MarkerSize = PlotStyles.ScatterMarkerSize;
            _signal.MarkerColor = PlotStyles.DataFillColor;
            _signal.LineWidth = 0;
            
            _plot.Plot.XLabel(vm.PlotXLabel);
            _plot.Plot.YLabel(vm.PlotYLabel);
            
            _plot.Plot.Axes.SetLimits(
                // xmin
                0, 10, 
                // ymin
                0, 10);
   
           
            
            
            // Assegnazione handler per formattazione asse x
            _plot.Plot.Axes.Bottom.TickGenerator = new NumericAutomatic { LabelFormatter = _customFormatter };

            // İnitializzazione dell'oggetto della linea di tendenza
            _trendLine = new LinePlot();
            _trendLine.Start = new Coordinates(0, 0);
            _trendLine.End = new Coordinates(0, 0);
            
            // Handlers are subscribed each time a matching DataContext arrives, and a new scatter
            // is added each time; nothing here unsubscribes from a previous view model.
            vm.BlockadeAdded += OnDataAdded;
            vm.ResetRequested+= OnPointsCleared;
            vm.RenderRequested += Render;
        }
    }

    /// <summary>
    /// Callback invocato ogni volta che la ProcedureDetailView aggiunge un
    /// blocco all'elenco osservabile da questo viewmodel.
    /// </summary>
    private void OnDataAdded(object? sender, Tuple<TimeSpan, int> dataPoint)
    {
        _dataQueue.Enqueue(dataPoint);
    }

    private void Render(object? sender, TimeSpan time)
    {
        Dispatcher.UIThread.Post(() =>
        {
            lock (_plotLock)
            {

                

                // The queue is drained on the UI thread under the plot lock, so points enqueued
                // from other threads never touch the lists ScottPlot reads while drawing.
                while (_dataQueue.TryDequeue(out var newData))
                {
                    // in caso di raggiungimento dei 10000 punti facciamo un flush completo.
                    // la questione della decimazione è certamente più elegante come soluzione,
                    // però stabilire come comportarsi con l'intervallo temporale scomparso
                    //e quello fisico residuo nei 10000 punti è più complicato,
                    //senza guadagnare nessuna funzionalità spendibile al momento
                    if (_timeArray.Count == MAX_POINTS)
                    {
                        _timeArray.Clear();
                        _countArray.Clear();
                    }
                    
                    _timeArray.Add(newData.Item1.TotalSeconds);
                    _countArray.Add(newData.Item2);
                    
                    (_lastPlottedTime, _lastPlottedCount) = (_timeArray[^1], _countArray[^1]);

                }

                
                if (_lastPlottedCount!=null && _lastPlottedTime!=null 
                    && _trendLine.End!=new Coordinates(_lastPlottedTime.Value, _lastPlottedCount.Value))
                {
                    _plot.Plot.Remove(_trendLine);
                    // The guide is rebuilt from the origin to the latest point instead of moved,
                    // and only when that point has changed since the last render, so renders with
                    // no new data add nothing.
                    _trendLine = _plot.Plot.Add.Line(new Coordinates(0, 0), new Coordinates(_lastPlottedTime.Value, _lastPlottedCount.Value));
                    _trendLine.Color = PlotStyles.GuideLineColor;
                    _trendLine.LineWidth = PlotStyles.GuideLineWidth;
                    _trendLine.LinePattern = LinePattern.Dotted;

                }
                
                
                
                // Y upper limit is 10% above the latest count, e.g. count 200 gives 220; when no
                // point has arrived yet the nullable sum is null, and when the latest count is 0
                // the range collapses to 0..0.
                _plot.Plot.Axes.SetLimits(0, time.TotalSeconds, 0 , _lastPlottedCount+0.1*_lastPlottedCount);

                _plot.Refresh();
            }
        }, DispatcherPriority.Render);
    }

    private void OnPointsCleared(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            lock (_plotLock)
            {
                // Points queued before the reset are dropped so they cannot reappear after the
                // clear.
                _dataQueue.Clear();

                _timeArray.Clear();
                _countArray.Clear();
                
                _lastPlottedTime = null;
                _lastPlottedCount = null;
                
                // Clear removes every plottable, including the guide line, so the scatter is added
                // again on the same emptied lists.
                _plot.Plot.Clear();
                _signal= _plot.Plot.Add.Scatter(_timeArray, _countArray);
                _signal.MarkerSize = PlotStyles.ScatterMarkerSize;
                _signal.MarkerColor = PlotStyles.DataFillColor;
                _signal.LineWidth = 0;
                
                // İnit dell'oggetto della linea di tendenza
                _trendLine = new LinePlot();
                _trendLine.Start = new Coordinates(0, 0);
                _trendLine.End = new Coordinates(0, 0);
                
                _plot.Refresh();

            }
        }, DispatcherPriority.Render);
    }
    
}
