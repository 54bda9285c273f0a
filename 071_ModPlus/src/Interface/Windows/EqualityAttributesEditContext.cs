namespace ModPlus.Interface.Windows
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Controls;
    using Enums;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Контекст окна условий фильтра по атрибутам (<see cref="EqualityAttributesEditWindow"/>). Условия
    /// правятся в копиях; фильтр забирает их, когда окно закрыто с подтверждением
    /// </summary>
    public class EqualityAttributesEditContext : ObservableObject
    {
        private AllAny _equalityAttributesMatchType;

        /// <summary>
        /// Контекст окна условий
        /// </summary>
        /// <param name="equalityAttributes">Условия фильтра</param>
        /// <param name="equalityAttributesMatchType">Сколько условий должно выполняться</param>
        /// <param name="entityTypeAttributesItems">Атрибуты типов объектов для выбора имени атрибута</param>
        /// <param name="maximumCount">Наибольшее число условий (0 - без ограничения)</param>
        /// <param name="allowGroups">Можно добавлять группы условий</param>
        public EqualityAttributesEditContext(
            IEnumerable<EqualityAttribute> equalityAttributes,
            AllAny equalityAttributesMatchType,
            List<EntityTypeAttributesItem> entityTypeAttributesItems,
            int maximumCount,
            bool allowGroups)
        {
            EqualityAttributes = new ObservableCollection<EqualityAttribute>(equalityAttributes.Select(a => a.Clone()));
            _equalityAttributesMatchType = equalityAttributesMatchType;
            EntityTypeAttributesItems = entityTypeAttributesItems;
            MaximumCount = maximumCount;
            AllowGroups = allowGroups;
        }

        /// <summary>
        /// Условия
        /// </summary>
        public ObservableCollection<EqualityAttribute> EqualityAttributes { get; }

        /// <summary>
        /// Сколько условий должно выполняться
        /// </summary>
        public AllAny EqualityAttributesMatchType
        {
            get => _equalityAttributesMatchType;
            set
            {
                if (_equalityAttributesMatchType == value)
                    return;
                _equalityAttributesMatchType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Атрибуты типов объектов
        /// </summary>
        public List<EntityTypeAttributesItem> EntityTypeAttributesItems { get; }

        /// <summary>
        /// Наибольшее число условий (0 - без ограничения)
        /// </summary>
        public int MaximumCount { get; }

        /// <summary>
        /// Можно добавлять группы условий
        /// </summary>
        public bool AllowGroups { get; }

        /// <summary>
        /// Добавить условие
        /// </summary>
        public ICommand AddEqualityAttributeCommand => new RelayCommand(
            () => EqualityAttributes.Add(new EqualityAttribute()),
            _ => CanAdd());

        /// <summary>
        /// Добавить группу условий
        /// </summary>
        public ICommand AddGroupCommand => new RelayCommand(
            () => EqualityAttributes.Add(new EqualityAttribute { IsGroup = true }),
            _ => AllowGroups && CanAdd());

        /// <summary>
        /// Удалить условие
        /// </summary>
        public ICommand RemoveEqualityAttributeCommand => new RelayCommand<EqualityAttribute>(
            attribute => EqualityAttributes.Remove(attribute));

        private bool CanAdd() => MaximumCount <= 0 || EqualityAttributes.Count < MaximumCount;
    }
}
