/*
 * Tracks how many selected schedule rows are visible, showing the number and enabling removal only
 * when it is above zero; selection and search changes share one recount method. Double-clicking a
 * row makes its schedule the active view of the active document.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SchedulesCleanerControl.xaml
    /// </summary>
    public partial class SchedulesCleanerControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchedulesCleanerControl"/> class.
        /// </summary>
        public SchedulesCleanerControl()
        {
            // The resource dictionary must be populated by the markup before the style and
            // language providers are set on it.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
        
        private void DgSchedules_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void Row_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is ignored unless the sender is a row whose data context is a
            // Schedule.
            if (sender is DataGridRow row && row.DataContext is Schedule schedule)
                ModPlus.UiApplication.ActiveUIDocument.ActiveView = schedule.ViewSchedule;
        }

        private void OnSelectionOrSeachChanged()
        {
            // Only visible Schedule items count; with none, the label shows 0 and the button is
            // off.
            var selCount = DgSchedules.SelectedItems.OfType<Schedule>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            BtRemove.IsEnabled = selCount > 0;
        }
    }
}
