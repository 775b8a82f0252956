using Avalonia;
using Avalonia.Media;

namespace DraroBex.Styles;

/// <summary>
/// Small helpers for reading the app's theme resources.
/// </summary>
internal static class ApplicationResources
{
    /// <summary>
    /// Reads a color resource from the current Avalonia application theme.
    /// If the application is not loaded yet, returns a fallback color.
    /// </summary>
    public static Color GetColor(string resourceKey, string fallbackHex)
    {
        // The fallback is parsed on every call, even when the resource exists, so an invalid hex
        // string throws regardless.
        return GetResource(resourceKey, Color.Parse(fallbackHex));
    }

    /// <summary>
    /// Reads a brush resource from the current Avalonia application theme.
    /// If the application is not loaded yet, returns a solid brush created from the fallback color.
    /// </summary>
    public static IBrush GetBrush(string resourceKey, string fallbackHex)
    {
        var color = GetColor(resourceKey, fallbackHex);

        // A new brush is created on each call, so changing its color does not affect the theme
        // resource.
        return new SolidColorBrush(color);
    }

    public static T GetResource<T>(string resourceKey, T fallback)
    {
        // The fallback is used when there is no application, the key is missing, or the resource
        // is of another type, such as a brush under a color key.
        if (Application.Current?.TryGetResource(resourceKey, null, out var resource) == true &&
            resource is T typedResource)
        {
            return typedResource;
        }

        return fallback;
    }
}
