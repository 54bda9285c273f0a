/*
 * Compares element types across the selected documents and lists those missing from at least one
 * of them. Compare groups all types by family, type and category name and records, for each group,
 * whether each document has a type with that family and type name. It keeps the incomplete groups
 * sorted by family name and collects their category names for a picker. The visible list is then
 * narrowed by search text and selected category, and the DataGrid gets one generated column per
 * document, whose cell turns red where the type is absent. Type lists come from the main view
 * model's DataCache, so repeated comparisons reuse them.
 */
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using norroLio.Models.Generic;
using norroLio.Models.Types;
using norroLio.Services;
using norroLio.Views;
using norroLio.Views.Convertes;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using norroLio.Factories;

namespace norroLio.ViewModels
{
    public class MissingTypeItemsViewModel : ObservableObject
    {
        /// <summary>
        /// Held so generated columns can be added to its DataGrid and its LightRedBrush resource
        /// can be read.
        /// </summary>
        private readonly MainWindow _mainWindow;
        private readonly MainViewModel _mainViewModel;

        private IReadOnlyList<CompareTypeItem> _missingTypeItems;
        private string _serchTextFiltersMissingTypeItems;
        private IReadOnlyList<CompareTypeItem> _filteredMissingFamilyNameItems;
        private IReadOnlyList<string> _missingCategoryNames;
        private string _selectedMissingCategory;

