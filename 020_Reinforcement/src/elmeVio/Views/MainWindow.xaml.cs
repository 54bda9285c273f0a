/*
 * Code-behind for a Revit add-in window that edits column reinforcement. It sets up localization,
 * pushes progress-bar and progress-text updates through the window's dispatcher, and disables
 * itself while the active view belongs to another document. Selecting a row in the groups grid
 * enables the reinforcement editor and file buttons and passes the row to the editor. Selecting a
 * row in the columns-in-group grid enables previous/show/next buttons, which move that selection
 * and zoom the Revit view onto the column through RenbeRiaEvent.Run. Other handlers toggle the
 * settings flyout and the selection popup, and open a coupler map editor modally behind an
 * overlay.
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
using elmeVio.Application;
using elmeVio.Models;
using elmeVio.ViewModels;
using elmeVio.Views.Windows;

namespace elmeVio.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// These delegates let SetProgressValue and SetProgressText call SetValue through
        /// Dispatcher.Invoke with a chosen priority; they are built once in the constructor.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;
        /// <summary>
        /// Captured once at construction from the active UI document; the window compares every
        /// later activated view's document against it.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// Инициализация
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Language.SetLanguageProviderForWindow(this, "BendLang");
            Language.SetLanguageProviderForWindow(this, "LangModule");

            // SetValue(DependencyProperty, object) matches the delegate signature, so the
            // dependency property and value travel as the invoke arguments.
            _updatePbDelegate = new UpdateProgressBarDelegate(ProgressBar.SetValue);
            _updatePtDelegate = new UpdateProgressTextDelegate(ProgressText.SetValue);
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // The editor starts disabled and is enabled only once a group row is selected.
            ReinforcementDataControl.IsEnabled = false;

            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Keeps the window's enabled state in step with view switches in Revit.
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;

            // The view model keeps the selected columns for the next "previous selection" on close.
            Closed += (_, _) => (DataContext as MainViewModel)?.OnClosedCommand.Execute(null);
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Switching to a view of another open document, or an event with no document, disables
            // the whole window; returning to a view of the captured document enables it again.
            IsEnabled = e.Document != null && _doc.Equals(e.Document);
        }

        /// <summary>
        /// Признак открытия окна в свернутом режиме
        /// </summary>
        public bool Collapsed { get; private set; }

        /// <summary>
        /// Обновить ProgressBar
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="dispatcherPriority">Приоритет, с которым выполняется делегат</param>
        public void SetProgressValue(double value, DispatcherPriority dispatcherPriority)
        {
            // Invoke blocks until the dispatcher has run the delegate at the given priority, so
            // the new value is applied when this method returns.
            Dispatcher.Invoke(_updatePbDelegate, dispatcherPriority, new object[]
            {
                RangeBase.ValueProperty, value
            });
        }

        /// <summary>
        /// Обновить TextBlock прогресса выполнения задачи
        /// </summary>
        /// <param name="value">Значение - текст</param>
        /// <param name="dispatcherPriority">Приоритет, с которым выполняется делегат</param>
        public void SetProgressText(string value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePtDelegate, dispatcherPriority, new object[]
            {
                TextBlock.TextProperty, value
            });
        }

        /// <summary>
        /// SelectionChanged
        /// </summary>
        private void DgColumnsGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Errors raised while handing the row to the editor appear in an exception box instead
            // of leaving the WPF event handler.
            try
            {
                if (sender is DataGrid dataGrid)
                {
                    // SelectedIndex is -1 when no row is selected, for example after the list is
                    // cleared. All six settings are switched together, so no button stays enabled
                    // without a group in the editor.
                    if (dataGrid.SelectedIndex != -1)
                    {
                        ReinforcementDataControl.IsEnabled = true;
                        BtCopyColumnsReinforcementToSelectedGroups.IsEnabled = true;
                        // The selected row object is passed to the editor unchanged.
                        ReinforcementDataControl.GroupOrAdvancedColumn = dataGrid.SelectedItem;

                        BtSaveColumnsReinforcementDataToFile.IsEnabled = true;
                        BtLoadColumnsReinforcementDataFromFile.IsEnabled = true;
                        BtSaveColumnsReinforcementDataAsDefault.IsEnabled = true;
                    }
                    else
                    {
                        ReinforcementDataControl.IsEnabled = false;
                        BtCopyColumnsReinforcementToSelectedGroups.IsEnabled = false;
                        ReinforcementDataControl.GroupOrAdvancedColumn = null;

                        BtSaveColumnsReinforcementDataToFile.IsEnabled = false;
                        BtLoadColumnsReinforcementDataFromFile.IsEnabled = false;
                        BtSaveColumnsReinforcementDataAsDefault.IsEnabled = false;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// SelectionChanged
        /// </summary>
        private void DgAdvancedColumnsInGroup_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This follows the same rule as the groups grid: the three navigation buttons are
            // enabled only while a row is selected.
            if (sender is DataGrid dataGrid && dataGrid.SelectedIndex != -1)
            {
                BtShowPreviousColumn.IsEnabled =
                    BtShowColumn.IsEnabled =
                        BtShowNextColumn.IsEnabled = true;
            }
            else
            {
                BtShowPreviousColumn.IsEnabled =
                    BtShowColumn.IsEnabled =
                        BtShowNextColumn.IsEnabled = false;
            }
        }

        private void BtShowPreviousColumn_OnClick(object sender, RoutedEventArgs e)
        {
            var i = DgAdvancedColumnsInGroup.SelectedIndex;
            // With five rows, a click at index 0 does nothing, while a click at index 3 selects
            // index 2, scrolls to it and zooms to that column.
            if (i != -1 && i > 0)
            {
                DgAdvancedColumnsInGroup.SelectedIndex = i - 1;
                // The newly selected row may be outside the visible area, so it is scrolled into
                // view.
                DgAdvancedColumnsInGroup.ScrollIntoView(DgAdvancedColumnsInGroup.Items[i - 1]);
                ShowSelectedAdvancedColumn();
            }
        }

        private void BtShowColumn_OnClick(object sender, RoutedEventArgs e)
        {
            ShowSelectedAdvancedColumn();
        }

        private void BtShowNextColumn_OnClick(object sender, RoutedEventArgs e)
        {
            var i = DgAdvancedColumnsInGroup.SelectedIndex;
            // With five rows, Count - 1 is 4, so a click at index 4 does nothing, while a click at
            // index 2 moves to index 3.
            if (i != -1 && i < DgAdvancedColumnsInGroup.Items.Count - 1)
            {
                DgAdvancedColumnsInGroup.SelectedIndex = i + 1;
                DgAdvancedColumnsInGroup.ScrollIntoView(DgAdvancedColumnsInGroup.Items[i + 1]);
                ShowSelectedAdvancedColumn();
            }
        }

        private void ShowSelectedAdvancedColumn()
        {
            // Only AdvancedColumn rows are zoomed to; a null or other selection does nothing.
            if (DgAdvancedColumnsInGroup.SelectedItem is AdvancedColumn advancedColumn)
            {
                // The zoom and selection run through RenbeRiaEvent rather than directly,
                // since Revit API calls that change the UI document are made from a modeless
                // window's click handler.
                RenbeRiaEvent.Run(() =>
                {
                    // Passing null requests the element's model bounding box rather than one for a
                    // particular view.
                    var bb = advancedColumn.Column.get_BoundingBox(null);
                    var bbLength = bb.Min.DistanceTo(bb.Max);
                    ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
                        new List<ElementId> { advancedColumn.Column.Id });
                    // The margin scales with the box diagonal, for example a diagonal of 10 with
                    // ScaleFactor 2 gives 10 * 2 / 20 = 1 added beyond each corner.
                    var overrideFactor = bbLength * Settings.Instance.ScaleFactor / 20;
                    // The unit diagonal direction stretches the rectangle outward from both
                    // corners along the same line.
                    var dir = (bb.Max - bb.Min).Normalize();
                    var p1 = bb.Min - (dir * overrideFactor);
                    var p2 = bb.Max + (dir * overrideFactor);
                    // Only the open UI view of the active view is zoomed.
                    var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                    // If no open UI view matches the active view, no zoom happens, but the column
                    // stays selected.
                    uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)
                        ?.ZoomAndCenterRectangle(p1, p2);
                });
            }
        }

        private async void Popup_OnOpened(object sender, EventArgs e)
        {
            var popup = (Popup)sender;
            // The popup is shifted right by 20 plus half its rendered width; a child 100 wide
            // gives an offset of 70.
            popup.HorizontalOffset = 20 + popup.Child.RenderSize.Width / 2;
            // The popup closes itself 700 ms after opening; the async void handler returns at the
            // await, so the UI keeps responding.
            await Task.Delay(700);
            popup.IsOpen = false;
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        private void BtCouplerMap_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The overlay covers the window while the modal editor is open and is hidden after
                // ShowDialog returns. The catch hides it as well, so it cannot stay up after an
                // error.
                ShowOverlay();
                // Setting the owner ties the dialog to this window; ShowDialog blocks until the
                // editor closes.
                var cmEditor = new CouplerMapEditor { Owner = this };
                cmEditor.ShowDialog();
                HideOverlay();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                HideOverlay();
            }
        }

        private void BtOpenSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flyout between open and closed.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void BtSelect_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the selection popup between open and closed.
            PopupSelectColumns.IsOpen = !PopupSelectColumns.IsOpen;
        }

        private void BtClosePopupSelect_OnClick(object sender, RoutedEventArgs e)
        {
            // This closes the popup whatever its current state.
            PopupSelectColumns.IsOpen = false;
        }
    }
}
