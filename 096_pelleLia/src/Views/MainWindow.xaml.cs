/*
 * Main window for slab and opening reinforcement. It enables the reinforcement editors and their
 * copy, save, load and default buttons as selections change in the slab and opening grids. It
 * offers progress setters that marshal updates onto the window's dispatcher. The window keeps the
 * document that was active when it was built and disables itself while a view of another document
 * is active. On close it runs the view model's OnClosedCommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using pelleLia.Models;
using pelleLia.ViewModels;
using static RenbeRia.ModPlus;

namespace pelleLia.Views
{
    public partial class MainWindow
    {
        /// <summary>
        /// These cache the SetValue methods of the progress bar and the progress text, so that
        /// Dispatcher.Invoke can call them with a dependency property and a value.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;
        /// <summary>
        /// The document that was active at construction; each view activation is compared against
        /// it.
        /// </summary>
        private readonly Document _doc;

        public MainWindow()
        {
            InitializeComponent();
            ModPlusAPI.Language.SetLanguageProviderForWindow(this, "BendLang");
            ModPlusAPI.Language.SetLanguageProviderForWindow(this, "LangModule");

            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;

            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

            ReinforcementDataControl.IsEnabled = false;
            FloorOpeningReinforcementDataControl.IsEnabled = false;

            // Captured once, so the window stays tied to this document even after another document
            // becomes active.
            _doc = UiApplication.ActiveUIDocument.Document;
            UiApplication.ViewActivated += UiApplicationOnViewActivated;

            // The view model keeps the selected slabs for the next "previous selection" on close.
            Closed += (_, _) => (DataContext as MainViewModel)?.OnClosedCommand.Execute(null);
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Disables the whole window when the activated view belongs to another document or to
        /// none, and enables it again when the view belongs to the captured document.
        /// </summary>
        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (e.Document != null && _doc.Equals(e.Document))
                IsEnabled = true;
            else
                IsEnabled = false;
        }

        public bool Collapsed { get; private set; }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the window's thread and waits for it. For example,
        /// SetProgressValue(50, DispatcherPriority.Background) sets the bar's Value to 50.
        /// </summary>
        public void SetProgressValue(double value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePbDelegate, dispatcherPriority, System.Windows.Controls.Primitives.RangeBase.ValueProperty, value);
        }

        public void SetProgressText(string value, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(_updatePtDelegate, dispatcherPriority, System.Windows.Controls.TextBlock.TextProperty, value);
        }

        /// <summary>
        /// SelectedIndex -1 means no slab is selected. The slab editor and its four buttons are
        /// switched on or off together.
        /// </summary>
        private void DgSlabs_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    ReinforcementDataControl.IsEnabled = true;

                    BtCopySlabReinforcementSettingsToSelectedSlabs.IsEnabled = true;
                    BtSaveSlabReinforcementDataToFile.IsEnabled = true;
                    BtLoadSlabReinforcementDataFromFile.IsEnabled = true;
                    BtSaveSlabReinforcementAsDefault.IsEnabled = true;
                }
                else
                {
                    ReinforcementDataControl.IsEnabled = false;

                    BtCopySlabReinforcementSettingsToSelectedSlabs.IsEnabled = false;
                    BtSaveSlabReinforcementDataToFile.IsEnabled = false;
                    BtLoadSlabReinforcementDataFromFile.IsEnabled = false;
                    BtSaveSlabReinforcementAsDefault.IsEnabled = false;
                }
            }
        }

        private void DgOpeningsInSlab_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid dataGrid)
            {
                if (dataGrid.SelectedIndex != -1)
                {
                    // The cast assumes that the openings grid holds FloorOpening items.
                    var floorOpening = (FloorOpening)dataGrid.SelectedItem;
                    // Only the editor depends on IsValidForCreateReinforcement; the four buttons
                    // below are enabled for any selected opening.
                    FloorOpeningReinforcementDataControl.IsEnabled = floorOpening.IsValidForCreateReinforcement;

                    BtCopyOpeningReinforcementSettingsToSelectedOpenings.IsEnabled = true;
                    BtSaveOpeningReinforcementDataToFile.IsEnabled = true;
                    BtLoadOpeningReinforcementDataFromFile.IsEnabled = true;
                    BtSaveOpeningReinforcementAsDefault.IsEnabled = true;
                    
                    // Choosing an opening brings tab index 1 of the reinforcement tabs to the
                    // front.
                    if(TabReinforcement.SelectedIndex != 1)
                        TabReinforcement.SelectedIndex = 1;
                }
                else
                {
                    FloorOpeningReinforcementDataControl.IsEnabled = false;

                    BtCopyOpeningReinforcementSettingsToSelectedOpenings.IsEnabled = false;
                    BtSaveOpeningReinforcementDataToFile.IsEnabled = false;
                    BtLoadOpeningReinforcementDataFromFile.IsEnabled = false;
                    BtSaveOpeningReinforcementAsDefault.IsEnabled = false;
                }
            }
        }

        private void BtOpenSettings_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }

        private void DrawingControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            DrawingControl.ZoomAll();
        }

        private void MiClick_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrawingControl.ZoomAll();
        }

        /// <summary>
        /// Places the popup 20 plus half its content width to the side, so content 100 wide gives
        /// an offset of 70. The popup then closes itself after 700 ms.
        /// </summary>
        private async void PopupSaved_OnOpened(object sender, EventArgs e)
        {
            var popup = (System.Windows.Controls.Primitives.Popup)sender;
            popup.HorizontalOffset = 20 + (popup.Child.RenderSize.Width / 2);
            await Task.Delay(700);
            popup.IsOpen = false;
        }

        /// <summary>
        /// Toggles the popup for selecting slabs; BtClosePopupSelect only closes it.
        /// </summary>
        private void BtSelect_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PopupSelectSlabs.IsOpen = !PopupSelectSlabs.IsOpen;
        }

        private void BtClosePopupSelect_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PopupSelectSlabs.IsOpen = false;
        }
    }
}
