/*
 * Squares off one side of a button's rounded corners so buttons can sit edge to edge. On each
 * Loaded event it reads ControlsAssist.CornerRadius and zeroes the two corners on the CutSide
 * side. CutSide.Right keeps only the left corners, and any other value keeps only the right
 * corners.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlus.Xaml.Behaviors;
using ModPlusStyle.Controls;
using mprFilterSelection.Enums;

namespace mprFilterSelection.UI;

internal class CutButtonCornerBehavior : Behavior<Button>
{
    public CutSide CutSide { get; set; }
    
    protected override void OnAttached()
    {
        AssociatedObject.Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (AssociatedObject.GetValue(ControlsAssist.CornerRadiusProperty) is CornerRadius radius)
        {
            // For example, a uniform radius of 4 with CutSide.Right becomes (4, 0, 0, 4);
            // otherwise it becomes (0, 4, 4, 0).
            var cr = CutSide == CutSide.Right
                ? new CornerRadius(radius.TopLeft, 0, 0, radius.BottomLeft)
                : new CornerRadius(0, radius.TopRight, radius.BottomRight, 0);
            
            AssociatedObject.SetValue(ControlsAssist.CornerRadiusProperty, cr);
        }
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnLoaded;
    }
}
