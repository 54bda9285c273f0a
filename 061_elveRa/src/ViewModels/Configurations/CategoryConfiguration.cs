/*
 * Base view model for one category inside an annotation configuration. It holds the category, the
 * element types offered for it, the chosen type, a selection flag and an offset mode. Subclasses
 * implement GetState to save these settings, and SetState restores them by matching the saved
 * element type by display name. Setters notify only on real changes so bindings are not refreshed
 * needlessly.
 */
using System.Collections.Generic;
using System.Linq;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using ModPlusAPI.Mvvm;

namespace elveRa.ViewModels.Configurations
{
    /// <summary>
    /// Конфигурация категории
    /// </summary>
    public abstract class CategoryConfiguration : ObservableObject
    {
        private bool _isSelected;
        private RevitElementType _selectedElementType;
        private AnnotateOffsetFrom _offsetFrom;

        #region Implementation of CategoryConfiguration

        /// <summary>
        /// Получить состояние
        /// </summary>
        public abstract CategoryConfigurationState GetState();
        
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CategoryConfiguration"/>.
        /// </summary>
        /// <param name="revitBuiltInCategory">Категория</param>
        /// <param name="elementTypes">Типы элементов</param>
        protected CategoryConfiguration(RevitBuiltInCategory revitBuiltInCategory, List<RevitElementType> elementTypes)
        {
            RevitBuiltInCategory = revitBuiltInCategory;
            ElementTypes = elementTypes;
            // The first element type becomes the default choice. An empty list leaves
            // SelectedElementType null, and MainContext then rejects processing while the category
            // is selected.
            SelectedElementType = elementTypes.FirstOrDefault();
        }

        /// <summary>
        /// Выбрана
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Категория
        /// </summary>
        public RevitBuiltInCategory RevitBuiltInCategory { get; }

        /// <summary>
        /// Типы элементов
        /// </summary>
        public IEnumerable<RevitElementType> ElementTypes { get; }

        /// <summary>
        /// Выбранный тип элементов
        /// </summary>
        public RevitElementType SelectedElementType
        {
            get => _selectedElementType;
            set
            {
                if (_selectedElementType == value)
                    return;
                _selectedElementType = value;
                OnPropertyChanged(nameof(SelectedElementType));
            }
        }
        
        /// <summary>
        /// Offset setting at category level; it starts at the enum's default value, since the
        /// constructor does not set it.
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
        /// Applies the saved flags, then restores the element type only if one still exists with
        /// the saved display name.
        /// </summary>
        public virtual void SetState(CategoryConfigurationState state)
        {
            IsSelected = state.IsSelected;
            OffsetFrom = state.OffsetFrom;
            // Types are matched by DisplayName, not by reference, because the saved state holds a
            // name. If the saved type "A" is no longer offered, no match is found and the
            // constructor's default choice stays selected.
            RevitElementType selectedElementType = ElementTypes.FirstOrDefault(t => t.DisplayName == state.SelectedElementType);
            if (selectedElementType != null)
                SelectedElementType = selectedElementType;
        }
        #endregion
    }
}
