/*
 * Supplies ScottPlot widths and theme-driven colors, plus an attached property that styles an
 * AvaPlot's figure once it is set to true. Each color property looks up its theme resource again
 * on every read, uses a fixed hex fallback when the resource is missing or not a color, and
 * converts the result to a ScottPlot color.
 */
using Avalonia;
using ScottPlot;
using ScottPlot.Avalonia;

namespace DraroBex.Styles;

/// <summary>
/// Central place for theme driven ScottPlot styling.
/// </summary>
public class PlotStyles
{
    public const float FrameWidth = 1.5f;
    public const float SignalLineWidth = 1.5f;
    public const float GuideLineWidth = 2;
    public const float ScatterMarkerSize = 5;
    public const float BarSeparatorWidth = 1;
    /// <summary>
    /// 115 of 255 leaves guide lines about 45% opaque, whatever alpha the theme color has.
    /// </summary>
    private const byte GuideLineAlpha = 115;

    public static readonly AttachedProperty<bool> ApplyFigureStyleProperty =
        AvaloniaProperty.RegisterAttached<PlotStyles, AvaPlot, bool>("ApplyFigureStyle");

    static PlotStyles()
    {
        // Reacts only to a change to true; setting false later does not undo the styling already
        // applied.
        ApplyFigureStyleProperty.Changed.AddClassHandler<AvaPlot>((plotControl, args) =>
        {
            if (args.NewValue is true)
            {
                ApplyFigureStyle(plotControl.Plot);
            }
        });
    }

    public static void SetApplyFigureStyle(AvaPlot element, bool value)
    {
        element.SetValue(ApplyFigureStyleProperty, value);
    }

    public static bool GetApplyFigureStyle(AvaPlot element)
    {
        return element.GetValue(ApplyFigureStyleProperty);
    }

    public static Color SignalColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaPink", "#F04B9E"));

    public static Color DataFillColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaLightBlueHighlight", "#4CA7F6"));

    public static Color PositionMarkerColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaDarkSlate", "#24404F"));

    /// <summary>
    /// The eight-digit fallback is read as #AARRGGBB, giving a grey at alpha 128.
    /// </summary>
    public static Color FrameColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaGreyFaint", "#80808080"));

    public static Color GuideLineColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaBlueGrey", "#4A6273"), GuideLineAlpha);

    public static Color GridLineColor => ToPlotColor(ApplicationResources.GetColor("BelvoniaCloudGrey", "#E4E8EB"));

    public static Color BarSeparatorColor => Colors.White;

    public static void ApplyFigureStyle(Plot plot)
    {
        // A transparent figure lets the host background show around the white data area.
        plot.FigureBackground.Color = Colors.Transparent;
        plot.DataBackground.Color = Colors.White;
        plot.Grid.MajorLineColor = GridLineColor;
        plot.Grid.MajorLineWidth = 1;
        plot.Axes.FrameWidth(FrameWidth);
        plot.Axes.FrameColor(FrameColor);
        ApplyAxisTextStyle(plot);
    }

    public static void ApplyAxisTextStyle(Plot plot)
    {
        Color axisTextColor = ToPlotColor(ApplicationResources.GetColor("BelvoniaBlueGrey", "#4A6273"));
        // The resource must be stored as a double; any other type fails the type test in
        // GetResource and 13 is used instead.
        float axisFontSize = (float)ApplicationResources.GetResource("PlotAxisFontSize", 13d);
        string axisFontFamily = ApplicationResources.GetResource("PlotAxisFontName", "Segoe UI");
        string axisTitleFontFamily = ApplicationResources.GetResource("PlotAxisTitleFontName", "Segoe UI Semibold");

        // Only the left and bottom axes are styled; the right and top axes keep their defaults.
        foreach (IAxis axis in new IAxis[] {plot.Axes.Left, plot.Axes.Bottom})
        {
            axis.TickLabelStyle.FontName = axisFontFamily;
            axis.TickLabelStyle.FontSize = axisFontSize;
            axis.TickLabelStyle.ForeColor = axisTextColor;

            axis.Label.FontName = axisTitleFontFamily;
            axis.Label.FontSize = axisFontSize;
            axis.Label.ForeColor = axisTextColor;
        }
    }

    /// <summary>
    /// Copies the RGB channels and keeps the source alpha unless alphaOverride is given.
    /// </summary>
    private static Color ToPlotColor(Avalonia.Media.Color color, byte? alphaOverride = null)
    {
        return new Color(color.R, color.G, color.B,
            alphaOverride ?? color.A);
    }
}