        public MissingTypeItemsViewModel(MainWindow mainWindow, MainViewModel mainViewModel)
        {
            _mainWindow = mainWindow;
            _mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Setting the text does not refilter by itself; filtering runs when
        /// FiltredMissingTypeItemsCommand executes or when Compare runs.
        /// </summary>
        public string SerchTextFiltersMissingTypeItems
        {
            get => _serchTextFiltersMissingTypeItems;
            set
            {
                if (value == _serchTextFiltersMissingTypeItems)
                    return;
                _serchTextFiltersMissingTypeItems = value;
                OnPropertyChanged(nameof(SerchTextFiltersMissingTypeItems));
            }
        }

        /// <summary>
        /// Raises both count properties as well, because CountMissingTypeItemsByFilter is derived
        /// from this list.
        /// </summary>
        public IReadOnlyList<CompareTypeItem> FilteredMissingFamilyNameItems
        {
            get => _filteredMissingFamilyNameItems;
            set
            {
                if (Equals(value, _filteredMissingFamilyNameItems)) return;
                _filteredMissingFamilyNameItems = value;
                OnPropertyChanged(nameof(CountMissingTypeItemsByFilter));
                OnPropertyChanged(nameof(CountMissingTypeItems));
                OnPropertyChanged(nameof(FilteredMissingFamilyNameItems));
            }
        }

        public IReadOnlyList<string> MissingCategoryNames
        {
            get => _missingCategoryNames;
            set
            {
                if (Equals(value, _missingCategoryNames)) return;
                _missingCategoryNames = value;
                OnPropertyChanged(nameof(MissingCategoryNames));
            }
        }

        public string SelectedMissingCategory
        {
            get => _selectedMissingCategory;
            set
            {
                if (value == _selectedMissingCategory) return;
                _selectedMissingCategory = value;
                OnPropertyChanged(nameof(SelectedMissingCategory));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; FilterMissingTypeItems reads it to
        /// decide whether to filter by category.
        /// </summary>
        public int IndexSelectedCategoryMissingTypeItems { get; set; }

        public int CountMissingTypeItems => _missingTypeItems?.Count ?? 0;

        public int CountMissingTypeItemsByFilter => FilteredMissingFamilyNameItems?.Count ?? 0;

        /// <summary>
        /// A new RelayCommand is created on each read, and the filter runs through
        /// SafeExecute.Execute.
        /// </summary>
        public ICommand FiltredMissingTypeItemsCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(
                FilterMissingTypeItems);
        });

        public void Compare(List<DocumentWrapper> selectedDocuments)
        {
            var compareTypeItems = CreateCompareTypeItems(selectedDocuments);

            // Keeps items with at least one false presence and orders them by family name with
            // OrdinalStringComparer.
            _missingTypeItems =
                compareTypeItems
                .Where(t =>
                    t.PresenceByDocument.Any(p =>
                        !p))
                .OrderBy(
                    t => t.FamilyName,
                    new OrdinalStringComparer())
                .ToList();

            // Distinct category names of the missing items, with blank names dropped, in ordinal
            // order for the category picker.
            MissingCategoryNames =
                _missingTypeItems
                    .Select(item => item.CategoryName)
                    .Distinct()
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .OrderBy(s => s, new OrdinalStringComparer())
                    .ToList();

            // Reuses the current search text and category index, so a new comparison keeps the
            // user's filters.
            FilterMissingTypeItems();

            OnPropertyChanged(nameof(CountMissingTypeItemsByFilter));

            // The column count equals the number of selected documents, matching the positions in
            // PresenceByDocument.
            AddColumnsToDataGridMissings(
                selectedDocuments.Count);
        }

        /// <summary>
        /// Group keys include the category name, but the presence check compares only family and
        /// type names, so a document counts as having the type if any of its types matches both
        /// names. Example with three documents: a type found in the first and third gives presences
        /// [true, false, true]; countTrue is 2, not 3, so the item is kept. A type found in all
        /// three is dropped.
        /// </summary>
        private List<CompareTypeItem> CreateCompareTypeItems(
            List<DocumentWrapper> documentWrappers)
        {
            var compareTypeItems =
                new List<CompareTypeItem>();

            var groupedItems =
                documentWrappers
                    .SelectMany(d => _mainViewModel.DataCache.GetElementTypes(d.Document))
                    .GroupBy(
                        t => new
                        {
                            t.FamilyName,
                            t.TypeName,
                            t.CategoryName
                        })
                    .ToList();

            foreach (var group in groupedItems)
            {
                // Presences follow the order of documentWrappers, so index i lines up with the
                // i-th generated column; each GetElementTypes call here is served from the cache.
                var presences =
                    documentWrappers.Select(d =>
                        _mainViewModel.DataCache
                            .GetElementTypes(d.Document)
                            .Any(t =>
                                t.FamilyName == group.Key.FamilyName &&
                                t.TypeName == group.Key.TypeName))
                        .ToList();

                var item =
                    new CompareTypeItem(
                        group.Key.FamilyName,
                        group.Key.TypeName,
                        group.Key.CategoryName)
                    {
                        PresenceByDocument = presences
                    };

                int countTrue =
                    presences.Count(p => p);

                if (countTrue != documentWrappers.Count)
                {
                    compareTypeItems.Add(item);
                }
            }

            return compareTypeItems;
        }

        private void AddColumnsToDataGridMissings(
            int numberOfDocuments)
        {
            var dataGrid =
                _mainWindow.CompareTypeItemsControl.DataGridMissing;

            // Removes columns from the end so the remaining indexes stay valid. The first three
            // columns are kept, and everything after them was generated by an earlier comparison.
            for (int i = dataGrid.Columns.Count - 1; i >= 3; i--)
            {
                dataGrid.Columns.RemoveAt(i);
            }

            for (int i = 0; i < numberOfDocuments; i++)
            {
                // Header text fills the localized "t94" format with the 1-based document number,
                // so the first document shows 1.
                var textBlock = new TextBlock
                {
                    Text = string.Format(
                        Language.GetItem("t94"),
                        i + 1),
                    TextWrapping = TextWrapping.Wrap
                };

                var cellStyle =
                    new Style(
                        typeof(DataGridCell));

                // The trigger watches the same indexed binding as the cell text and paints the
                // cell with LightRedBrush when the document lacks the type.
                var trigger =
                    new DataTrigger
                    {
                        Binding =
                            new Binding(
                                $"PresenceByDocument[{i}]"),
                        Value = false
                    };

                trigger.Setters.Add(
                    new Setter(
                        Control.BackgroundProperty,
                        (SolidColorBrush)_mainWindow
                            .Resources["LightRedBrush"]));

                cellStyle.Triggers.Add(trigger);

                // The cell shows the localized "t95" or "t96" text through
                // BooleanToStringConverter. Star width shares the space equally among the document
                // columns, each at least 85 units wide.
                var dataGridtextColumn =
                    new DataGridTextColumn
                    {
                        Header = textBlock,
                        Binding =
                            new Binding(
                                $"PresenceByDocument[{i}]")
                            {
                                Converter =
                                    new BooleanToStringConverter
                                    {
                                        TrueString =
                                            Language.GetItem("t95"),
                                        FalseString =
                                            Language.GetItem("t96")
                                    }
                            },
                        Width =
                            new DataGridLength(
                                1,
                                DataGridLengthUnitType.Star),
                        MinWidth = 85,
                        CellStyle = cellStyle
                    };

                dataGrid.Columns.Add(
                    dataGridtextColumn);
            }
        }

        /// <summary>
        /// Returns early before the first Compare. The text filter is a case-insensitive substring
        /// match on family or type name. A category index of -1 (nothing selected) or 0 skips the
        /// category filter. Any other index keeps only items whose CategoryName equals
        /// SelectedMissingCategory; for example, search "door" with "Doors" selected keeps matching
        /// items in that category only.
        /// </summary>
        private void FilterMissingTypeItems()
        {
            if (_missingTypeItems is null)
                return;

            IReadOnlyList<CompareTypeItem> filteredByText =
                _missingTypeItems;

            if (!string.IsNullOrWhiteSpace(
                SerchTextFiltersMissingTypeItems))
            {
                var lower =
                    SerchTextFiltersMissingTypeItems.ToLower();

                filteredByText =
                    filteredByText
                        .Where(t =>
                            t.FamilyName
                                .ToLower()
                                .Contains(lower) ||
                            t.TypeName
                                .ToLower()
                                .Contains(lower))
                        .ToList();
            }

            if (IndexSelectedCategoryMissingTypeItems == -1 ||
                IndexSelectedCategoryMissingTypeItems == 0)
            {
                FilteredMissingFamilyNameItems =
                    filteredByText;
            }
            else
            {
                FilteredMissingFamilyNameItems =
                    filteredByText
                        .Where(t =>
                            t.CategoryName ==
                            SelectedMissingCategory)
                        .ToList();
            }
        }
    }
}
