/*
 * Avalonia user control whose constructor loads its paired markup layout.
 */
using Avalonia.Controls;

namespace DraroBex.Views.UserControls
{
    public partial class BlockadeDetails : UserControl
    {
        public BlockadeDetails()
        {
            InitializeComponent(true);
        }
    }
}
