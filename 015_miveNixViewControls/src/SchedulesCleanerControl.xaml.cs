/*
 * Code-behind for a WPF user control that lists schedules in a data grid with a search box.
 * Selection and search changes both trigger a recount of visible selected schedules, which drives
 * a label and the remove button. Double-clicking a row makes that schedule the active view.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RenbeRia;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SchedulesCleanerControl.xaml
    /// </summary>
    public partial class SchedulesCleanerControl : UserControl
    {
        public SchedulesCleanerControl()
        {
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
            // Does nothing unless the sender is a grid row bound to a Schedule. Otherwise the
            // active document's active view is switched to that schedule's ViewSchedule.
            if (sender is DataGridRow row && row.DataContext is Schedule schedule)
                ModPlus.UiApplication.ActiveUIDocument.ActiveView = schedule.ViewSchedule;
        }

        private void OnSelectionOrSeachChanged()
        {
            // A count of zero, including an empty selection, disables the remove button.
            var count = DgSchedules.SelectedItems.OfType<Schedule>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemove.IsEnabled = count > 0;
        }
    }
}
