/*
 * Code-behind for a schedule list. After the markup loads, the constructor applies the style and
 * language providers to its resources. Selection and search changes share one recount that drives
 * the selected-count text and the remove button. Double-clicking a row that holds a Schedule makes
 * that schedule's view the active view of the open document.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Models;
    using RenbeRia;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для SchedulesCleanerControl.xaml
    /// </summary>
    public partial class SchedulesCleanerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchedulesCleanerControl"/> class.
        /// </summary>
        public SchedulesCleanerControl()
        {
            // Resources is only populated once the XAML has loaded, so the three resource calls
            // depend on this coming first.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // The property pattern matches only a DataGridRow whose DataContext is a Schedule.
            // Double-clicks on any other sender or data do nothing.
            if (sender is DataGridRow { DataContext: Schedule schedule })
            {
                // This assignment to ActiveView opens the schedule in the current UI document.
                ModPlus.UiApplication.ActiveUIDocument.ActiveView = schedule.ViewSchedule;
            }
        }

        private void OnSelectionOrSeachChanged()
        {
            // Selected items that are not Schedule objects, or whose IsVisible is false, are left
            // out. For example, four selected with one not visible shows "3".
            var count = DgSchedules.SelectedItems.OfType<Schedule>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemove.IsEnabled = count > 0;
        }
    }
}
