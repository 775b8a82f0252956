using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;


namespace DraroBex.Views.UserControls;

public partial class TopBanner : UserControl
{
    // Disable partial class lints: we don't care about the constructor
    [SuppressMessage("Minor Code Smell", "S3237:Non-constructor methods with \"Set\"-like names should return \"void\"", Justification = "Need to ignore axaml generated warnings")]
    public TopBanner()
    {
        // Loads the AXAML markup; the DataContext must be a TopBannerViewModel, as the markup's
        // compiled bindings assume.
        InitializeComponent();
    }
}
