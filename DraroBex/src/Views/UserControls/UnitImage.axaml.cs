using Avalonia.Controls;


namespace DraroBex.Views.UserControls
{
  /// <summary>
  /// UserControl showing the unit image with its title.
  /// </summary>
  public partial class UnitImage : UserControl
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public UnitImage()
    {
      // Loads the XAML layout, which holds the title and the unit picture.
      InitializeComponent();
    }
  }
}
