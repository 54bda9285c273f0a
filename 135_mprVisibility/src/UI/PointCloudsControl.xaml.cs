/*
 * Shows the ShowHideContainer panel while Tree has selected items and hides it otherwise. Each
 * selection change restarts a 100 ms DispatcherTimer. The tick fires once after changes settle and
 * compares the selected count with _isVisible before calling SlideIn or SlideOut. Both animate the
 * Y offset of ShowHideGrid's TranslateTransform over 250 ms. SlideOut sets the container to Hidden
 * when its animation completes. The constructor calls SlideOut, so the panel starts hidden.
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
    /// Interaction logic for PointCloudsControl.xaml
    /// </summary>
    public partial class PointCloudsControl : UserControl, IPartControl
    {
        /// <summary>
        /// Updated at the start of each slide, so the tick reads the requested state rather than
        /// the animated one.
        /// </summary>
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;

        public PointCloudsControl()
        {
            // initial
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);

            // timer for delay to show or hide the panel
            _selectionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _selectionTimer.Tick += SelectionTimerTick;

            // ready
            _isVisible = false;
            // With no layout yet, ActualHeight is 0. The 0 to 0 animation completes at once and
            // hides the container.
            SlideOut();
        }

        private void Tree_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            _selectionTimer.Stop();
            // Each new selection change pushes the tick back by another 100 ms.
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            // Stopped so the timer ticks once per burst of changes.
            _selectionTimer.Stop();
            bool hasItems = Tree.SelectedItems.Count > 0;
            if (hasItems && !_isVisible)
                SlideIn();
            else if (!hasItems && _isVisible)
                SlideOut();
        }

        public void SlideIn()
        {
            _isVisible = true;
            ShowHideContainer.Visibility = Visibility.Visible;
            // Refreshes layout so the height used as From reflects the now visible grid.
            ShowHideContainer.UpdateLayout();
            var transform = (TranslateTransform)ShowHideGrid.RenderTransform;
            // From the grid's height to 0 with ease-out, for example 80 to 0, moving the grid up
            // into view.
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
            // Hiding after completion lets the slide play out before the container disappears.
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = Visibility.Hidden;
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
