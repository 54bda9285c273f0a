/*
 * A WPF control whose panel slides up into view while the tree has selected items and slides down
 * once none remain. Each selection change restarts a 100 ms DispatcherTimer, so a burst of changes
 * leads to one check. On that tick the selection count is compared with _isVisible, and SlideIn or
 * SlideOut runs only when the two disagree. Each slide animates the Y offset of the grid's
 * TranslateTransform over 250 ms.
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
    /// Interaction logic for CadLinksControl.xaml
    /// </summary>
    public partial class CadLinksControl : UserControl, IPartControl
    {
        /// <summary>
        /// Records the target state at the start of each slide, not when its animation finishes.
        /// </summary>
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;

        public CadLinksControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);

            // timer for delay to show or hide the panel
            _selectionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _selectionTimer.Tick += SelectionTimerTick;

            // The panel starts hidden; SlideOut hides the container once its animation completes.
            _isVisible = false;
            SlideOut();
        }

        private void Tree_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Stop followed by Start restarts the interval, so the tick comes 100 ms after the
            // last change.
            _selectionTimer.Stop();
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            // Stopped first, so the timer fires once per burst instead of every 100 ms.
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
            // UpdateLayout makes ActualHeight current before it is used as the starting offset.
            ShowHideContainer.UpdateLayout();
            var transform = (TranslateTransform)ShowHideGrid.RenderTransform;
            // Moves from one panel height below its place up to offset 0, easing out.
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
            // The container is hidden only after the slide ends, so the panel stays visible while
            // it moves.
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = Visibility.Hidden;
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
