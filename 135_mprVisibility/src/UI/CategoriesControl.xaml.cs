/*
 * Shows or hides the ShowHideContainer panel depending on whether Tree has any selected items.
 * Each selection change restarts a 100 ms DispatcherTimer, and only the timer tick compares the
 * selection with _isVisible and calls SlideIn or SlideOut, so a burst of changes causes at most
 * one slide. Both slides animate the Y offset of ShowHideGrid's TranslateTransform. SlideOut hides
 * the container only after its animation completes. The constructor calls SlideOut, so the panel
 * starts hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ModPlusAPI.Windows.Helpers;

namespace mprVisibility.UI
{
    /// <summary>
    /// Interaction logic for CategoriesControl.xaml
    /// </summary>
    public partial class CategoriesControl : UserControl, IPartControl
    {
        /// <summary>
        /// Holds the state that the last slide asked for. It is set at the start of each slide, not
        /// when the animation ends, so the tick never starts the same slide twice.
        /// </summary>
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;

        public CategoriesControl()
        {
            // initial
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // timer for delay to show or hide the panel
            _selectionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _selectionTimer.Tick += SelectionTimerTick;

            // ready
            _isVisible = false;
            // Before the first layout pass ActualHeight is 0, so this animates from 0 to 0. Its
            // Completed handler then hides the container.
            SlideOut();
        }

        private void Tree_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            _selectionTimer.Stop();
            // Stopping and restarting resets the interval, so the tick fires 100 ms after the last
            // of several quick selection changes.
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            // Stopped first so the tick runs once and does not repeat every 100 ms.
            _selectionTimer.Stop();
            bool hasItems = Tree.SelectedItems.Count > 0;
            // Acts only on a change of state. Going from 2 to 3 selected items while the panel is
            // visible does nothing.
            if (hasItems && !_isVisible)
                SlideIn();
            else if (!hasItems && _isVisible)
                SlideOut();
        }

        public void SlideIn()
        {
            _isVisible = true;
            ShowHideContainer.Visibility = Visibility.Visible;
            // Forces a layout pass so ShowHideGrid.ActualHeight is current before it is read as
            // the start offset.
            ShowHideContainer.UpdateLayout();
            var transform = (TranslateTransform)ShowHideGrid.RenderTransform;
            // Starts the grid shifted down by its own height and eases it up into place, for
            // example from Y 120 to 0 over 250 ms.
            var animation = new DoubleAnimation
            {
                From = ShowHideGrid.ActualHeight,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(250),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        public void SlideOut()
        {
            _isVisible = false;
            var transform = (TranslateTransform)ShowHideGrid.RenderTransform;
            var animation = new DoubleAnimation
            {
                From = 0,
                To = ShowHideGrid.ActualHeight,
                Duration = TimeSpan.FromMilliseconds(250),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = Visibility.Hidden;
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
