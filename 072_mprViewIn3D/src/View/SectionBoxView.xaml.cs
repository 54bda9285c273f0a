/*
 * Window code-behind that sets the localized title and lets the mouse wheel step any enabled
 * slider. The wheel takes a small step by default and a large step while Ctrl is held.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mprViewIn3D.View
{
    /// <summary>
    /// Логика взаимодействия для SeactionBoxView.xaml
    /// </summary>
    public partial class SectionBoxView
    {
        /// <inheritdoc />
        public SectionBoxView()
        {
            InitializeComponent();

            Title = Language.GetItem("h1");
        }
        
        #region Прокрутка колёсиком мыши

        private void Slider_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Только для доступного слайдера
            if (sender is not Slider { IsEnabled: true } slider || e.Delta == 0)
                return;

            // С нажатым Ctrl - крупный шаг (LargeChange)
            var isLarge = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            // A positive Delta, the wheel rolled away from the user, increases the value; a
            // negative one decreases it.
            RoutedCommand command;
            if (e.Delta > 0)
                command = isLarge ? Slider.IncreaseLarge : Slider.IncreaseSmall;
            else
                command = isLarge ? Slider.DecreaseLarge : Slider.DecreaseSmall;
            // The slider's own routed commands apply SmallChange or LargeChange and keep the value
            // within its range.
            command.Execute(null, slider);

            // Marking the event handled stops an enclosing scroll container from also scrolling.
            e.Handled = true;
        }
        #endregion
    }
}
