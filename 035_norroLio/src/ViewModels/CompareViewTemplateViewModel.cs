/*
 * Builds the comparison screen for view templates, where every pivot row is sorted into one of
 * nine tabs by its RowsFilter category. BuildView first groups all rows into item summaries by
 * Name and ExtraName, with a count of differing rows for each, then creates one collection view
 * per category, each filtered to the selected summary and grouped for display. RefreshRowsView
 * re-applies the filters after the selection changes and then rewrites every tab header with the
 * number of differing rows now visible on that tab. BuildView has to run before RefreshRowsView
 * can show any rows or counts, because the views start as null.
 */
namespace norroLio.ViewModels
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Models.Generic;

    /// <summary>
    /// Данные сравнения шаблонов видов
    /// </summary>
    public class CompareViewTemplateViewModel : CompareDoubleTableViewModel
    {
        /// <summary>
        /// Each view field is null until BuildView assigns it, which is why RefreshRowsView and
        /// UpdateChangedCount reach them through null-conditional calls.
        /// </summary>
        private ICollectionView _rowsModelOverrideView;
        private ICollectionView _rowsAnnotationOverrideView;
        private ICollectionView _rowsAnaliticalOverrideView;
        private ICollectionView _rowsFilterOverrideView;
        private ICollectionView _rowsControlledParameters;
        private ICollectionView _rowsExistsFilterOverrideView;
        private ICollectionView _rowsWorkSetOverrideView;
        private ICollectionView _rowsRevitLinkOverideView;

        /// <summary>
        /// Headers start as the bare localized label; UpdateChangedCount later replaces each with
        /// the same label followed by a count of differing rows.
        /// </summary>
        private string _tabHederGeneral = Language.GetItem("t85");
        private string _tabHeaderModels = Language.GetCommonItem("model");
        private string _tabHeaderAnnotation = Language.GetItem("t87");
        private string _tabHeaderAnalitical = Language.GetItem("t88");
        private string _tabHederControl = Language.GetItem("t89");
        private string _tabHeaderFilters = Language.GetItem("t90");
        private string _tabHeaderFiltersValue = Language.GetItem("t91");
        private string _tabHeaderFilterExists = Language.GetItem("t92");
        private string _tabHeaderWorkSets = Language.GetItem("t93");

        /// <summary>
        /// Список управляемых параметров видов
        /// </summary>
        public ICollectionView RowsControlledParameters
        {
            get => _rowsControlledParameters;
            // Every setter in this class returns early when the value is unchanged, so bindings
            // are notified only on a real change.
            set
            {
                if (Equals(value, _rowsControlledParameters))
                    return;
                _rowsControlledParameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка переопределений видимости элементов модели
        /// </summary>
        public ICollectionView RowsModelOverrideView
        {
            get => _rowsModelOverrideView;
            set
            {
                if (Equals(value, _rowsModelOverrideView))
                    return;
                _rowsModelOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка переопределений видимости элементов аннотации
        /// </summary>
        public ICollectionView RowsAnnotationOverrideView
        {
            get => _rowsAnnotationOverrideView;
            set
            {
                if (Equals(value, _rowsAnnotationOverrideView))
                    return;
                _rowsAnnotationOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка переопределений видимости элементов аналитической модели
        /// </summary>
        public ICollectionView RowsAnaliticalOverrideView
        {
            get => _rowsAnaliticalOverrideView;
            set
            {
                if (Equals(value, _rowsAnaliticalOverrideView))
                    return;
                _rowsAnaliticalOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка переопределений фильтров
        /// </summary>
        public ICollectionView RowsFilterOverrideView
        {
            get => _rowsFilterOverrideView;
            set
            {
                if (Equals(value, _rowsFilterOverrideView))
                    return;
                _rowsFilterOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка наличия фильтров
        /// </summary>
        public ICollectionView RowsExistsFilterOverrideView
        {
            get => _rowsExistsFilterOverrideView;
            set
            {
                if (Equals(value, _rowsExistsFilterOverrideView))
                    return;
                _rowsExistsFilterOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка видимости рабочих наборов
        /// </summary>
        public ICollectionView RowsWorkSetOverrideView
        {
            get => _rowsWorkSetOverrideView;
            set
            {
                if (Equals(value, _rowsWorkSetOverrideView))
                    return;
                _rowsWorkSetOverrideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Представление списка видимости связей Revit
        /// </summary>
        public ICollectionView RowsRevitLinkOverideView
        {
            get => _rowsRevitLinkOverideView;
            set
            {
                if (Equals(value, _rowsRevitLinkOverideView))
                    return;
                _rowsRevitLinkOverideView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Общие на 1-й закладке
        /// </summary>
        public string TabHederGeneral
        {
            get => _tabHederGeneral;
            set
            {
                if (value == _tabHederGeneral)
                    return;
                _tabHederGeneral = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Элементы управления видимостью
        /// </summary>
        public string TabHederControl
        {
            get => _tabHederControl;
            set
            {
                if (value == _tabHederControl)
                    return;
                _tabHederControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости модели
        /// </summary>
        public string TabHeaderModels
        {
            get => _tabHeaderModels;
            set
            {
                if (value == _tabHeaderModels)
                    return;
                _tabHeaderModels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости аннотаций
        /// </summary>
        public string TabHeaderAnnotation
        {
            get => _tabHeaderAnnotation;
            set
            {
                if (value == _tabHeaderAnnotation)
                    return;
                _tabHeaderAnnotation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости аналитической модели
        /// </summary>
        public string TabHeaderAnalitical
        {
            get => _tabHeaderAnalitical;
            set
            {
                if (value == _tabHeaderAnalitical)
                    return;
                _tabHeaderAnalitical = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости фильтров
        /// </summary>
        public string TabHeaderFilters
        {
            get => _tabHeaderFilters;
            set
            {
                if (value == _tabHeaderFilters)
                    return;
                _tabHeaderFilters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости отдельных параметров фильтров
        /// </summary>
        public string TabHeaderFiltersValue
        {
            get => _tabHeaderFiltersValue;
            set
            {
                if (value == _tabHeaderFiltersValue)
                    return;
                _tabHeaderFiltersValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Использование фильтров
        /// </summary>
        public string TabHeaderFilterExists
        {
            get => _tabHeaderFilterExists;
            set
            {
                if (value == _tabHeaderFilterExists)
                    return;
                _tabHeaderFilterExists = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Переопределения видимости рабочих наборов
        /// </summary>
        public string TabHeaderWorkSets
        {
            get => _tabHeaderWorkSets;
            set
            {
                if (value == _tabHeaderWorkSets)
                    return;
                _tabHeaderWorkSets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Построение представлений
        /// </summary>
        protected override void BuildView()
        {
            // One summary per distinct Name and ExtraName pair, with the number of differing rows
            // in it; for example, four rows named "A" with a null ExtraName, two of them IsDiff,
            // give a single summary "A" with the count 2, and the list is sorted by Name.
            ItemsSummaries = Rows
                .GroupBy(r => new { Name = r.Name, ExtraName = r.ExtraName })
                .Select(g => new ItemSummary(g.Key.Name, g.Count(r => r.IsDiff)) { ExtraName = g.Key.ExtraName })
                .OrderBy(s => s.Name).ToList();

            // Both properties refer to the same list here, so the filtered list starts out holding
            // every summary.
            FilteredItemsSummaries = ItemsSummaries;

            // The source for each view is a query over Rows narrowed to one RowsFilter category,
            // so a row appears on exactly one tab, the one its category matches.
            RowsView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.Props));
            // Within its category, a view shows only the rows that belong to the summary currently
            // selected.
            RowsView.Filter = FilterRows;
            // Clearing before adding ensures the view holds only the groupings set here, even if
            // the same view object was already grouped.
            RowsView.GroupDescriptions.Clear();
            RowsView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));

            RowsControlledParameters = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.ControlledParameters));
            RowsControlledParameters.Filter = FilterRows;
            RowsControlledParameters.GroupDescriptions.Clear();
            RowsControlledParameters.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));

            // The model, annotation and analytical views are grouped on two levels, first by
            // Grouping1 and then by Grouping2 inside it.
            RowsModelOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.ModelOverides));
            RowsModelOverrideView.Filter = FilterRows;
            RowsModelOverrideView.GroupDescriptions.Clear();
            RowsModelOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));
            RowsModelOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping2"));

            RowsAnnotationOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.AnnotationOverides));
            RowsAnnotationOverrideView.Filter = FilterRows;
            RowsAnnotationOverrideView.GroupDescriptions.Clear();
            RowsAnnotationOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));
            RowsAnnotationOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping2"));

            RowsAnaliticalOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.AnaliticalOverides));
            RowsAnaliticalOverrideView.Filter = FilterRows;
            RowsAnaliticalOverrideView.GroupDescriptions.Clear();
            RowsAnaliticalOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));
            RowsAnaliticalOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping2"));

            // The filter-override and Revit-link views use one grouping level.
            RowsFilterOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.FilterOverrides));
            RowsFilterOverrideView.Filter = FilterRows;
            RowsFilterOverrideView.GroupDescriptions.Clear();
            RowsFilterOverrideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));

            // The exists-filter and workset views get no grouping, so their rows are shown as a
            // flat list.
            RowsExistsFilterOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.ExistsFilterOverrides));
            RowsExistsFilterOverrideView.Filter = FilterRows;
            RowsExistsFilterOverrideView.GroupDescriptions.Clear();

            RowsWorkSetOverrideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.WorksetVisibility));
            RowsWorkSetOverrideView.Filter = FilterRows;
            RowsWorkSetOverrideView.GroupDescriptions.Clear();

            RowsRevitLinkOverideView = CollectionViewSource.GetDefaultView(Rows.Where(r => r.RowsFilter == Enums.RowsFilter.RevitLinkOverides));
            RowsRevitLinkOverideView.Filter = FilterRows;
            RowsRevitLinkOverideView.GroupDescriptions.Clear();
            RowsRevitLinkOverideView.GroupDescriptions.Add(new PropertyGroupDescription("Grouping1"));

            // Runs after all views are built, so the counts are recalculated against the new
            // summaries and rows.
            UpdateFilteredCount();
            OnPropertyChanged(nameof(CountItems));
        }

        /// <summary>
        /// Принудительное обновление представлений
        /// </summary>
        protected override void RefreshRowsView()
        {
            // The base refresh runs first; the views specific to this class are refreshed after
            // it, and the header counts are computed last.
            base.RefreshRowsView();

            // Refresh re-runs FilterRows over each view, which is how a new SelectedItemSummary
            // takes effect; each view is skipped while still null.
            RowsModelOverrideView?.Refresh();
            RowsAnnotationOverrideView?.Refresh();
            RowsAnaliticalOverrideView?.Refresh();
            RowsControlledParameters?.Refresh();
            RowsFilterOverrideView?.Refresh();
            RowsExistsFilterOverrideView?.Refresh();
            RowsWorkSetOverrideView?.Refresh();
            RowsRevitLinkOverideView?.Refresh();

            // Must follow the refreshes, because the counts are taken from the filtered contents
            // of each view.
            UpdateChangedCount();
        }

        /// <summary>
        /// Decides whether a row is shown in any of the views, as they all share this predicate.
        /// </summary>
        private bool FilterRows(object obj)
        {
            // With no summary selected, every view comes out empty.
            if (SelectedItemSummary == null)
                return false;
            // Rows are rejected while RowsView is still unassigned, which keeps the views empty
            // during construction.
            if (RowsView == null)
                return false;

            if (obj is PivotRow row)
            {
                // Name and ExtraName must both be equal; a row whose ExtraName is null matches
                // only a summary whose ExtraName is also null, because string equality treats two
                // nulls as equal.
                if (row.Name == SelectedItemSummary.Name)
                {
                    // если есть имя группы, то должны совпадать и имена групп
                    if (row.ExtraName == SelectedItemSummary.ExtraName)
                        return true;
                }
            }

            // Objects that are not PivotRow are always rejected.
            return false;
        }

        /// <summary>
        /// Rewrites each tab header as its localized label, a space, and the number of IsDiff rows
        /// that pass the current filter in that tab's view. Enumerating a view yields only the
        /// items that pass its filter, so the count follows the selected summary. When a view is
        /// null, the count is a null int?, which interpolates as an empty string, leaving just the
        /// label and a trailing space.
        /// </summary>
        private void UpdateChangedCount()
        {
            TabHederGeneral =
                $"{Language.GetItem("t85")} {RowsView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
            TabHeaderModels =
                $"{Language.GetCommonItem("model")} {RowsModelOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
            TabHeaderAnnotation =
                $"{Language.GetItem("t87")} {RowsAnnotationOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
            TabHeaderAnalitical =
                $"{Language.GetItem("t88")} {RowsAnaliticalOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
            TabHederControl =
                $"{Language.GetItem("t89")} {RowsControlledParameters?.OfType<PivotRow>().Count(r => r.IsDiff)}";

            // Both counts are nullable because of the null-conditional access.
            var count = RowsFilterOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff);
            var count2 = RowsExistsFilterOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff);
            // The Filters header shows the total of the two filter tabs; for example, 3 differing
            // override rows and 2 differing exists rows give 5. If either view is null, the lifted
            // addition gives null and the header shows no number.
            var summ = count + count2;
            TabHeaderFilters =
                $"{Language.GetItem("t90")} {summ}";
            // The two sub-headers show each filter count on its own, while the parent Filters
            // header shows their total.
            TabHeaderFiltersValue =
                $"{Language.GetItem("t91")} {RowsFilterOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
            TabHeaderFilterExists =
                $"{Language.GetItem("t92")} {RowsExistsFilterOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";

            // Workset differences are counted like the others; no header here carries a count for
            // the Revit-link view.
            TabHeaderWorkSets =
                $"{Language.GetItem("t93")} {RowsWorkSetOverrideView?.OfType<PivotRow>().Count(r => r.IsDiff)}";
        }
    }
}
