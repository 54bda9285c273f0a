/*
 * Presents one template parameter's "controlled" flag across a set of selected view template
 * wrappers as a three-state value: true when every wrapper controls it, false when none does, and
 * null when they disagree. Assigning true or false through IsControlled writes that value into
 * every wrapper and then runs the change callback. RefreshState recomputes the value from the
 * wrappers without writing anything back. The wrapper list is fixed at construction, so the same
 * set is both read and written.
 */
namespace mprViewTemplateManager.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Параметр контроля
    /// </summary>
    public class ControlledParamItem : ObservableObject
    {
        /// <summary>
        /// The same list is used for reading the common state and for writing changes; it is never
        /// replaced after construction.
        /// </summary>
        private readonly IReadOnlyList<ViewTemplateWrapper> _viewTemplates;
        private readonly ElementId _paramId;
        private readonly Action _onChanged;
        /// <summary>
        /// Null means the wrappers disagree.
        /// </summary>
        private bool? _isControlled;

        public ControlledParamItem(
            ElementId paramId,
            string name,
            string groupName,
            int order,
            IReadOnlyList<ViewTemplateWrapper> viewTemplates,
            Action onChanged)
        {
            _paramId = paramId;
            Name = name;
            GroupName = groupName;
            Order = order;
            _viewTemplates = viewTemplates;
            _onChanged = onChanged;
            // The initial state is read straight into the field, so building the item neither
            // writes to the templates nor calls the callback.
            _isControlled = GetCommonState();
        }

        /// <summary>
        /// Название параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Название группы
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Порядок отображения группы в списке активных параметров
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Признак: отслеживается ли параметр для выбранных шаблонов на предмет контроля. Устанавливается одновременно во все выбранные шаблоны.
        /// </summary>
        public bool? IsControlled
        {
            get => _isControlled;
            set
            {
                if (value == _isControlled)
                    return;
                _isControlled = value;
                OnPropertyChanged(nameof(IsControlled));
                // A null value, such as the indeterminate state of a three-state checkbox, only
                // updates the shown value: nothing is written to the templates and the callback is
                // skipped.
                if (value == null)
                    return;
                foreach (var viewTemplate in _viewTemplates)
                {
                    viewTemplate.SetParamControlled(_paramId, value.Value);
                }

                // The callback runs once, after every wrapper has been updated.
                _onChanged?.Invoke();
            }
        }

        /// <summary>
        /// Обновляет состояние параметра по выбранным шаблонам
        /// </summary>
        public void RefreshState()
        {
            // Sets the field instead of the property, so a refresh never writes back to the
            // templates or triggers the callback.
            _isControlled = GetCommonState();
            OnPropertyChanged(nameof(IsControlled));
        }

        private bool? GetCommonState()
        {
            // With an empty wrapper list, All returns true, so the state is true. Each check asks
            // every wrapper again.
            if (_viewTemplates.All(t => t.IsParamControlled(_paramId)))
                return true;

            if (_viewTemplates.All(t => !t.IsParamControlled(_paramId)))
                return false;

            return null;
        }
    }
}
