/*
 * Code-behind for a WPF window that edits reinforcement settings for a Revit document, with tabs
 * for walls, wall intersections, openings and plate joints. The wall settings control is built
 * after first render, and the other three are built the first time their tab is selected. DataGrid
 * selection handlers pass the selected group, opening or plate to the matching control and enable
 * or disable its buttons together. Previous/show/next buttons move through the grid rows and show
 * or select the element in the active Revit view. Progress methods marshal updates onto the
 * window's dispatcher, and the window disables itself whenever the activated view belongs to a
 * document other than the one captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusStyle.Controls;
using Reinforcement.Common.Utils;
using jalviTec.Application;
using jalviTec.Models;
using jalviTec.Views.Controls;

namespace jalviTec.Views
{
    public partial class MainWindow
    {
        /// <summary>
        /// Active document captured once in the constructor; the view-activation handler compares
        /// every activated view's document against it.
        /// </summary>
        private readonly Document _doc;

        public MainWindow()
        {
            InitializeComponent();
            
            // Two language providers are registered on the same window, so localized strings can
            // come from either the "BendLang" or the "LangModule" set.
            Language.SetLanguageProviderForWindow(this, "BendLang");
            Language.SetLanguageProviderForWindow(this, "LangModule");

            // The progress bar's and progress text block's SetValue methods are cached as
            // delegates so SetProgressValue and SetProgressText can hand them to Dispatcher.Invoke
            // without building a new delegate on each call.
            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;

            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);

            // Builds 32 sizes with step 50: i = 0 gives 49, i = 1 gives 99, and i = 31 gives 49 +
            // 1550 = 1599.
            var possibleOpeningGroupSizes = new List<int>();

            for (int i = 0; i < 32; i++)
            {
                possibleOpeningGroupSizes.Add(49 + 50 * i);
            }

            CbOpeningsGroupMinSize.ItemsSource = possibleOpeningGroupSizes;
            // The document is read before the ViewActivated subscription, so _doc is set by the
            // time the handler can run.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Disables the whole window when the activated view has no document or belongs to
            // another document. It re-enables the window as soon as a view of the captured
            // document is activated again.
            if (e.Document is null || !_doc.Equals(e.Document))
                IsEnabled = false;
            else
                IsEnabled = true;
        }

        public bool Collapsed { get; private set; }

        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        /// <summary>
        /// Dispatcher.Invoke runs the cached delegate synchronously on the window's dispatcher
        /// thread at the given priority, so a caller on another thread can update the bar. The call
        /// waits until the new value has been set.
        /// </summary>
        public void SetProgressValue(double value, System.Windows.Threading.DispatcherPriority
            dispatcherPriority)
        {
            Dispatcher.Invoke(
                _updatePbDelegate,
                dispatcherPriority,
                System.Windows.Controls.Primitives.RangeBase.ValueProperty,
                value);
        }

        /// <summary>
        /// Same pattern as SetProgressValue, but it writes TextBlock.TextProperty through the
        /// progress text's cached SetValue delegate.
        /// </summary>
        public void SetProgressText(string value, System.Windows.Threading.DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(
                _updatePtDelegate,
                dispatcherPriority,
                System.Windows.Controls.TextBlock.TextProperty,
                value);
        }

        /// <summary>
        /// Both delegate types match the signature of DependencyObject.SetValue(DependencyProperty,
        /// object), which is what lets the SetValue method groups be assigned to them.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
            System.Windows.DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(
            System.Windows.DependencyProperty dp, object value);

        /// <summary>
        /// The wall control is created in MainWindow_OnContentRendered, and the other three are
        /// created the first time their tab is selected. Each starts disabled until a row in its
        /// grid is selected. The grid handlers that use these fields depend on that creation having
        /// happened first.
        /// </summary>
        private WallReinforcementDataControl _wallReinforcementDataControl;
        private IntersectionReinforcementDataControl _intersectionReinforcementDataControl;
        private OpeningReinforcementDataControl _openingReinforcementDataControl;
        private PlateJointsReinforcementDataControl _plateJointsReinforcementDataControl;

        /// <summary>
        /// The wall control is built after the window content has rendered, not in the constructor,
        /// and is placed in its scroll viewer's content.
        /// </summary>
        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            // Wall
            _wallReinforcementDataControl = new WallReinforcementDataControl
            {
                IsEnabled = false
            };
            SvWallReinforcementDataControl.Content = _wallReinforcementDataControl;
        }

        private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Tab indices map 1 to intersections, 2 to openings and 3 to plate joints. The null
            // checks mean each control is created only once, and later visits to the same tab
            // reuse it.
            if (TcReinforcementSettings.SelectedIndex == 1 && _intersectionReinforcementDataControl is null)
            {
                // Intersection
                _intersectionReinforcementDataControl = new IntersectionReinforcementDataControl
                {
                    IsEnabled = false
                };
                SvWallsIntersectionReinforcementDataControl.Content = _intersectionReinforcementDataControl;
            }
            else if (TcReinforcementSettings.SelectedIndex == 2 && _openingReinforcementDataControl is null)
            {
                // Opening
                _openingReinforcementDataControl = new OpeningReinforcementDataControl
                {
                    IsEnabled = false
                };
                SvOpeningReinforcementDataControl.Content = _openingReinforcementDataControl;
            }
            else if (TcReinforcementSettings.SelectedIndex == 3 && _plateJointsReinforcementDataControl is null)
            {
                // Плиты
                _plateJointsReinforcementDataControl = new PlateJointsReinforcementDataControl
                {
                    IsEnabled = false
                };
                SvPlateJointsReinforcementDataControl.Content = _plateJointsReinforcementDataControl;
            }
        }

        /// <summary>
        /// Selecting a wall group or wall passes the row object to the wall control and enables the
        /// copy, save, load and save-as-default buttons. When the selection is cleared (index -1),
        /// the control gets null and all of them are disabled, so the buttons never act on a stale
        /// item.
        /// </summary>
        private void DgWallsGroups_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
            {
                // SelectedIndex is -1 when nothing is selected, including after the grid's items
                // are replaced or cleared.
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

        /// <summary>
        /// Toggles the settings flyout: a click opens it when closed and closes it when open.
        /// </summary>
        private void BtOpenSettings_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void DgAdvancedWallsInGroup_OnSelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The three navigation buttons are enabled or disabled together. Each button's handler
            // still re-checks the index, because the first and last rows have no previous or next
            // row.
            if (sender is System.Windows.Controls.DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousWall.IsEnabled = BtShowWall.IsEnabled = BtShowNextWall.IsEnabled = true;
            }
            else
            {
                BtShowPreviousWall.IsEnabled = BtShowWall.IsEnabled = BtShowNextWall.IsEnabled = false;
            }
        }

        private void DgIntersectionGroups_OnSelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousIntersection.IsEnabled = BtShowIntersection.IsEnabled =
                    BtShowNextIntersection.IsEnabled = true;
            }
            else
            {
                BtShowPreviousIntersection.IsEnabled = BtShowIntersection.IsEnabled =
                    BtShowNextIntersection.IsEnabled = false;
            }
        }

        private void DgOpeningsInGroup_OnSelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousOpening.IsEnabled = BtShowOpening.IsEnabled = BtShowNextOpening.IsEnabled = true;
            }
            else
            {
                BtShowPreviousOpening.IsEnabled = BtShowOpening.IsEnabled = BtShowNextOpening.IsEnabled = false;
            }
        }

        /// <summary>
        /// Works like the wall group handler, but the selected item goes to IntersectionsGroup. The
        /// field is assigned only after tab index 1 has been selected in TcReinforcementSettings.
        /// </summary>
        private void DgIntersectionsGroups_OnSelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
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
        /// The selected row goes to GroupOrOpening, and the four opening buttons follow the
        /// selection state. The control exists only after tab index 2 has been selected.
        /// </summary>
        private void DgOpeningsGroups_OnSelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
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
        /// Only the control's enabled state follows this grid. The plate data itself is bound in
        /// DgSelectedAdvancedPlates_OnSelectionChanged.
        /// </summary>
        private void DgWallGroupsByFoundationPlate_OnSelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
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

        /// <summary>
        /// At the first row (index 0) or with no selection, nothing happens. Otherwise the row
        /// above is selected, scrolled into view and shown in Revit.
        /// </summary>
        private void BtShowPreviousWall_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgAdvancedWallsInGroup.SelectedIndex;
            if (index != -1 && index > 0)
            {
                DgAdvancedWallsInGroup.SelectedIndex = index - 1;
                DgAdvancedWallsInGroup.ScrollIntoView(DgAdvancedWallsInGroup.Items[index - 1]);
                ShowSelectedAdvancedWall();
            }
        }

        private void BtShowWall_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowSelectedAdvancedWall();
        }

        /// <summary>
        /// With 5 rows and index 4 (the last), 4 &lt; 4 is false and nothing happens. At index 2,
        /// row 3 is selected, scrolled into view and shown.
        /// </summary>
        private void BtShowNextWall_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgAdvancedWallsInGroup.SelectedIndex;
            if (index != -1 && index < DgAdvancedWallsInGroup.Items.Count - 1)
            {
                DgAdvancedWallsInGroup.SelectedIndex = index + 1;
                DgAdvancedWallsInGroup.ScrollIntoView(DgAdvancedWallsInGroup.Items[index + 1]);
                ShowSelectedAdvancedWall();
            }
        }

        /// <summary>
        /// Only an AdvancedWall row is shown. A null selection or a row of another type is ignored.
        /// </summary>
        private void ShowSelectedAdvancedWall()
        {
            if (DgAdvancedWallsInGroup.SelectedItem is AdvancedWall wall)
                Command.ShowWall(wall);
        }

        private void BtShowPreviousIntersection_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgIntersectionGroups.SelectedIndex;
            if (index != -1 && index > 0)
            {
                DgIntersectionGroups.SelectedIndex = index - 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[index - 1]);
                ShowSelectedIntersection();
            }
        }

        private void BtShowIntersection_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowSelectedIntersection();
        }

        private void BtShowNextIntersection_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgIntersectionGroups.SelectedIndex;
            if (index != -1 && index < DgIntersectionGroups.Items.Count - 1)
            {
                DgIntersectionGroups.SelectedIndex = index + 1;
                DgIntersectionGroups.ScrollIntoView(DgIntersectionGroups.Items[index + 1]);
                ShowSelectedIntersection();
            }
        }

        private void ShowSelectedIntersection()
        {
            // Command.ShowIntersections takes a list, so the single selected intersection is
            // wrapped in a one-item list.
            if (DgIntersectionGroups.SelectedItem is WallsIntersection intersection)
                Command.ShowIntersections(new List<WallsIntersection> { intersection });
        }

        private void BtShowPreviousOpening_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgOpeningsInGroup.SelectedIndex;
            // Same previous-row logic as for walls. ScrollIntoView reads SelectedIndex after it
            // has been updated, so it scrolls to the newly selected row.
            if (index == -1) return;
            if (index > 0)
            {
                DgOpeningsInGroup.SelectedIndex = index - 1;
                DgOpeningsInGroup.ScrollIntoView(DgOpeningsInGroup.Items[DgOpeningsInGroup.SelectedIndex]);
                ShowWallOpening();
            }
        }

        private void BtShowOpening_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowWallOpening();
        }

        private void BtShowNextOpening_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = DgOpeningsInGroup.SelectedIndex;
            if (index == -1) return;
            if (index < DgOpeningsInGroup.Items.Count - 1)
            {
                DgOpeningsInGroup.SelectedIndex = index + 1;
                DgOpeningsInGroup.ScrollIntoView(DgOpeningsInGroup.Items[DgOpeningsInGroup.SelectedIndex]);
                ShowWallOpening();
            }
        }

        /// <summary>
        /// The zoom and selection are passed as a lambda to RenbeRiaEvent.Run, and only for a row
        /// that is an AdvancedOpening.
        /// </summary>
        private void ShowWallOpening()
        {
            var item = DgOpeningsInGroup.SelectedItem;
            if (item is AdvancedOpening wallOpening)
            {
                RenbeRiaEvent.Run(() =>
                {
                    // Показываем выбранный элемент (если известно его положение)
                    var points = wallOpening.BoundingBoxProjectedOnWallPlane.SelectMany(c => c.Tessellate()).ToList();
                    // The curves of the opening's outline projected on the wall plane are
                    // tessellated into points, and their centre point is the target the zoom box
                    // is built around.
                    var boundingBoxCenterPoint = points.GetCenterPoint();

                    // Zooms to a cube with half-side ScaleFactor around the centre. For example,
                    // centre (10, 5, 3) and factor 2 give corners (8, 3, 1) and (12, 7, 5). The
                    // open UI view of the active view is zoomed.
                    var scaleFactor = jalviTec.Application.Settings.Instance.ScaleFactor;
                    // Uses the open UI view whose id matches the active view. If none matches, it
                    // falls back to the first open UI view.
                    var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                    var activeUiView = uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId.Equals(uiDoc.ActiveView.Id))
                                       ?? uiDoc.GetOpenUIViews()[0];
                    activeUiView.ZoomAndCenterRectangle(
                        new XYZ(boundingBoxCenterPoint.X - scaleFactor, boundingBoxCenterPoint.Y - scaleFactor,
                            boundingBoxCenterPoint.Z - scaleFactor),
                        new XYZ(boundingBoxCenterPoint.X + scaleFactor, boundingBoxCenterPoint.Y + scaleFactor,
                            boundingBoxCenterPoint.Z + scaleFactor));

                    // Only non-null elements are selected. When Elements is null or holds only
                    // nulls, the view is still zoomed but the current selection is left as it is.
                    if (wallOpening.Elements != null && wallOpening.Elements.Count(e => e is not null) > 0)
                    {
                        ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
                            wallOpening.Elements.Where(e => e is not null).Select(e => e.Id).ToList());
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the middle-size choices from 64 candidates (49, 99, … 3199), keeping only sizes
        /// strictly greater than Settings.Instance.OpeningsGroupMinSize. For example, with a
        /// minimum of 149, the list starts at 199.
        /// </summary>
        private void CbOpeningsGroupMinSize_OnSelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Despite its name, selectedIndex holds the previously selected size value, not its
            // position. It is read before ItemsSource is replaced, because the new list replaces
            // the items that selection referred to.
            int selectedIndex = -1;
            if (CbOpeningsGroupMiddleSize.SelectedIndex != -1)
                selectedIndex = (int)CbOpeningsGroupMiddleSize.SelectedItem;
            var list = new List<int>();
            for (int i = 0; i < 64; i++)
            {
                var size = 49 + 50 * i;
                if (size > Settings.Instance.OpeningsGroupMinSize)
                {
                    list.Add(size);
                }
            }

            CbOpeningsGroupMiddleSize.ItemsSource = list;
            // Keeps the earlier size selected when it is still in the new list. For example, 299
            // stays selected when the minimum rises from 149 to 249. Otherwise the first remaining
            // size is selected.
            if (selectedIndex != -1 && list.Contains(selectedIndex))
                CbOpeningsGroupMiddleSize.SelectedIndex = list.IndexOf(selectedIndex);
            else
                CbOpeningsGroupMiddleSize.SelectedIndex = 0;
        }

        /// <summary>
        /// Unlike the other groups, the plate control is bound by setting its DataContext to the
        /// plate's ReinforcementData. A non-grid sender or a non-plate row is treated the same as
        /// an empty selection.
        /// </summary>
        private void DgSelectedAdvancedPlates_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            AdvancedPlate plate = null;
            if (sender is System.Windows.Controls.DataGrid dataGrid)
            {
                plate = dataGrid.SelectedItem as AdvancedPlate;
            }

            // With no plate, the DataContext is cleared and every plate button, including the show
            // buttons, is disabled, so no handler acts on a previously selected plate.
            if (plate is null)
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
            else
            {
                _plateJointsReinforcementDataControl.DataContext = plate.ReinforcementData;
                _plateJointsReinforcementDataControl.IsEnabled = true;
                BtSavePlateReinforcementDataToFile.IsEnabled = true;
                BtLoadPlateReinforcementDataFromFile.IsEnabled = true;
                BtCopyPlateReinforcementToSelectedPlates.IsEnabled = true;
                BtSavePlateJointsReinforcementDataAsDefault.IsEnabled = true;
                BtShowSlab.IsEnabled = true;
                BtShowSlabWalls.IsEnabled = true;
            }
        }

        /// <summary>
        /// Setting SelectedIndex to -1 clears the plate grid's selection, which raises its
        /// SelectionChanged event when a row was selected.
        /// </summary>
        private void BtGroupAdvancedWalls_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DgSelectedAdvancedPlates.SelectedIndex = -1;
        }

        /// <summary>
        /// Places the popup 20 units plus half its rendered width to the side; for example, a width
        /// of 120 gives an offset of 80. After a 700 ms delay it closes the popup.
        /// </summary>
        private async void PopupSaved_OnOpened(object sender, EventArgs e)
        {
            var popup = (System.Windows.Controls.Primitives.Popup)sender;
            popup.HorizontalOffset = 20d + (popup.Child.RenderSize.Width / 2);
            // In this async void handler the await resumes on the UI thread's synchronization
            // context, so IsOpen is set on the dispatcher thread.
            await System.Threading.Tasks.Task.Delay(700);
            popup.IsOpen = false;
        }

        /// <summary>
        /// Runs only when the selected row is an AdvancedPlate; Command.ShowFloor receives that
        /// plate.
        /// </summary>
        private void BtShowSlab_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DgSelectedAdvancedPlates.SelectedItem is AdvancedPlate plate)
            {
                Command.ShowFloor(plate);
            }
        }

        private void BtShowSlabWalls_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DgSelectedAdvancedPlates.SelectedItem is AdvancedPlate plate)
            {
                // Selects the walls of the plate's JointAdvancedWalls and then calls ShowElements
                // for the same ids. The work runs through SafeExecute.Execute inside a lambda
                // given to RenbeRiaEvent.Run.
                RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    var idsToSelect = plate.JointAdvancedWalls.Select(w => w.Wall.Id).ToList();
                    ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(idsToSelect);
                    ModPlus.UiApplication.ActiveUIDocument.ShowElements(idsToSelect);
                }));
            }
        }
    }
}
