/*
 * Base view model for one annotation kind, such as dimensions, elevations or tags. It holds a
 * display name, a Proceed flag, an offset mode and an observable list of per-category settings.
 * Subclasses supply the allowed categories, the add command, creation of category entries and
 * GetState, which saves settings. SetState restores settings in a fixed order: scalar flags first,
 * then the category list is cleared and rebuilt through the subclass's AddCategoryConfiguration.
 * Each rebuilt entry then gets its own saved values through CategoryConfiguration.SetState. The
 * setters raise change notifications only when the value really changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace elveRa.ViewModels.Configurations
{
    /// <summary>
    /// Конфигурация для простановки аннотаций
    /// </summary>
    public abstract class AnnotateConfiguration : ObservableObject
    {
        private bool _proceed;
        /// <summary>
        /// The default offset mode is FromElement until SetState or the user changes it.
        /// </summary>
        private AnnotateOffsetFrom _offsetFrom = AnnotateOffsetFrom.FromElement;
        
        #region Implementation of AnnotateConfiguration

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AnnotateConfiguration"/>.
        /// </summary>
        /// <param name="displayName">Имя, отображаемое в интерфейсе</param>
        protected AnnotateConfiguration(string displayName)
        {
            DisplayName = displayName;
            // Created once and never replaced, so bindings to the collection see adds and removes
            // through its change notifications.
            CategoryConfigurations = new ObservableCollection<CategoryConfiguration>();
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Список категорий для проставления
        /// </summary>
        public ObservableCollection<CategoryConfiguration> CategoryConfigurations { get; }
        
        /// <summary>
        /// Разрешённые категории
        /// </summary>
        public abstract List<RevitBuiltInCategory> AllowableCategories { get; }

        /// <summary>
        /// Возможность процесса
        /// </summary>
        public bool Proceed
        {
            get => _proceed;
            set
            {
                if (_proceed == value)
                    return;
                _proceed = value;
                OnPropertyChanged(nameof(Proceed));
            }
        }

        /// <summary>
        /// Смещать аннотацию
        /// </summary>
        public AnnotateOffsetFrom OffsetFrom
        {
            get => _offsetFrom;
            set
            {
                if (_offsetFrom == value)
                    return;
                _offsetFrom = value;
                OnPropertyChanged(nameof(OffsetFrom));
            }
        }

        /// <summary>
        /// Добавить категорию
        /// </summary>
        public abstract ICommand AddCategoryConfigurationCommand { get; }
        
        /// <summary>
        /// Добавить категорию
        /// </summary>
        /// <param name="builtInCategory">Встроенная категория</param>
        /// <param name="categorySpecifiedState">Специфичное состояние</param>
        public abstract CategoryConfiguration AddCategoryConfiguration(BuiltInCategory builtInCategory, CategorySpecifiedState categorySpecifiedState);
        
        /// <summary>
        /// Удалить категорию
        /// </summary>
        public ICommand RemoveCategoryConfigurationCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand. The lambda removes the
                // CommandParameter from the list.
                return new RelayCommand<CategoryConfiguration>(
                    configuration =>
                    {
                        // ObservableCollection.Remove returns false and changes nothing when the
                        // item is not in the list, so a stale parameter is harmless here.
                        CategoryConfigurations.Remove(configuration);
                    });
            }
        }

        /// <summary>
        /// Получить состояние
        /// </summary>
        public abstract AnnotationConfigurationState GetState();
        
        /// <summary>
        /// Restores the settings kept in state. Proceed and OffsetFrom are set before the list is
        /// rebuilt, and each category is created from its saved category and specified state before
        /// its own values are applied.
        /// </summary>
        public virtual void SetState(AnnotationConfigurationState state)
        {
            Proceed = state.Proceed;
            OffsetFrom = state.OffsetFrom;
            // Clearing first drops entries left from the previous state, so the category list
            // reflects only the incoming state.
            CategoryConfigurations.Clear();
            foreach (CategoryConfigurationState categoryConfigurationState in state.CategoryConfigurationStates)
            {
                CategoryConfiguration categoryConfiguration = AddCategoryConfiguration(categoryConfigurationState.RevitBuiltInCategory, categoryConfigurationState.CategorySpecifiedState);
                // A subclass may return null for a category it does not create, and that saved
                // entry is then skipped instead of stopping the restore.
                if (categoryConfiguration == null)
                    continue;
                categoryConfiguration.SetState(categoryConfigurationState);
            }
        }
        #endregion
    }
}
