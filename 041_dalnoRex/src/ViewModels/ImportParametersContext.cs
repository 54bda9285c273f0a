/*
 * Backs a dialog for choosing family parameters to import. The list is grouped by Group, and a
 * search text switches each parameter's IsVisible. Checking or unchecking a parameter cascades to
 * checkable parameters that are linked to it through formulas. Every property change of a
 * parameter re-raises IsEnabledAccept and ImportParametersCount. A separate command copies one
 * wrapper's checked state onto a set of others.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using dalnoRex.Models.ParameterModels.Editor;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;

namespace dalnoRex.ViewModels
{
    public class ImportParametersContext : ObservableObject
    {
        private string _searchValue;
        /// <summary>
        /// Lookup tables are imported by default.
        /// </summary>
        private bool _importLookupTables = true;

        public ImportParametersContext(
            List<TypeMapItem> typeMapItems,
            List<FamilyParameterWrapper> parameters)
        {
            TypeMapItems = typeMapItems;
            Parameters = parameters;
            foreach (var item in Parameters)
            {
                item.PropertyChanged += ParameterOnPropertyChanged;
            }

            // The view wraps the same list, grouped by the "Group" property name.
            ViewParameterList = new ListCollectionView(Parameters);
            ViewParameterList.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        }

        public List<TypeMapItem> TypeMapItems { get; }

        public List<FamilyParameterWrapper> Parameters { get; }

        public ListCollectionView ViewParameterList { get; }

        /// <summary>
        /// Both values are computed on each read, and ParameterOnPropertyChanged raises
        /// notifications for them.
        /// </summary>
        public bool IsEnabledAccept => Parameters.Any(p => p.IsChecked);

        public int ImportParametersCount => Parameters.Count(p => p.IsChecked);

        public bool ImportLookupTables
        {
            get => _importLookupTables;
            set
            {
                if (_importLookupTables == value)
                    return;
                _importLookupTables = value;
                OnPropertyChanged(nameof(ImportLookupTables));
            }
        }

        public string SearchValue
        {
            get => _searchValue;
            set
            {
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
                Search();
            }
        }

        /// <summary>
        /// Values[0] is the source wrapper and Values[1] a list whose other wrappers receive its
        /// IsChecked. Each assignment raises PropertyChanged, so the formula cascade also runs for
        /// every wrapper changed here.
        /// </summary>
        public ICommand ParameterIsCheckedStatusChangedCommand => new RelayCommand<MultiBindingValues>(objects =>
        {
            FamilyParameterWrapper sourceItem = (FamilyParameterWrapper)objects.Values[0];
            IEnumerable<FamilyParameterWrapper> items = ((IList<object>)objects.Values[1]).OfType<FamilyParameterWrapper>();
            foreach (FamilyParameterWrapper familyParameterWrapper in items.Where(i => i != sourceItem))
                familyParameterWrapper.IsChecked = sourceItem.IsChecked;
        });

        /// <summary>
        /// Checking marks every checkable parameter whose name appears in the checked one's
        /// formula. Unchecking clears every checkable parameter whose formula mentions the
        /// unchecked name. For a formula "Width * 2", checking it checks Width; unchecking Width
        /// unchecks that formula's parameter. Contains is a plain substring test.
        /// </summary>
        private void ParameterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FamilyParameterWrapper item
                && e.PropertyName == nameof(FamilyParameterWrapper.IsChecked))
            {
                if (item.IsChecked)
                {
                    foreach (var param in Parameters.Where(p => p.CanCheck))
                    {
                        if (item == param)
                            continue;

                        if (!string.IsNullOrEmpty(item.Value.Formula) && item.Value.Formula.Contains(param.Name))
                        {
                            // The handler is detached around the set, so the cascade goes only one
                            // level deep and cannot recurse.
                            param.PropertyChanged -= ParameterOnPropertyChanged;
                            param.IsChecked = true;
                            param.PropertyChanged += ParameterOnPropertyChanged;
                        }
                    }
                }
                else
                {
                    foreach (var param in Parameters.Where(p => p.CanCheck))
                    {
                        if (item == param)
                            continue;

                        if (!string.IsNullOrEmpty(param.Value.Formula) && param.Value.Formula.Contains(item.Name))
                        {
                            param.PropertyChanged -= ParameterOnPropertyChanged;
                            param.IsChecked = false;
                            param.PropertyChanged += ParameterOnPropertyChanged;
                        }
                    }
                }
            }

            OnPropertyChanged(nameof(IsEnabledAccept));
            OnPropertyChanged(nameof(ImportParametersCount));
        }

        private void Search()
        {
            if (string.IsNullOrEmpty(SearchValue))
            {
                foreach (var param in Parameters)
                {
                    param.IsVisible = true;
                }
            }
            else
            {
                foreach (var param in Parameters)
                {
                    // A case-insensitive substring match on Name.
                    param.IsVisible = param.Name.IndexOf(SearchValue, System.StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        }
    }
}
