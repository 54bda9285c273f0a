/*
 * Code-behind for a WPF window in a Revit add-in that edits reinforcement data for beam groups and
 * beam intersections. The constructor stores the document that is active when the window opens and
 * subscribes to ViewActivated, so the window disables itself while another document is active.
 * Data-grid selection handlers switch the editing controls and their file and copy buttons on or
 * off, and pass the selected row to the reinforcement data controls. Previous, show and next
 * buttons move the selection by one row and then either zoom Revit's active view onto a beam or
 * call Command.ShowIntersections. The progress methods route their updates through the window's
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using elraBex.Application;
using elraBex.Models;
using elraBex.ViewModels;
using Language = ModPlusAPI.Language;

namespace elraBex.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Both delegates wrap SetValue on a progress control and are built once in the
        /// constructor, so Dispatcher.Invoke can run them.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;
        /// <summary>
        /// The document captured at construction; UiApplicationOnViewActivated compares every newly
        /// activated document with it.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// This signature matches DependencyObject.SetValue(DependencyProperty, object), which is
        /// what lets the constructor assign SetValue as a method group.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        public MainWindow()
        {
            InitializeComponent();

            Language.SetLanguageProviderForWindow(this, "BendLang");
            Language.SetLanguageProviderForWindow(this, "LangModule");

            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);

            // The beam reinforcement editor stays disabled until DgBeamsGroups_OnSelectionChanged
            // sees a selected row.
            ReinforcementDataControl.IsEnabled = false;

            // ActiveUIDocument must not be null here, or reading Document throws before the window
            // is usable.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;

            // The view model keeps the selected beams for the next "previous selection" on close.
            Closed += (_, _) => (DataContext as MainViewModel)?.OnClosedCommand.Execute(null);
        }

        public bool Collapsed { get; private set; }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // A null document or any document other than the captured one disables the whole
            // window, and returning to the original document enables it again.
            if (e.Document == null || !_doc.Equals(e.Document))
                IsEnabled = false;
            else
                IsEnabled = true;
        }

        public void SetProgressValue(double value, DispatcherPriority dispatcherPriority)
        {
            // Dispatcher.Invoke runs the setter on the window's UI thread at the given priority
            // and blocks the caller until it completes.
            Dispatcher.Invoke(_updatePbDelegate, dispatcherPriority, ProgressBar.ValueProperty, value);
        }

        public void SetProgressText(string value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePtDelegate, dispatcherPriority, TextBlock.TextProperty, value);
        }

        /// <summary>
        /// Keeps the beam reinforcement editor and its copy, save, load and save-as-default buttons
        /// in step with the selection: all are enabled only while a row is selected.
        /// </summary>
        private void DgBeamsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is DataGrid dg)
                {
                    if (dg.SelectedIndex != -1)
                    {
                        ReinforcementDataControl.IsEnabled = true;

                        BtCopyBeamsReinforcementToSelectedGroups.IsEnabled = true;

                        // The selected row object goes to the control as it is, with no cast; the
                        // control decides how to use it.
                        ReinforcementDataControl.GroupOrAdvancedBeam = dg.SelectedItem;

                        BtSaveBeamsReinforcementDataToFile.IsEnabled = true;
                        BtLoadBeamsReinforcementDataFromFile.IsEnabled = true;
                        BtSaveBeamsReinforcementDataAsDefault.IsEnabled = true;
                    }
                    else
                    {
                        ReinforcementDataControl.IsEnabled = false;

                        BtCopyBeamsReinforcementToSelectedGroups.IsEnabled = false;

                        // Setting null clears what the editor shows, so it never keeps showing
                        // data from a row that is no longer selected.
                        ReinforcementDataControl.GroupOrAdvancedBeam = null;

                        BtSaveBeamsReinforcementDataToFile.IsEnabled = false;
                        BtLoadBeamsReinforcementDataFromFile.IsEnabled = false;
                        BtSaveBeamsReinforcementDataAsDefault.IsEnabled = false;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// The three beam navigation buttons are enabled or disabled together, depending only on
        /// whether a row is selected.
        /// </summary>
        private void DgAdvancedBeamsInGroup_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dg && dg.SelectedIndex != -1)
                BtShowPreviousBeam.IsEnabled = BtShowBeam.IsEnabled = BtShowNextBeam.IsEnabled = true;
            else
                BtShowPreviousBeam.IsEnabled = BtShowBeam.IsEnabled = BtShowNextBeam.IsEnabled = false;
        }

        private void BtShowPreviousBeam_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DgAdvancedBeamsInGroup.SelectedIndex;
            // Because the index must be above zero, the first row is the lower bound: from index 3
            // the selection moves to 2, and at index 0 a click does nothing.
            if (selectedIndex != -1 && selectedIndex > 0)
            {
                DgAdvancedBeamsInGroup.SelectedIndex = selectedIndex - 1;
                DgAdvancedBeamsInGroup.ScrollIntoView(DgAdvancedBeamsInGroup.Items[selectedIndex - 1]);
                ShowSelectedAdvancedBeam();
            }
        }

        private void BtShowBeam_OnClick(object sender, RoutedEventArgs e)
        {
            ShowSelectedAdvancedBeam();
        }

        private void BtShowNextBeam_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DgAdvancedBeamsInGroup.SelectedIndex;
            // The last row is the upper bound: with 5 rows, index 3 moves to 4, and at index 4 a
            // click does nothing.
            if (selectedIndex != -1 && selectedIndex < DgAdvancedBeamsInGroup.Items.Count - 1)
            {
                DgAdvancedBeamsInGroup.SelectedIndex = selectedIndex + 1;
                DgAdvancedBeamsInGroup.ScrollIntoView(DgAdvancedBeamsInGroup.Items[selectedIndex + 1]);
                ShowSelectedAdvancedBeam();
            }
        }

        /// <summary>
        /// Selects the beam in Revit, then zooms the active view to a rectangle built from the
        /// beam's bounding box and stretched at both ends along its diagonal.
        /// </summary>
        private void ShowSelectedAdvancedBeam()
        {
            if (DgAdvancedBeamsInGroup.SelectedItem is AdvancedBeam beam)
            {
                // Passing null as the view gives the element's model bounding box rather than one
                // limited to a particular view.
                var boundingBox = beam.Beam.get_BoundingBox(null);
                var distance = boundingBox.Min.DistanceTo(boundingBox.Max);
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { beam.Beam.Id });
                // The margin grows with the diagonal length and the ScaleFactor setting; for
                // example, a 10-unit diagonal with ScaleFactor 2 gives a margin of 10 × 2 / 20 = 1
                // unit.
                var change = distance * Settings.Instance.ScaleFactor / 20;
                var direction = (boundingBox.Max - boundingBox.Min).Normalize();
                // Both corners are pushed outward along the unit diagonal by the margin, so the
                // beam is not drawn flush against the edges of the view.
                var first = boundingBox.Min - direction * change;
                var second = boundingBox.Max + direction * change;

                // Zooms the open UI view of the active view.
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                // The null-conditional call means nothing is zoomed when no open UI view matches
                // the active view's id.
                uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)?.ZoomAndCenterRectangle(first, second);
            }
        }

        private void BtShowPreviousIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DgIntersectionGroups.SelectedIndex;
            if (selectedIndex != -1 && selectedIndex > 0)
            {
                DgIntersectionGroups.SelectedIndex = selectedIndex - 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[selectedIndex - 1]);
                ShowSelectedIntersection();
            }
        }

        private void BtShowIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            ShowSelectedIntersection();
        }

        private void BtShowNextIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DgIntersectionGroups.SelectedIndex;
            if (selectedIndex != -1 && selectedIndex < DgIntersectionGroups.Items.Count - 1)
            {
                DgIntersectionGroups.SelectedIndex = selectedIndex + 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[selectedIndex + 1]);
                ShowSelectedIntersection();
            }
        }

        /// <summary>
        /// Passes only the one selected intersection to Command.ShowIntersections, which handles
        /// the display in Revit.
        /// </summary>
        private void ShowSelectedIntersection()
        {
            if (DgIntersectionGroups.SelectedItem is BeamsIntersection bi)
                Command.ShowIntersections(new List<BeamsIntersection> { bi });
        }

        /// <summary>
        /// Positions the popup horizontally from half of its child's rendered width, then closes it
        /// after 700 ms; for example, a 100-wide child gives an offset of 20 + 50 = 70.
        /// </summary>
        private async void PopupSaved_OnOpened(object sender, EventArgs e)
        {
            var popup = (Popup)sender;
            popup.HorizontalOffset = 20 + (popup.Child.RenderSize.Width / 2);
            // This handler is async void, so the delay does not block the UI thread while the
            // popup is visible.
            await Task.Delay(700);
            popup.IsOpen = false;
        }

        private void BtOpenSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click toggles the settings flyout, so the same button both opens and closes it.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void BtSelect_OnClick(object sender, RoutedEventArgs e)
        {
            PopupSelectSlabs.IsOpen = !PopupSelectSlabs.IsOpen;
        }

        private void BtClosePopupSelect_OnClick(object sender, RoutedEventArgs e)
        {
            PopupSelectSlabs.IsOpen = false;
        }

        /// <summary>
        /// Keeps the three intersection navigation buttons in step with whether
        /// DgIntersectionGroups has a selected row.
        /// </summary>
        private void DgIntersectionGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dg && dg.SelectedIndex != -1)
                BtShowPreviousIntersection.IsEnabled =
                    BtShowIntersection.IsEnabled =
                        BtShowNextIntersection.IsEnabled = true;
            else
                BtShowPreviousIntersection.IsEnabled =
                    BtShowIntersection.IsEnabled =
                        BtShowNextIntersection.IsEnabled = false;
        }

        /// <summary>
        /// Does for the intersection reinforcement editor and its buttons what
        /// DgBeamsGroups_OnSelectionChanged does for beams, though without that handler's exception
        /// box.
        /// </summary>
        private void DgIntersectionsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dg)
            {
                if (dg.SelectedIndex != -1)
                {
                    IntersectionReinforcementDataControl.IsEnabled = true;
                    // The selected row object is given to the control as IntersectionsGroup
                    // without a cast.
                    IntersectionReinforcementDataControl.IntersectionsGroup = dg.SelectedItem;

                    BtCopyIntersectionReinforcementToSelectedGroups.IsEnabled = true;

                    BtSaveIntersectionReinforcementDataToFile.IsEnabled = true;
                    BtLoadIntersectionReinforcementDataFromFile.IsEnabled = true;
                    BtSaveIntersectionReinforcementDataAsDefault.IsEnabled = true;
                }
                else
                {
                    IntersectionReinforcementDataControl.IsEnabled = false;
                    IntersectionReinforcementDataControl.IntersectionsGroup = null;

                    BtCopyIntersectionReinforcementToSelectedGroups.IsEnabled = false;

                    BtSaveIntersectionReinforcementDataToFile.IsEnabled = false;
                    BtLoadIntersectionReinforcementDataFromFile.IsEnabled = false;
                    BtSaveIntersectionReinforcementDataAsDefault.IsEnabled = false;
                }
            }
        }
    }
}
