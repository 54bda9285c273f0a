namespace mprViewTemplateManager.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Общее значение параметра
    /// </summary>
    public abstract class CommonValue : ObservableObject
    {
        private bool _isDifferent;

        private static string DifferentValueHint => Language.GetItem("t51");

        /// <summary>
        /// Перечень обёрток шаблонов выбранных элементов
        /// </summary>
        protected IReadOnlyList<ViewTemplateWrapper> ViewTemplates { get; private set; } = Array.Empty<ViewTemplateWrapper>();

        /// <summary>
        /// Признак: различаются ли значения параметра у выбранных шаблонов
        /// </summary>
        public bool IsDifferent
        {
            get => _isDifferent;
            protected set
            {
                if (value == _isDifferent)
                    return;
                _isDifferent = value;
                OnPropertyChanged(nameof(IsDifferent));
                OnPropertyChanged(nameof(Hint));
            }
        }

        /// <summary>
        /// Подсказка о различии значений либо null
        /// </summary>
        public string Hint => IsDifferent ? DifferentValueHint : null;

        /// <summary>
        /// Обновляет значение параметра на основе перечисленных обёрток шаблонов
        /// </summary>
        /// <param name="viewTemplates">Выбранные шаблоны</param>
        public void Refresh(IReadOnlyList<ViewTemplateWrapper> viewTemplates)
        {
            ViewTemplates = viewTemplates;
            RefreshValue();
        }

        /// <summary>
        /// Обновляет значение параметра на основе перечисленных обёрток шаблонов
        /// </summary>
        protected abstract void RefreshValue();
    }

    /// <summary>
    /// Общее значение параметра заданного типа
    /// </summary>
    /// <typeparam name="T">Тип значения параметра</typeparam>
    public class CommonValue<T> : CommonValue
    {
        private readonly Func<ViewTemplateWrapper, T> _getValue;
        private readonly Action<ViewTemplateWrapper, T> _setValue;
        private readonly Action _onChanged;
        private readonly Func<bool> _isSuppressed;
        private T _value;

        public CommonValue(
            Func<ViewTemplateWrapper, T> getValue,
            Action<ViewTemplateWrapper, T> setValue,
            Action onChanged,
            Func<bool> isSuppressed)
        {
            _getValue = getValue;
            _setValue = setValue;
            _onChanged = onChanged;
            _isSuppressed = isSuppressed;
        }

        /// <summary>
        /// Текущее значение. Его установка одновременно обновляет настройку в соответствующем параметре выбранных шаблонов
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                // Writes are ignored while suppressed, for example during a refresh, or when
                // nothing is selected, so a UI binding cannot push values back.
                if (_isSuppressed() || ViewTemplates.Count == 0)
                    return;

                // Null is ignored, so a mixed state shown as default cannot be written to the
                // templates as a value.
                if (value == null || Equals(value, _value))
                    return;

                _value = value;
                // After a write, all selected templates hold the same value, so the mixed flag is
                // cleared.
                IsDifferent = false;
                OnPropertyChanged(nameof(Value));
                // The new value is written to every selected template in list order; _onChanged
                // runs only after all of them.
                foreach (var target in ViewTemplates)
                    _setValue(target, value);

                _onChanged?.Invoke();
            }
        }

        /// <inheritdoc />
        protected override void RefreshValue()
        {
            if (ViewTemplates.Count == 0)
            {
                IsDifferent = false;
                // Refresh writes the field directly and not through Value, so the templates are
                // never changed.
                _value = default;
            }
            else
            {
                var first = _getValue(ViewTemplates[0]);
                var areEqual = ViewTemplates.All(t => Equals(_getValue(t), first));
                IsDifferent = !areEqual;
                // Mixed values show as default together with IsDifferent set to true.
                _value = areEqual ? first : default;
            }

            OnPropertyChanged(nameof(Value));
        }
    }
}
