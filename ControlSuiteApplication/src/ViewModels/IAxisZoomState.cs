namespace ControlSuiteApplication.ViewModels;


/// <summary>
/// Which physical direction on the screen a zoom state relates to.
/// </summary>
public enum Axis
{
    /// <summary>
    /// Horizontal screen direction.
    /// </summary>
    X,
    /// <summary>
    /// Vertical screen direction.
    /// </summary>
    Y
}

/// <summary>
/// Describes the unitless state of an axis zoom state.
///
/// A level of 0 represents perfect zoom-out, and the underlying axis max and min should be
/// set to cover the full range of its possible contents.
///
/// A level of 100 represents perfect zoom-in, and the underlying axis max and min
/// should be set to the bounds of the smallest readable increment of currently
/// displayed textual information.
///
/// Other levels will be based on an interpolation between those two states.
/// </summary>
public interface IAxisZoomState
{
    /// <summary>
    /// Called when we should zoom in on the given axis. This call will only take affect if
    /// we are sufficiently far above the min of the level.
    ///
    /// Returns true if our zoom level was decreased by this action.
    /// </summary>
    bool ZoomIn();

    /// <summary>
    /// Called when we should zoom out on the given axis. This call will only take affect if
    /// we are sufficiently far below the max of the level.
    ///
    /// Returns true if our zoom level was increased by this action.
    /// </summary>
    bool ZoomOut();

    /// The current level of zoom we are aiming for. Will be between MinLevel and MaxLevel,
    /// and is likely to be an integer value. However, if zooming in/out on the state will not
    /// modify the level, this value may be interpolated into that location.
    double Level { get; }

    /// The minimum possible level value we could take. Will be used as a fallback
    /// in lieu of setting a predefined min.
    double MinLevel { get; }

    /// The maximum possible level value we could take. Will be used as a fallback
    /// in lieu of setting a predefined max.
    double MaxLevel { get; }
}
