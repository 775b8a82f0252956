using DraroBex.Controls;

namespace DraroBex.Icons;

public partial class UserSettings : Icon
{
    /// <summary>
    /// Builds the settings (sliders) icon the top banner's user-settings button shows.
    /// </summary>
    public UserSettings()
    {
        InitializeComponent();
    }
}
