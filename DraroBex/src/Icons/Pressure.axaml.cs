/*
 * Icon control whose constructor builds its visuals from the paired Avalonia markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia;

namespace DraroBex.Icons
{
    public partial class Pressure : Controls.Icon
    {
        public Pressure()
        {
            InitializeComponent();
        }
    }
}
