/*
 * Code-behind for a WPF control that lists schedules in DgSchedules. Selection and search changes
 * share one recount of selected, visible Schedule items, which drives the count label and the
 * remove button. Double-clicking a row makes that row's schedule the active view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenbeRia;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
  /// <summary>
  /// Interaction logic for SchedulesCleanerControl.xaml
  /// </summary>
  public partial class SchedulesCleanerControl
  {
    public SchedulesCleanerControl()
    {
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
      // The pattern matches only a DataGridRow whose DataContext is a Schedule. Any other sender
      // or row content leaves the active view unchanged.
      if (sender is DataGridRow { DataContext: Schedule item })
      {
        ModPlus.UiApplication.ActiveUIDocument.ActiveView = item.ViewSchedule;
      }
    }

    private void OnSelectionOrSeachChanged()
    {
      // A selection of 3 schedules with 2 visible shows "2" and enables BtRemove. If none are
      // visible, it shows "0" and disables it.
      var c = DgSchedules.SelectedItems.OfType<Schedule>().Count(p => p.IsVisible);
      TbSelectedCount.Text = c.ToString();
      BtRemove.IsEnabled = c > 0;
    }
  }
}
