/*
 * Slides the ShowHideContainer panel in when Tree has a selection and out when it has none. Each
 * selection change restarts a 100 ms DispatcherTimer, whose tick decides against _isVisible
 * whether a slide is needed. The slides animate the Y offset of ShowHideGrid's TranslateTransform
 * between its height and 0. The container becomes Visible before sliding in, and Hidden only once
 * sliding out completes. The constructor slides out, so the panel starts hidden.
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
    /// Interaction logic for LinksControl.xaml
    /// </summary>
    public partial class LinksControl : UserControl, IPartControl
    {
        /// <summary>
        /// Set as soon as a slide begins, so a second tick during a running animation does not
        /// repeat it.
        /// </summary>
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;

        public LinksControl()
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
            // No layout has run yet, so ActualHeight is 0. The 0 to 0 animation just ends and
            // hides the container.
            SlideOut();
        }

        private void Tree_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            _selectionTimer.Stop();
            // Restarting delays the check until 100 ms pass with no further selection change.
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            _selectionTimer.Stop();
            bool hasItems = Tree.SelectedItems.Count > 0;
            // Does nothing when the panel already matches the selection.
            if (hasItems && !_isVisible)
                SlideIn();
            else if (!hasItems && _isVisible)
                SlideOut();
        }

        public void SlideIn()
        {
            _isVisible = true;
            ShowHideContainer.Visibility = Visibility.Visible;
            // The height must be measured now, because it becomes the animation's From value.
            ShowHideContainer.UpdateLayout();
            var transform = (TranslateTransform)ShowHideGrid.RenderTransform;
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
            // Hiding waits for completion so the slide stays visible for its full 250 ms.
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = Visibility.Hidden;
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
