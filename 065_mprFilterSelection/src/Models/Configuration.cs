/*
 * A named configuration tied to a view type, holding an editable list of filters and commands to
 * add, remove and duplicate them. When the function is not registered as bought, only three
 * filters are allowed. Adding a fourth is refused with a message, and HideNotAllowedFilters moves
 * any filter past the third into a private list. RestoreNotAllowedFilters appends those back at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using mprFilterSelection.Enums;
using mprFilterSelection.UI;

namespace mprFilterSelection.Models
{
    /// <summary>
    /// Конфигурация фильтров
    /// </summary>
    public class Configuration : ObservableObject, ICloneable<Configuration>
    {
        private string _name;
        private ViewType _viewType;
        /// <summary>
        /// Keeps the filters hidden by HideNotAllowedFilters until they are restored; Clone copies
        /// them along with the visible filters.
        /// </summary>
        private List<Filter> _notLoadedFilters = new List<Filter>();

        /// <summary>
        /// Starts as a new Guid, and Clone does not copy it, so each copy gets its own identity.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public ViewType ViewType
        {
            get => _viewType;
            set
            {
                if (_viewType == value)
                    return;
                _viewType = value;
                OnPropertyChanged(nameof(ViewType));
            }
        }

        public ObservableCollection<Filter> Filters { get; set; } = new ObservableCollection<Filter>();

        public ICommand AddFilterCommand
        {
            get
            {
                return new RelayCommand<SettingsWindow>(
                    win =>
                        SafeExecute.Execute(
                            () =>
                            {
                                // Example: when not bought and three filters already exist, a
                                // message is shown instead of adding a fourth.
                                if (!Registration.IsFunctionBought(ModPlusConnector.Instance) && Filters.Count >= 3)
                                {
                                    ModPlusStyle.Controls.Dialogs.DialogManager.ShowMessageAsync(
                                        win,
                                        Language.GetItem("t2"));
                                    return;
                                }

                                Filters.Add(new Filter());
                            }));
            }
        }

        public ICommand RemoveFilterCommand
        {
            get
            {
                return new RelayCommand<Filter>(
                    filter => SafeExecute.Execute(() => Filters.Remove(filter)));
            }
        }

        public ICommand CloneFilterCommand
        {
            get
            {
                return new RelayCommand<Filter>(
                    filter => SafeExecute.Execute(
                        () =>
                        {
                            // The copy gets " copy" appended to its name (a null name becomes "
                            // copy") and is inserted right after the original.
                            var clone = filter.Clone();
                            clone.Name += " copy";
                            Filters.Insert(Filters.IndexOf(filter) + 1, clone);
                        }));
            }
        }

        public void HideNotAllowedFilters()
        {
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                // Filters are gathered first and removed afterwards, because removing inside the
                // index loop would shift later items. Example: with five filters, indices 3 and 4
                // are moved and three remain.
                for (var i = 0; i < Filters.Count; i++)
                {
                    if (i >= 3)
                        _notLoadedFilters.Add(Filters[i]);
                }

                foreach (var filter in _notLoadedFilters)
                {
                    Filters.Remove(filter);
                }
            }
        }

        /// <summary>
        /// The hidden filters were the tail of the list, so appending them in stored order puts
        /// them back in their former positions.
        /// </summary>
        public void RestoreNotAllowedFilters()
        {
            foreach (var filter in _notLoadedFilters)
            {
                Filters.Add(filter);
            }
        }

        public Configuration Clone()
        {
            return new Configuration
            {
                Name = Name,
                _notLoadedFilters = _notLoadedFilters.Select(f => f.Clone()).ToList(),
                Filters = new ObservableCollection<Filter>(Filters.Select(f => f.Clone())),
                ViewType = ViewType
            };
        }
    }
}
