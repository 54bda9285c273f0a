namespace mprViewTemplateManager.Models
{
    using System;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Параметр копирования
    /// </summary>
    public class CopyParamItem : ObservableObject
    {
        private readonly Action _onChanged;
        private bool _isSelected;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="CopyParamItem"/>
        /// </summary>
        /// <param name="paramId">Идентификатор параметра</param>
        /// <param name="name">Имя</param>
        /// <param name="groupName">Группа параметров (для отображения)</param>
        /// <param name="order">Порядок отображения</param>
        /// <param name="isControlledBySource">Возвращает или задает признак, что параметр отслеживается шаблоном источника на предмет контроля</param>
        /// <param name="onChanged">Действие, которое следует выполнить после изменения признака выделения параметра - во всех элементах коллекции</param>
        public CopyParamItem(ElementId paramId, string name, string groupName, int order, bool isControlledBySource, Action onChanged)
        {
            ParamId = paramId;
            Name = name;
            GroupName = groupName;
            Order = order;
            IsControlledBySource = isControlledBySource;
            _onChanged = onChanged;
            // Parameters the source controls start out selected for copying.
            _isSelected = isControlledBySource;
        }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public ElementId ParamId { get; }

        /// <summary>
        /// Название параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Название группы
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Порядок отображения группы
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Возвращает или задает признак, что параметр отслеживается источником на предмет контроля
        /// </summary>
        public bool IsControlledBySource { get; }

        /// <summary>
        /// Текст подсказки для маркера состояния контроля у источника
        /// </summary>
        public string SourceStateToolTip => IsControlledBySource
            ? Language.GetItem("t52")
            : Language.GetItem("t53");

        /// <summary>
        /// Возвращает или задает признак выделения параметра
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // Called on every change so the owner can recompute state that depends on the
                // whole collection.
                _onChanged?.Invoke();
            }
        }
    }
}
