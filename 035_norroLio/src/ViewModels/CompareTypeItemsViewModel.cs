using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using norroLio.Models.Generic;
using norroLio.Models.Types;
using norroLio.Views;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace norroLio.ViewModels
{
    /// <summary>
    /// View model for the comparison of the parameters of element types present in every chosen model; the
    /// grid's per-model value columns are built in code because their number depends on the models chosen.
    /// </summary>
    public class CompareTypeItemsViewModel : ObservableObject
    {
        private readonly MainWindow _mainWindow;
        private readonly MainViewModel _mainViewModel;

        private IReadOnlyList<CompareTypeItem> _compareTypeItems;
        private IReadOnlyList<CompareTypeItem> _filteredCompareTypeItems;
        private CompareTypeItem _selectedCompareTypeItem;
        private string _serchTextCompareTypeItems;
        private bool _onlyWithDifferences;

        public CompareTypeItemsViewModel(MainWindow mainWindow, MainViewModel mainViewModel)
        {
            _mainWindow = mainWindow;
            _mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Search text over family and type names; applied through the command or Compare.
        /// </summary>
        public string SerchTextCompareTypeItems
        {
            get => _serchTextCompareTypeItems;
            set
            {
                if (value == _serchTextCompareTypeItems)
                    return;
                _serchTextCompareTypeItems = value;
                OnPropertyChanged(nameof(SerchTextCompareTypeItems));
            }
        }

        /// <summary>
        /// Only the types whose parameters differ between the models are listed.
        /// </summary>
        public bool OnlyWithDifferences
        {
            get => _onlyWithDifferences;
            set
            {
                if (value == _onlyWithDifferences)
                    return;
                _onlyWithDifferences = value;
                OnPropertyChanged(nameof(OnlyWithDifferences));
                FilterCompareTypeItems();
            }
        }

        public IReadOnlyList<CompareTypeItem> FilteredCompareTypeItems
        {
            get => _filteredCompareTypeItems;
            set
            {
                if (Equals(value, _filteredCompareTypeItems))
                    return;
                _filteredCompareTypeItems = value;
                OnPropertyChanged(nameof(FilteredCompareTypeItems));
                OnPropertyChanged(nameof(CountCompareTypeItemsByFilter));
                OnPropertyChanged(nameof(CountCompareTypeItems));
            }
        }

        /// <summary>
        /// The type whose parameters the grid shows.
        /// </summary>
        public CompareTypeItem SelectedCompareTypeItem
        {
            get => _selectedCompareTypeItem;
            set
            {
                if (Equals(value, _selectedCompareTypeItem))
                    return;
                _selectedCompareTypeItem = value;
                OnPropertyChanged(nameof(SelectedCompareTypeItem));
                _mainWindow.CompareTypeItemsControl.DataGridCompareParameters.ItemsSource = value?.CompareParameters;
            }
        }

        public int CountCompareTypeItems => _compareTypeItems?.Count ?? 0;

        public int CountCompareTypeItemsByFilter => FilteredCompareTypeItems?.Count ?? 0;

        public ICommand FilterCompareTypeItemsCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(FilterCompareTypeItems);
        });

        /// <summary>
        /// Builds the items, filters them, rebuilds the value columns and shows the first item.
        /// </summary>
        public void Compare(List<DocumentWrapper> selectedDocuments)
        {
            _compareTypeItems = CreateCompareTypeItems(selectedDocuments.Select(d => _mainViewModel.DataCache.GetElementTypes(d.Document)).ToList());
            FilterCompareTypeItems();
            AddColumnsToDataGridCompareParameters(selectedDocuments.Count);
            SelectedCompareTypeItem = FilteredCompareTypeItems.FirstOrDefault();
        }

        /// <summary>
        /// One item per family, type and category present in every model (matched as the missing types are), with
        /// its parameters by name and their values in the models from left to right; a parameter a model lacks
        /// has no value there and so differs.
        /// </summary>
        /// <param name="typesByDocument">The types of each model, in the order of the columns</param>
        internal static List<CompareTypeItem> CreateCompareTypeItems(IReadOnlyList<IReadOnlyList<TypeWrapper>> typesByDocument)
        {
            var compareTypeItems = new List<CompareTypeItem>();
            var groupedItems = typesByDocument
                .SelectMany(types => types)
                .GroupBy(t => new { t.FamilyName, t.TypeName, t.CategoryName });

            foreach (var group in groupedItems)
            {
                var typeInEachDocument = typesByDocument
                    .Select(types => types.FirstOrDefault(t => t.FamilyName == group.Key.FamilyName && t.TypeName == group.Key.TypeName))
                    .ToList();
                if (typeInEachDocument.Any(t => t == null))
                    continue;

                var compareParameters = typeInEachDocument
                    .SelectMany(t => t.ParamItems.Select(p => p.Name))
                    .Distinct()
                    .OrderBy(n => n, new OrdinalStringComparer())
                    .Select(name => new CompareParameterItem(typeInEachDocument.Select(t => t.ParamItems.FirstOrDefault(p => p.Name == name)).ToList()))
                    .ToList();

                compareTypeItems.Add(new CompareTypeItem(group.Key.FamilyName, group.Key.TypeName, group.Key.CategoryName)
                {
                    CompareParameters = compareParameters,
                    CountDifferences = compareParameters.Count(p => p.IsDifferent),
                    PresenceByDocument = typeInEachDocument.Select(_ => true).ToList()
                });
            }

            return compareTypeItems.OrderBy(t => t.FamilyName, new OrdinalStringComparer()).ThenBy(t => t.TypeName, new OrdinalStringComparer()).ToList();
        }

        private void AddColumnsToDataGridCompareParameters(int numberOfDocuments)
        {
            var dataGrid = _mainWindow.CompareTypeItemsControl.DataGridCompareParameters;
            dataGrid.Columns.Clear();
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = Language.GetItem("t15"),
                Binding = new Binding(nameof(CompareParameterItem.Name)),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });

            // Rows whose values differ between the models get the LightRedBrush background.
            var cellStyle = new Style(typeof(DataGridCell));
            var trigger = new DataTrigger { Binding = new Binding(nameof(CompareParameterItem.IsDifferent)), Value = true };
            trigger.Setters.Add(new Setter(Control.BackgroundProperty, (SolidColorBrush)_mainWindow.CompareTypeItemsControl.Resources["LightRedBrush"]));
            cellStyle.Triggers.Add(trigger);

            for (var i = 0; i < numberOfDocuments; i++)
            {
                dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = new TextBlock { Text = string.Format(Language.GetItem("t94"), i + 1), TextWrapping = TextWrapping.Wrap },
                    Binding = new Binding($"Values[{i}]"),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = 85,
                    CellStyle = cellStyle
                });
            }
        }

        private void FilterCompareTypeItems()
        {
            if (_compareTypeItems is null)
                return;

            IEnumerable<CompareTypeItem> filtered = _compareTypeItems;
            if (!string.IsNullOrWhiteSpace(SerchTextCompareTypeItems))
            {
                var lower = SerchTextCompareTypeItems.ToLower();
                filtered = filtered.Where(t => t.FamilyName.ToLower().Contains(lower) || t.TypeName.ToLower().Contains(lower));
            }

            if (OnlyWithDifferences)
                filtered = filtered.Where(t => t.CountDifferences > 0);

            FilteredCompareTypeItems = filtered.ToList();
        }
    }
}
