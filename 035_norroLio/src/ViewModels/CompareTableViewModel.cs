/*
 * Shows every pivot row in one grid, grouped by name and filtered by a case-insensitive substring
 * match of SerchTextName against the row name. The counters report the distinct names overall, the
 * distinct names still visible and the differing rows still visible.
 */
using System.Linq;
using System.Windows.Data;
using norroLio.Models.Generic;

namespace norroLio.ViewModels
{
    public class CompareTableViewModel : BasePivotGridViewModel
    {
        protected override void BuildView()
        {
            RowsView = CollectionViewSource.GetDefaultView(Rows);
            RowsView.Filter = FilterRows;
            RowsView.GroupDescriptions.Clear();
            RowsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PivotRow.Name)));

            UpdateFilteredCount();
            OnPropertyChanged(nameof(CountItems));
        }

        protected override void UpdateSerchName()
        {
            // Refresh reruns FilterRows with the new text before the counts read the view.
            RowsView?.Refresh();
            UpdateFilteredCount();
        }

        private void UpdateFilteredCount()
        {
            if (RowsView == null)
                return;

            CountItems = Rows.GroupBy(r => r.Name)
                .Count();

            // Enumerating the view yields only rows that pass FilterRows.
            CounItemsByFilter = RowsView.OfType<PivotRow>()
                .GroupBy(p =>p.Name)
                .Count();
            CountChanges = RowsView.OfType<PivotRow>()
                .Count(p =>p.IsDiff);
        }

        private bool FilterRows(object obj)
        {
            if (obj is PivotRow pivotRow)
            {
                // A blank or whitespace-only search lets every row through.
                if(string.IsNullOrWhiteSpace(SerchTextName)) return true;
                return pivotRow.Name.ToLower().Contains(SerchTextName.ToLower());
            }

            return false;
        }
    }
}
