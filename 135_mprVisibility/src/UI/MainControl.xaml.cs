/*
 * Slides a panel in or out depending on whether the Revit selection contains any element with a
 * valid category, and hides or unhides those elements on a set of views. Each SelectionMonitor
 * event rebuilds _selectedElementIds and restarts a 100 ms DispatcherTimer. The timer tick
 * compares the set's count with _isVisible and animates ShowHideGrid's TranslateTransform. The two
 * buttons pass ShowHideOnViews through RenbeRiaEvent.Run and SafeExecute.Execute. ShowHideOnViews
 * applies the current set to every view from ViewUtils.GetViewsForMultipleVisibilityChange inside
 * one transaction. Theme changes re-apply the style to Resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Models;
using mprVisibility.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprVisibility.UI
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        private bool _isVisible;
        private readonly DispatcherTimer _selectionTimer;
        /// <summary>
        /// Replaced on each selection event. The timer is started only after the set is assigned,
        /// so the tick never reads null.
        /// </summary>
        private ISet<ElementId> _selectedElementIds;
        /// <summary>
        /// Static, so AddToLog needs no instance. While it is null, AddToLog does nothing.
        /// </summary>
        private static TextBox _logTextBox;

        public MainControl()
        {
            // initial
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            ModPlus.ThemeChanged += ModPlusOnThemeChanged;

            _selectionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _selectionTimer.Tick += SelectionTimerTick;

            // ready
            _isVisible = false;
            // Before layout ActualHeight is 0, so this 0 to 0 animation only hides the container,
            // leaving the panel hidden.
            SlideOut();

            // The handler restarts _selectionTimer, which already exists at this point.
            ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        public static void AddToLog(string msg, bool clear = false)
        {
            if (_logTextBox is null)
                return;

            // With clear set, msg replaces the whole log. Otherwise msg goes on a new line, with
            // no leading newline when the log is empty. For example, "a" followed by AddToLog("b")
            // gives "a", a newline, then "b".
            var log = clear ? string.Empty : _logTextBox.Text;
            if (string.IsNullOrEmpty(log))
                log = msg;
            else
                log += Environment.NewLine + msg;

            _logTextBox.Text = log;
        }
        
        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            _selectedElementIds = new HashSet<ElementId>();
            foreach (var id in e.SelectedElementIds)
            {
                var element = e.Document.GetElement(id);
                var category = element.Category;
                // Keeps only ids of elements whose category exists and is not Invalid. Selecting
                // three elements, one without a category, leaves two ids.
                if (category != null && category.CategoryType != CategoryType.Invalid)
                {
                    _selectedElementIds.Add(id);
                }
            }

            _selectionTimer.Stop();
            // Restarting delays the panel update until 100 ms after the last selection event.
            _selectionTimer.Start();
        }

        private void SelectionTimerTick(object sender, EventArgs e)
        {
            _selectionTimer.Stop();

            // An empty set, such as a selection of only uncategorized elements, slides the panel
            // out if it is shown.
            bool hasItems = _selectedElementIds.Count > 0;
            if (hasItems && !_isVisible)
                SlideIn();
            else if (!hasItems && _isVisible)
                SlideOut();
        }

        private void SlideIn()
        {
            _isVisible = true;
            ShowHideContainer.Visibility = Visibility.Visible;
            // Forces a layout pass so ActualHeight is current before it is used as the start
            // offset.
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

        private void SlideOut()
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
            // The container is hidden only after the 250 ms slide has finished.
            animation.Completed += (_, _) =>
            {
                ShowHideContainer.Visibility = Visibility.Hidden;
            };

            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        private void HideElementsOnViews_OnClick(object sender, RoutedEventArgs e)
        {
            // The hide path calls ShowHideOnViews with show set to false.
            RenbeRiaEvent.Run(() => SafeExecute.Execute(() => ShowHideOnViews(false)));
        }

        private void ShowElementsOnViews_OnClick(object sender, RoutedEventArgs e)
        {
            RenbeRiaEvent.Run(() => SafeExecute.Execute(() => ShowHideOnViews(true)));
        }

        private void ShowHideOnViews(bool show)
        {
            // Returns before any transaction is opened when there are no ids or no target views.
            if (_selectedElementIds == null || _selectedElementIds.Count == 0)
                return;

            var viewIds = ViewUtils.GetViewsForMultipleVisibilityChange();
            if (viewIds == null || viewIds.Count == 0)
                return;

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // The transaction name is language item t7 when showing and t6 when hiding. One
            // transaction covers every view.
            using var t = new Transaction(doc, ModPlusAPI.Language.GetItem(show ? "t7" : "t6"));
            t.Start();
            foreach (var viewId in viewIds)
            {
                // Each id from ViewUtils is cast to View, and the same id set is hidden or
                // unhidden on every view.
                var view = (View)doc.GetElement(viewId);
                if (show)
                    view.UnhideElements(_selectedElementIds);
                else
                    view.HideElements(_selectedElementIds);
            }

            t.Commit();
        }

        private void ModPlusOnThemeChanged(object sender, EventArgs e)
        {
            // Re-applies the style so the resources follow the new theme.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
    }
}
