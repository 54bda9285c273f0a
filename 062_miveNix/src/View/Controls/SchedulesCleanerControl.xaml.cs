/*
 * Code-behind for a control that lists Schedule items in a grid. After styling and localizing its
 * resources in the constructor, it recounts the visible selected schedules whenever the grid
 * selection or the search text changes. A double-click on a row makes that row's schedule the
 * active Revit view.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;
    using RenbeRia;

    /// <summary>
    /// Interaction logic for SchedulesCleanerControl.xaml
    /// </summary>
    public partial class SchedulesCleanerControl
    {
        /// <summary>Initializes a new instance of the <see cref="SchedulesCleanerControl" /> class.</summary>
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
            // This acts only when the sender is a grid row whose DataContext is a Schedule, and
            // any other row content is ignored. Assigning ActiveView switches the active
            // document's view to that schedule's ViewSchedule.
            if (sender is DataGridRow dataGridRow && dataGridRow.DataContext is Schedule schedule)
            {
                // Активирование спецификации
                ModPlus.UiApplication.ActiveUIDocument.ActiveView = schedule.ViewSchedule;
            }
        }

        private void OnSelectionOrSeachChanged()
        {
            var selectedVisibleItemCount = DgSchedules
                .SelectedItems.OfType<Schedule>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();

            // The button is enabled only when at least one selected schedule has IsVisible true.
            BtRemove.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
