/*
 * Base tab view-model that keeps a shared observable collection of table parameters and a filtered
 * ListCollectionView over it. The constructor wires the collection so that each added parameter
 * gets a PropertyChanged subscription and a status from the main context's shared parameter file
 * context, and each removed one loses that subscription. Property changes go to the overridable
 * OnParameterPropertyChanged, which refreshes the view when IsVisible changes. Typing a search
 * string also refreshes the view. When the current shared parameter file changes, the status of
 * every listed parameter is recomputed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using dalnoRex.Enums;
using dalnoRex.Models.ParameterModels;
using dalnoRex.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Базовый класс для контекстов вкладок
    /// </summary>
    public abstract class BasePartContext : ObservableObject
    {
        private string _searchString = string.Empty;

        /// <summary>
        /// Инициализация нового экземпляра <see cref="BasePartContext"/>
        /// </summary>
        /// <param name="mainContext">Основной контекст</param>
        protected BasePartContext(MainContext mainContext)
        {
            MainContext = mainContext;
            // Subscribing here means a switch of shared parameter file later re-evaluates all
            // parameters already in the list, not just new ones.
            mainContext.SpfContext.CurrentSpfChanged += SpfContextOnCurrentSpfChanged;
            Parameters = new ObservableCollection<BaseTableParameter>();
            // Only Add and Remove actions are handled, so removal must go through Remove or
            // RemoveAt for the handler to detach subscriptions.
            Parameters.CollectionChanged += (_, args) =>
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (args.NewItems != null)
                    {
                        foreach (var o in args.NewItems.OfType<BaseTableParameter>())
                        {
                            o.PropertyChanged += ParameterOnPropertyChanged;
                            // Status is set at the moment of adding, so a new parameter reflects
                            // the file that is current at that time.
                            mainContext.SpfContext.SetParameterStatus(o);
                        }
                    }
                }
                else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    if (args.OldItems != null)
                    {
                        foreach (var o in args.OldItems.OfType<BaseTableParameter>())
                        {
                            o.PropertyChanged -= ParameterOnPropertyChanged;
                        }
                    }
                }
            };
            // The filter runs for each item on every Refresh, so header filter visibility and
            // search text are applied together.
            ParametersView = new ListCollectionView(Parameters)
            {
                Filter = SearchParameter
            };
            CreationTypeHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetCommonItem("type"),
                "CreationType",
                "IsVisibleByCreateType",
                false);
        }

        /// <summary>
        /// Возникает при выполнении основного действия вкладки
        /// </summary>
        public event EventHandler<PartContextType> Executed;

        /// <summary>
        /// Основной контекст
        /// </summary>
        public MainContext MainContext { get; }

        /// <summary>
        /// Параметры
        /// </summary>
        protected ObservableCollection<BaseTableParameter> Parameters { get; }

        /// <summary>
        /// Представление коллекции параметров
        /// </summary>
        public ListCollectionView ParametersView { get; protected set; }

        /// <summary>
        /// Контекст фильтра области создания параметра
        /// </summary>
        public HeaderFilterContext CreationTypeHeaderContext { get; }

        /// <summary>
        /// Строка поиска
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
                RefreshView();
            }
        }

        /// <summary>
        /// Очистить все параметры
        /// </summary>
        protected void ClearParameters()
        {
            // Items are removed one at a time, so each removal raises a Remove notification and
            // its PropertyChanged handler is detached. Walking from the end keeps the remaining
            // indices valid while the count shrinks.
            for (var i = Parameters.Count - 1; i >= 0; i--)
            {
                Parameters.RemoveAt(i);
            }
        }

        /// <summary>
        /// Действия, вызываемые при событии PropertyChanged в параметре
        /// </summary>
        /// <param name="parameter">Параметр, где возникло событие</param>
        /// <param name="propertyName">Имя свойства</param>
        protected virtual void OnParameterPropertyChanged(BaseTableParameter parameter, string propertyName)
        {
            if (propertyName == nameof(BaseTableParameter.IsVisible))
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Фильтрация параметров в ListCollectionView для поиска
        /// </summary>
        /// <param name="o">Объект фильтрации</param>
        /// <returns>Вернет <c>true</c> если параметр проходит фильтрацию</returns>
        protected virtual bool SearchParameter(object o)
        {
            // Items hidden by header filters (IsVisible false) are dropped before the search text
            // is checked, and an empty search shows every visible item.
            if (o is not BaseTableParameter parameter)
                return false;
            if (!parameter.IsVisible)
                return false;
            if (string.IsNullOrEmpty(SearchString))
                return true;
            // The match is a case-insensitive substring of either the name or the GUID text, so
            // "wall" matches a parameter named "Wall Height".
            return parameter.Name.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1 ||
                   parameter.GuidString.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Возникает при выполнении основного действия вкладки
        /// </summary>
        /// <param name="partContextType">Тип контекста</param>
        protected void InvokeExecutedEvent(PartContextType partContextType)
        {
            // Invoking with a null check means raising the event with no subscribers does nothing.
            Executed?.Invoke(this, partContextType);
        }

        private void RefreshView()
        {
            // ListCollectionView does not allow Refresh while an item edit is open, so the pending
            // edit is committed first.
            ParametersView.CommitEdit();
            ParametersView.Refresh();
        }

        private void ParameterOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only BaseTableParameter instances are ever subscribed, so the cast of sender holds.
            OnParameterPropertyChanged((BaseTableParameter)sender, e.PropertyName);
        }

        private void SpfContextOnCurrentSpfChanged(object sender, SpfFile e)
        {
            // Обработать все параметры с учётом нового файла общих параметров
            foreach (var parameter in Parameters)
            {
                MainContext.SpfContext.SetParameterStatus(parameter);
            }
        }
    }
}
