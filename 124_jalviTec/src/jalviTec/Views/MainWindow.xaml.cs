/*
 * Hosts the code-behind for a Revit reinforcement window with tabs for walls, wall intersections,
 * openings and plate joints. The wall data control is built once the window has first rendered.
 * The other three tab controls are built the first time their tab is selected. The grid selection
 * handlers turn those controls and their buttons on or off and pass them the selected item. The
 * previous, show and next buttons step through a grid and ask Revit to zoom to or select the
 * matching elements. Progress updates go through the window's Dispatcher so that long-running code
 * can report into the progress bar and text.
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
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using jalviTec.Application;
using jalviTec.Models;
using jalviTec.Views.Controls;
using ModPlusAPI.Windows;
using Reinforcement.Common.Utils;
using DataGrid = System.Windows.Controls.DataGrid;
using Point = System.Windows.Point;
using Settings = jalviTec.Application.Settings;

namespace jalviTec.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The document that was active when the window opened. UiApplicationOnViewActivated
        /// compares each newly activated view's document with it to decide whether the window stays
        /// usable.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// Bound in the constructor to ProgressBar.SetValue and invoked through the Dispatcher by
        /// SetProgressValue.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        /// <summary>
        /// Bound in the constructor to ProgressText.SetValue and invoked through the Dispatcher by
        /// SetProgressText.
        /// </summary>
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        /// <summary>
        /// Its signature matches DependencyObject.SetValue(DependencyProperty, object), so the
        /// progress bar's SetValue method group can be assigned to it directly.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Built in MainWindow_OnContentRendered, not in the constructor, and starts disabled until
        /// a wall group row is selected.
        /// </summary>
        private WallReinforcementDataControl _wallReinforcementDataControl;
        /// <summary>
        /// Stays null until tab index 1 is first selected, so the intersection grid handler needs
        /// that tab to have been shown.
        /// </summary>
        private IntersectionReinforcementDataControl _intersectionReinforcementDataControl;
        /// <summary>
        /// Stays null until tab index 2 is first selected.
        /// </summary>
        private OpeningReinforcementDataControl _openingReinforcementDataControl;
        /// <summary>
        /// Stays null until tab index 3 is first selected; both plate grid handlers use it.
        /// </summary>
        private PlateJointsReinforcementDataControl _plateJointsReinforcementDataControl;

        public MainWindow()
        {
            InitializeComponent();
            // Two language providers are registered for the same window, so its localized strings
            // can come from either module.
            ModPlusAPI.Language.SetLanguageProviderForWindow(this, "BendLang");
            ModPlusAPI.Language.SetLanguageProviderForWindow(this, "LangModule");
            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;

            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

            // Fills the minimum-size combo with 32 values in steps of 50, from 49 (i = 0) up to 49
            // + 50 * 31 = 1599.
            var openingStepSizes = new List<int>();
            for (var i = 0; i < 32; i++)
            {
                openingStepSizes.Add(49 + (50 * i));
            }

            CbOpeningsGroupMinSize.ItemsSource = openingStepSizes;

            // The document is captured once here, so the window stays tied to this document even
            // if the user later switches to another one.
            _doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            // Subscribing here lets the window react whenever the user activates a view in any
            // open document.
            RenbeRia.ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;

            // The view model keeps the selected walls for the next "previous selection" on close.
            Closed += (_, _) => (DataContext as jalviTec.ViewModels.MainViewModel)?.OnClosedCommand.Execute(null);
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Turns the whole window off when the activated view has no document or belongs to a
            // different one. It turns back on when a view of the captured document is activated
            // again.
            if (e.Document is null || !_doc.Equals(e.Document))
                IsEnabled = false;
            else
                IsEnabled = true;
        }

        public bool Collapsed { get; private set; }

        /// <summary>
        /// Dispatcher.Invoke runs the SetValue delegate on the window's thread at the given
        /// priority and blocks until it has run. This lets code on another thread, or inside a long
        /// loop, update the bar.
        /// </summary>
        public void SetProgressValue(double value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePbDelegate, dispatcherPriority, ProgressBar.ValueProperty, value);
        }

        /// <summary>
        /// Works like SetProgressValue but sets TextBlock.TextProperty on ProgressText, so the
        /// caller must pass the text as a string.
        /// </summary>
        public void SetProgressText(string value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePtDelegate, dispatcherPriority, System.Windows.Controls.TextBlock.TextProperty, value);
        }

        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            // ContentRendered fires after the first render, which is when the wall tab control is
            // created. DgWallsGroups_OnSelectionChanged uses it without a null check.
            _wallReinforcementDataControl = new WallReinforcementDataControl { IsEnabled = false };
            SvWallReinforcementDataControl.Content = _wallReinforcementDataControl;
        }

        /// <summary>
        /// Builds each tab's data control lazily, at most once, the first time that tab index is
        /// selected. Index 0 is not handled here because its control comes from
        /// MainWindow_OnContentRendered. Every new control starts disabled until a row in its tab's
        /// grid is selected.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TcReinforcementSettings.SelectedIndex == 1 && _intersectionReinforcementDataControl is null)
            {
                _intersectionReinforcementDataControl = new IntersectionReinforcementDataControl { IsEnabled = false };
                SvWallsIntersectionReinforcementDataControl.Content = _intersectionReinforcementDataControl;
            }
            else if (TcReinforcementSettings.SelectedIndex == 2 && _openingReinforcementDataControl is null)
            {
                _openingReinforcementDataControl = new OpeningReinforcementDataControl { IsEnabled = false };
                SvOpeningReinforcementDataControl.Content = _openingReinforcementDataControl;
            }
            else if (TcReinforcementSettings.SelectedIndex == 3 && _plateJointsReinforcementDataControl is null)
            {
                _plateJointsReinforcementDataControl = new PlateJointsReinforcementDataControl { IsEnabled = false };
                SvPlateJointsReinforcementDataControl.Content = _plateJointsReinforcementDataControl;
            }
        }

        /// <summary>
        /// With a selected row, enables the wall data control, hands it the selected group or wall,
        /// and enables the copy, save, load and save-as-default buttons. Clearing the selection
        /// (index -1) reverses every one of these steps and clears the control's item.
        /// </summary>
        private void DgWallsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    _wallReinforcementDataControl.IsEnabled = true;

                    BtCopyWallsReinforcementToSelectedGroups.IsEnabled = true;

                    _wallReinforcementDataControl.GroupOrAdvancedWall = dataGrid.SelectedItem;

                    BtSaveWallsReinforcementDataToFile.IsEnabled = true;
                    BtLoadWallsReinforcementDataFromFile.IsEnabled = true;
                    BtSaveWallReinforcementDataAsDefault.IsEnabled = true;
                }
                else
                {
                    _wallReinforcementDataControl.IsEnabled = false;

                    BtCopyWallsReinforcementToSelectedGroups.IsEnabled = false;

                    _wallReinforcementDataControl.GroupOrAdvancedWall = null;

                    BtSaveWallsReinforcementDataToFile.IsEnabled = false;
                    BtLoadWallsReinforcementDataFromFile.IsEnabled = false;
                    BtSaveWallReinforcementDataAsDefault.IsEnabled = false;
                }
            }
        }

        private void BtOpenSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Flips the flyout between open and closed, so the same button both opens and closes
            // the settings panel.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void DgAdvancedWallsInGroup_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                // The three navigation buttons share one enabled state, which follows whether the
                // grid has a selected row.
                BtShowPreviousWall.IsEnabled = BtShowWall.IsEnabled = BtShowNextWall.IsEnabled = true;
            }
            else
            {
                BtShowPreviousWall.IsEnabled = BtShowWall.IsEnabled = BtShowNextWall.IsEnabled = false;
            }
        }

        private void DgIntersectionGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousIntersection.IsEnabled = BtShowIntersection.IsEnabled = BtShowNextIntersection.IsEnabled = true;
            }
            else
            {
                BtShowPreviousIntersection.IsEnabled = BtShowIntersection.IsEnabled = BtShowNextIntersection.IsEnabled = false;
            }
        }

        private void DgOpeningsInGroup_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousOpening.IsEnabled = BtShowOpening.IsEnabled = BtShowNextOpening.IsEnabled = true;
            }
            else
            {
                BtShowPreviousOpening.IsEnabled = BtShowOpening.IsEnabled = BtShowNextOpening.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same pattern as the wall groups handler but for the intersection tab. It dereferences
        /// _intersectionReinforcementDataControl, which exists only after tab index 1 has been
        /// shown.
        /// </summary>
        private void DgIntersectionsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    _intersectionReinforcementDataControl.IsEnabled = true;

                    _intersectionReinforcementDataControl.IntersectionsGroup = dataGrid.SelectedItem;

                    BtCopyIntersectionReinforcementToSelectedGroups.IsEnabled = true;

                    BtSaveIntersectionReinforcementDataToFile.IsEnabled = true;
                    BtLoadIntersectionReinforcementDataFromFile.IsEnabled = true;
                    BtSaveIntersectionReinforcementDataAsDefault.IsEnabled = true;
                }
                else
                {
                    _intersectionReinforcementDataControl.IsEnabled = false;

                    _intersectionReinforcementDataControl.IntersectionsGroup = null;

                    BtCopyIntersectionReinforcementToSelectedGroups.IsEnabled = false;

                    BtSaveIntersectionReinforcementDataToFile.IsEnabled = false;
                    BtLoadIntersectionReinforcementDataFromFile.IsEnabled = false;
                    BtSaveIntersectionReinforcementDataAsDefault.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Drives the opening tab's data control and buttons from the grid selection. It passes the
        /// selected row as either a group or a single opening.
        /// </summary>
        private void DgOpeningsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    _openingReinforcementDataControl.IsEnabled = true;

                    _openingReinforcementDataControl.GroupOrOpening = dataGrid.SelectedItem;

                    BtCopyOpeningReinforcementToSelectedGroups.IsEnabled = true;

                    BtSaveOpeningsReinforcementDataToFile.IsEnabled = true;
                    BtLoadOpeningsReinforcementDataFromFile.IsEnabled = true;
                    BtSaveWallOpeningReinforcementDataAsDefault.IsEnabled = true;
                }
                else
                {
                    _openingReinforcementDataControl.IsEnabled = false;

                    _openingReinforcementDataControl.GroupOrOpening = null;

                    BtCopyOpeningReinforcementToSelectedGroups.IsEnabled = false;

                    BtSaveOpeningsReinforcementDataToFile.IsEnabled = false;
                    BtLoadOpeningsReinforcementDataFromFile.IsEnabled = false;
                    BtSaveWallOpeningReinforcementDataAsDefault.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Only turns the plate joints control on or off. That control's data comes from
        /// DgSelectedAdvancedPlates_OnSelectionChanged instead.
        /// </summary>
        private void DgWallGroupsByFoundationPlate_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    _plateJointsReinforcementDataControl.IsEnabled = true;
                }
                else
                {
                    _plateJointsReinforcementDataControl.IsEnabled = false;
                }
            }
        }

        #region Advanced walls

        private void BtShowPreviousWall_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgAdvancedWallsInGroup.SelectedIndex;
            // Stops at the first row. For example, at index 0 nothing happens, and at index 3 the
            // selection moves to 2. Changing SelectedIndex also raises the grid's
            // selection-changed handler.
            if (ind != -1 && ind > 0)
            {
                DgAdvancedWallsInGroup.SelectedIndex = ind - 1;
                // Scrolling brings the new row into view in case it was off screen, before the
                // wall is shown in Revit.
                DgAdvancedWallsInGroup.ScrollIntoView(DgAdvancedWallsInGroup.Items[ind - 1]);
                ShowSelectedAdvancedWall();
            }
        }

        private void BtShowWall_OnClick(object sender, RoutedEventArgs e)
        {
            ShowSelectedAdvancedWall();
        }

        private void BtShowNextWall_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgAdvancedWallsInGroup.SelectedIndex;
            // Stops at the last row. With 5 rows, index 4 fails 4 < 4, so nothing happens, while
            // index 3 moves to 4.
            if (ind != -1 && ind < DgAdvancedWallsInGroup.Items.Count - 1)
            {
                DgAdvancedWallsInGroup.SelectedIndex = ind + 1;
                DgAdvancedWallsInGroup.ScrollIntoView(DgAdvancedWallsInGroup.Items[ind + 1]);
                ShowSelectedAdvancedWall();
            }
        }

        private void ShowSelectedAdvancedWall()
        {
            // The pattern match skips rows that are not AdvancedWall objects and skips an empty
            // selection.
            if (DgAdvancedWallsInGroup.SelectedItem is AdvancedWall wall)
                Command.ShowWall(wall);
        }

        #endregion

        #region Walls intersections

        private void BtShowPreviousIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgIntersectionGroups.SelectedIndex;
            // Same bounds check as the wall navigation. A -1 index (no selection) and index 0 both
            // leave the grid unchanged.
            if (ind != -1 && ind > 0)
            {
                DgIntersectionGroups.SelectedIndex = ind - 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[ind - 1]);
                ShowSelectedIntersection();
            }
        }

        private void BtShowIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            ShowSelectedIntersection();
        }

        private void BtShowNextIntersection_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgIntersectionGroups.SelectedIndex;
            if (ind != -1 && ind < DgIntersectionGroups.Items.Count - 1)
            {
                DgIntersectionGroups.SelectedIndex = ind + 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[ind + 1]);
                ShowSelectedIntersection();
            }
        }

        private void ShowSelectedIntersection()
        {
            // Command.ShowIntersections takes a list, so the single selected intersection is
            // wrapped in a one-element list.
            if (DgIntersectionGroups.SelectedItem is WallsIntersection intersection)
                Command.ShowIntersections(new List<WallsIntersection>(1) { intersection });
        }

        #endregion

        #region Openings

        private void BtShowPreviousOpening_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgOpeningsInGroup.SelectedIndex;
            // Returns early when no row is selected, so that neither direction can act on a -1
            // index.
            if (ind == -1)
                return;
            if (ind > 0)
            {
                DgOpeningsInGroup.SelectedIndex = ind - 1;
                // Scrolls to DgOpeningsInGroup.SelectedIndex after it has been set to ind - 1,
                // which is the row just selected.
                DgOpeningsInGroup.ScrollIntoView(DgOpeningsInGroup.Items[DgOpeningsInGroup.SelectedIndex]);
                ShowWallOpening();
            }
        }

        private void BtShowOpening_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWallOpening();
        }

        private void BtShowNextOpening_OnClick(object sender, RoutedEventArgs e)
        {
            var ind = DgOpeningsInGroup.SelectedIndex;
            if (ind == -1)
                return;
            if (ind < DgOpeningsInGroup.Items.Count - 1)
            {
                DgOpeningsInGroup.SelectedIndex = ind + 1;
                DgOpeningsInGroup.ScrollIntoView(DgOpeningsInGroup.Items[DgOpeningsInGroup.SelectedIndex]);
                ShowWallOpening();
            }
        }

        private void ShowWallOpening()
        {
            // The Revit API calls in this method are placed in a delegate passed to
            // RenbeRia.RenbeRiaEvent.Run and are not made directly in the click handler.
            var dgContext = DgOpeningsInGroup.SelectedItem;
            if (dgContext is AdvancedOpening wallOpening)
            {
                RenbeRia.RenbeRiaEvent.Run(() =>
                {
                    // Each curve of the projected bounding box is tessellated into points, and the
                    // centre of all those points becomes the zoom target.
                    var points = wallOpening.BoundingBoxProjectedOnWallPlane.SelectMany(c => c.Tessellate())
                        .ToList();
                    var centerPoint = GeomUtils.GetCenterPoint(points);
                    var sf = Settings.Instance.ScaleFactor;
                    // The zoom box is a cube of half-size ScaleFactor around that centre. For
                    // example, a centre of (10, 5, 0) with ScaleFactor 2 gives corners (8, 3, -2)
                    // and (12, 7, 2). Only the open UI view of the active view is zoomed.
                    var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
                    uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)?.ZoomAndCenterRectangle(
                        new XYZ(
                            centerPoint.X - sf,
                            centerPoint.Y - sf,
                            centerPoint.Z - sf),
                        new XYZ(
                            centerPoint.X + sf,
                            centerPoint.Y + sf,
                            centerPoint.Z + sf));

                    // Selection changes only when the opening has at least one non-null element.
                    // Null entries are filtered out before their Ids are collected.
                    if (wallOpening.Elements != null && wallOpening.Elements.Count(e => e != null) > 0)
                    {
                        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
                            wallOpening.Elements
                                .Where(e => e != null).Select(e => e.Id).ToList());
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the middle-size choices from 64 steps (49 up to 3199), keeping only values
        /// strictly greater than Settings.Instance.OpeningsGroupMinSize. It reads the minimum from
        /// Settings, not from this combo's own item.
        /// </summary>
        private void CbOpeningsGroupMinSize_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the previous middle size before ItemsSource is replaced, because replacing
            // the source resets the selection.
            var oldValue = -1;
            if (CbOpeningsGroupMiddleSize.SelectedIndex != -1)
                oldValue = (int)CbOpeningsGroupMiddleSize.SelectedItem;

            var openingStepSizes = new List<int>();
            for (var i = 0; i < 64; i++)
            {
                var size = 49 + (50 * i);
                if (size > Settings.Instance.OpeningsGroupMinSize)
                    openingStepSizes.Add(size);
            }

            CbOpeningsGroupMiddleSize.ItemsSource = openingStepSizes;
            // Keeps the old middle size when it is still offered, and otherwise falls back to the
            // first choice. For example, with a minimum of 199 the list starts at 249, so an old
            // value of 149 is dropped and 249 gets selected.
            if (oldValue != -1 && openingStepSizes.Contains(oldValue))
                CbOpeningsGroupMiddleSize.SelectedIndex = openingStepSizes.IndexOf(oldValue);
            else
                CbOpeningsGroupMiddleSize.SelectedIndex = 0;
        }

        /// <summary>
        /// Points the plate joints control's DataContext at the selected plate's ReinforcementData,
        /// so edits go to that plate. It also enables the file, copy, default and show buttons.
        /// With no plate row selected, the DataContext is cleared and all of these are disabled.
        /// </summary>
        private void DgSelectedAdvancedPlates_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdvancedPlate currentAdvancedPlate = null;
            if (sender is DataGrid dataGrid)
                currentAdvancedPlate = dataGrid.SelectedItem as AdvancedPlate;
            if (currentAdvancedPlate is not null)
            {
                _plateJointsReinforcementDataControl.DataContext = currentAdvancedPlate.ReinforcementData;
                _plateJointsReinforcementDataControl.IsEnabled = true;

                BtSavePlateReinforcementDataToFile.IsEnabled = true;
                BtLoadPlateReinforcementDataFromFile.IsEnabled = true;

                BtCopyPlateReinforcementToSelectedPlates.IsEnabled = true;

                BtSavePlateJointsReinforcementDataAsDefault.IsEnabled = true;

                BtShowSlab.IsEnabled = true;
                BtShowSlabWalls.IsEnabled = true;
            }
            else
            {
                _plateJointsReinforcementDataControl.DataContext = null;
                _plateJointsReinforcementDataControl.IsEnabled = false;

                BtSavePlateReinforcementDataToFile.IsEnabled = false;
                BtLoadPlateReinforcementDataFromFile.IsEnabled = false;

                BtCopyPlateReinforcementToSelectedPlates.IsEnabled = false;

                BtSavePlateJointsReinforcementDataAsDefault.IsEnabled = false;

                BtShowSlab.IsEnabled = false;
                BtShowSlabWalls.IsEnabled = false;
            }
        }

        private void BtGroupAdvancedWalls_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the plate selection runs DgSelectedAdvancedPlates_OnSelectionChanged's
            // empty branch, which detaches and disables the plate controls before the walls are
            // regrouped.
            DgSelectedAdvancedPlates.SelectedIndex = -1;
        }

        private async void PopupSaved_OnOpened(object sender, EventArgs e)
        {
            var popup = (Popup)sender;
            // Moves the popup right by 20 plus half of its rendered child width.
            popup.HorizontalOffset = 20 + (popup.Child.RenderSize.Width / 2);
            // After the 700 ms wait the method continues on the UI thread, where it closes the
            // popup. The popup therefore shows as a brief notice.
            await Task.Delay(700);
            popup.IsOpen = false;
        }

        #region Plates

        private void BtShowSlab_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected or the selected row is not an AdvancedPlate.
            if (DgSelectedAdvancedPlates.SelectedItem is AdvancedPlate plate)
            {
                Command.ShowFloor(plate);
            }
        }

        private void BtShowSlabWalls_OnClick(object sender, RoutedEventArgs e)
        {
            var slabItem = DgSelectedAdvancedPlates.SelectedItem;
            if (slabItem is AdvancedPlate slab)
            {
                // The Revit selection and view calls are queued through RenbeRia.RenbeRiaEvent.Run
                // and wrapped in ModPlusAPI.SafeExecute.Execute.
                RenbeRia.RenbeRiaEvent.Run(() => ModPlusAPI.SafeExecute.Execute(() =>
                {
                    // Collects the Ids of the walls in JointAdvancedWalls. The same list is then
                    // used to select those walls and to show them in the active document.
                    var ids = slab.JointAdvancedWalls.Select(w => w.Wall.Id)
                        .ToList();
                    RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
                    RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ShowElements(ids);
                }));
            }
        }

        #endregion
    }
}
