using System.Windows;
using System.Windows.Controls;
using ModPlus.Xaml.Behaviors;
using ModPlusStyle.Controls;
using mprFilterSelection.Enums;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Keeps button corners flush with the split between primary and dropdown toggle.
    /// </summary>
    internal class CutButtonCornerBehavior : Behavior<Button>
    {
        /// <summary>
        /// Gets or sets which side of the button is cut by the dropdown toggle.
        /// </summary>
        public CutSide CutSide { get; set; }

        /// <inheritdoc />
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs on Loaded, after the style has set the corner radius, so the value read here is the
        /// one the style applied.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.GetValue(ControlsAssist.CornerRadiusProperty) is CornerRadius cr)
            {
                // Example: radius 4,4,4,4 with CutSide.Right becomes 4,0,0,4, keeping only the
                // left corners rounded.
                var newValue = CutSide == CutSide.Right
                    ? new CornerRadius(cr.TopLeft, 0, 0, cr.BottomLeft)
                    : new CornerRadius(0, cr.TopRight, cr.BottomRight, 0);

                AssociatedObject.SetValue(ControlsAssist.CornerRadiusProperty, newValue);
            }
        }

        /// <inheritdoc />
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
        }
    }
}
