/*
 * Base control that icon views derive from, giving them one styled Fill brush to bind their shapes
 * to.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DraroBex.Styles;

namespace DraroBex.Controls
{
    public class Icon : UserControl
    {
        /// <summary>
        /// The default brush is looked up once, when this static field registers the property.
        /// </summary>
        public static readonly StyledProperty<IBrush> FillProperty =
            AvaloniaProperty.Register<Icon, IBrush>(nameof(Fill), ApplicationResources.GetBrush("BelvoniaDarkBlueGrey", "#040D13"));

        public IBrush Fill
        {
            get => GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }
    }
}
