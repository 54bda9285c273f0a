/*
 * Holds one material class entry for a filter list: a fixed display name plus two bindable check
 * flags, both starting as true. Each setter returns early when the value is unchanged, so change
 * notifications fire only on real changes. ToString returns the display name, so controls that
 * render items as text show that name.
 */
namespace mprMaterialManager.Models
{
    using ModPlusAPI.Mvvm;

    /// <summary>Элемент фильтра по классам материалов</summary>
    public class MaterialClassFilterItem : ObservableObject
    {
        private bool _isChecked = true;
        /// <summary>
        /// Kept independently of _isChecked. Nothing in this class copies one flag into the other.
        /// </summary>
        private bool _isTempChecked = true;

        /// <summary>Инициализирует новый экземпляр класса <see cref="MaterialClassFilterItem"/>.</summary>
        /// <param name="displayName">Отображаемое имя</param>
        public MaterialClassFilterItem(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>Отображаемое имя</summary>
        public string DisplayName { get; }

        /// <summary>Показывается?</summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Временный статус показа</summary>
        public bool IsTempChecked
        {
            get => _isTempChecked;
            set
            {
                if (_isTempChecked == value)
                    return;
                _isTempChecked = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
