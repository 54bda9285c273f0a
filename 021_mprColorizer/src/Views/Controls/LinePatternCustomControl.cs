/*
 * A lookless WPF control that carries one LinePatternElementWrapper in the LinePattern property,
 * registered as attached. All of its appearance comes from a style looked up by this type.
 */
using System.Windows;
using System.Windows.Controls;
using mprColorizer.Models;

namespace mprColorizer.Views.Controls
{
    public class LinePatternCustomControl : Control
    {
        public static readonly DependencyProperty LinePatternProperty =
            DependencyProperty.RegisterAttached(
                "LinePattern", typeof(LinePatternElementWrapper), typeof(LinePatternCustomControl),
                new UIPropertyMetadata(null));

        static LinePatternCustomControl()
        {
            // WPF looks up this control's default style by its own type, not by Control's, so its
            // template must come from a style keyed to LinePatternCustomControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinePatternCustomControl),
                new FrameworkPropertyMetadata(typeof(LinePatternCustomControl)));
        }

        public LinePatternElementWrapper LinePattern
        {
            get => (LinePatternElementWrapper)GetValue(LinePatternProperty);
            set => SetValue(LinePatternProperty, value);
        }
    }
}
