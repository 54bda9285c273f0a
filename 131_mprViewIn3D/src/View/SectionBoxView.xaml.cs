/*
 * Code-behind for the section box window: sets the localized title and lets the mouse wheel step
 * sliders.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mprViewIn3D.View
{
    /// <summary>
    /// Interaction logic for SectionBoxView.xaml
    /// </summary>
    public partial class SectionBoxView
    {
        /// <summary>Initializes a new instance of the <see cref="SectionBoxView"/> class.</summary>
        public SectionBoxView()
        {
            InitializeComponent();
            Title = Language.GetItem("h1");
        }

        private void Slider_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Disabled sliders and zero-delta wheel events are ignored.
            if (sender is not Slider slider || !slider.IsEnabled || e.Delta == 0)
                return;

            var isCtrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            // Scrolling up increases the value and scrolling down decreases it; holding Ctrl uses
            // the large change. For example, Ctrl with scroll down runs DecreaseLarge.
            var command = e.Delta > 0
                ? isCtrlPressed ? Slider.IncreaseLarge : Slider.IncreaseSmall
                : isCtrlPressed ? Slider.DecreaseLarge : Slider.DecreaseSmall;

            command.Execute(null, slider);

            // Marking the event handled stops it bubbling to parent controls, such as a
            // ScrollViewer.
            e.Handled = true;
        }
    }
}
