/*
 * Code-behind for a panel whose slide-up section appears when the tree has a selection and slides
 * away when it has none. Each selection change restarts a 100 ms timer, and only the timer's tick
 * compares the selection count with the _isVisible flag, so a burst of changes triggers at most
 * one slide.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace mprVisibility.UI
{
    /// <summary>Interaction logic for WorksetsControl.xaml</summary>
    public partial class WorksetsControl : UserControl, IPartControl
    {
        /// <summary>
        /// Records the last slide that was requested, not how far the animation has progressed; it
        /// is set at the start of SlideIn and SlideOut.
        /// </summary>
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;

        public WorksetsControl()
        {
            InitializeComponent();

            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            //Локализация
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Debounce example: three selection changes 40 ms apart restart the timer each time,
            // giving a single tick 100 ms after the last change.
            _selectionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _selectionTimer.Tick += SelectionTimerTick;
            _isVisible = false;
            // Starts the panel in its hidden state.
            SlideOut();
        }

        private void Tree_OnSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stop followed by Start resets the interval, pushing the tick back on every change.
            _selectionTimer.Stop();
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            // Stopped here so it ticks only once per burst.
            _selectionTimer.Stop();
            bool anySelected = Tree.SelectedItems.Count > 0;
            if (anySelected && !_isVisible)
                SlideIn();
            else if (!anySelected && _isVisible)
                SlideOut();
        }

        /// <summary>Slides the control into the main view</summary>
        public void SlideIn()
        {
            _isVisible = true;
            ShowHideContainer.Visibility = System.Windows.Visibility.Visible;
            // Forces a layout pass so ActualHeight is measured after the container becomes
            // visible; that height is the animation's start offset.
            ShowHideContainer.UpdateLayout();

            var param = (TranslateTransform)ShowHideGrid.RenderTransform;
            // Example: a grid 200 units tall moves from Y 200 to 0 over 250 ms, slowing down as it
            // arrives.
            var animation = new DoubleAnimation
            {
                From = ShowHideGrid.ActualHeight,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(250),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            };
            param.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        /// <summary>Slides the control out of the main view</summary>
        public void SlideOut()
        {
            _isVisible = false;
            var param = (TranslateTransform)ShowHideGrid.RenderTransform;
            var animation = new DoubleAnimation
            {
                From = 0,
                To = ShowHideGrid.ActualHeight,
                Duration = TimeSpan.FromMilliseconds(250),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn },
            };
            // The container is collapsed only after the slide finishes, so the panel stays drawn
            // while it moves away.
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = System.Windows.Visibility.Collapsed;
            };
            param.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
