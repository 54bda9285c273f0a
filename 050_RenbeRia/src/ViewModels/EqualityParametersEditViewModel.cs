using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Mvvm;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;

namespace RenbeRia.ViewModels
{
    /// <summary>
    /// Редактирование условий на параметры фильтра элементов: копии условий фильтра, имена параметров для
    /// выбора (с теми специфическими параметрами, которые разрешены элементом управления) и категории для
    /// выбора значений
    /// </summary>
    public class EqualityParametersEditViewModel : ObservableObject
    {
        private readonly ElementApplyFilter _filter;

        /// <summary>
        /// Initializes a new instance of the <see cref="EqualityParametersEditViewModel"/> class.
        /// </summary>
        public EqualityParametersEditViewModel(
            ElementApplyFilter filter,
            List<CategoryParameterNamesItem> parameterNamesByCategories,
            bool includeId,
            bool includeZ,
            bool includeParentGroupAndAssembly,
            bool includeCurtainWall,
            bool includeNestedFamily,
            bool includeParentFamily,
            bool includeAreaScheme,
            bool includeInMepSystem,
            bool includeInRebarSystem,
            bool includeDocumentTitle)
        {
            _filter = filter;
            EqualityParameterValues = new ObservableCollection<EqualityParameterValue>(
                filter.EqualityParameters.Select(p => p.Clone()));
            EqualityParametersMatchType = filter.EqualityParametersMatchType;
            MaximumCount = filter.EqualityParametersMaximumCount;
            ParameterNamesByCategories = parameterNamesByCategories ?? new List<CategoryParameterNamesItem>();
            Categories = filter.Categories.ToList();
            IncludeIdAsParameter = includeId;
            IncludeZAsParameter = includeZ;
            IncludeParentGroupAndAssemblyAsParameter = includeParentGroupAndAssembly;
            IncludeCurtainWallAsParameter = includeCurtainWall;
            IncludeNestedFamilyAsParameter = includeNestedFamily;
            IncludeParentFamilyAsParameter = includeParentFamily;
            IncludeAreaSchemeAsParameter = includeAreaScheme;
            IncludeInMEPSystemAsParameter = includeInMepSystem;
            IncludeInRebarSystemAsParameter = includeInRebarSystem;
            IncludeDocumentTitleAsParameter = includeDocumentTitle;
        }

        /// <summary>
        /// Условия
        /// </summary>
        public ObservableCollection<EqualityParameterValue> EqualityParameterValues { get; }

        /// <summary>
        /// Сочетание условий
        /// </summary>
        public AndOr EqualityParametersMatchType { get; set; }

        /// <summary>
        /// Имена параметров по категориям
        /// </summary>
        public List<CategoryParameterNamesItem> ParameterNamesByCategories { get; }

        /// <summary>
        /// Категории фильтра, по элементам которых собираются значения параметров
        /// </summary>
        public List<RevitBuiltInCategory> Categories { get; }

        /// <summary>
        /// В списке имен есть идентификаторы элемента и типа
        /// </summary>
        public bool IncludeIdAsParameter { get; }

        /// <summary>
        /// В списке имен есть отметки низа и верха
        /// </summary>
        public bool IncludeZAsParameter { get; }

        /// <summary>
        /// В списке имен есть группа и сборка
        /// </summary>
        public bool IncludeParentGroupAndAssemblyAsParameter { get; }

        /// <summary>
        /// В списке имен есть витраж
        /// </summary>
        public bool IncludeCurtainWallAsParameter { get; }

        /// <summary>
        /// В списке имен есть вложенные семейства
        /// </summary>
        public bool IncludeNestedFamilyAsParameter { get; }

        /// <summary>
        /// В списке имен есть родительское семейство
        /// </summary>
        public bool IncludeParentFamilyAsParameter { get; }

        /// <summary>
        /// В списке имен есть схема зон
        /// </summary>
        public bool IncludeAreaSchemeAsParameter { get; }

        /// <summary>
        /// В списке имен есть системы MEP
        /// </summary>
        public bool IncludeInMEPSystemAsParameter { get; }

        /// <summary>
        /// В списке имен есть система армирования
        /// </summary>
        public bool IncludeInRebarSystemAsParameter { get; }

        /// <summary>
        /// В списке имен есть имя документа
        /// </summary>
        public bool IncludeDocumentTitleAsParameter { get; }

        /// <summary>
        /// Наибольшее число условий (0 - без ограничения)
        /// </summary>
        public int MaximumCount { get; }

        /// <summary>
        /// Можно добавлять группы условий (фильтр их не запрещает)
        /// </summary>
        public bool AllowGroups => !_filter.DisableGroupEqualityParameters;

        /// <summary>
        /// Добавить условие (пока их меньше наибольшего числа)
        /// </summary>
        public ICommand AddConditionCommand => new RelayCommand(
            () => EqualityParameterValues.Add(new EqualityParameterValue()),
            _ => MaximumCount <= 0 || EqualityParameterValues.Count < MaximumCount);

        /// <summary>
        /// Добавить группу условий (пока их меньше наибольшего числа)
        /// </summary>
        public ICommand AddGroupCommand => new RelayCommand(
            () => EqualityParameterValues.Add(new EqualityParameterValue { IsGroup = true }),
            _ => AllowGroups && (MaximumCount <= 0 || EqualityParameterValues.Count < MaximumCount));

        /// <summary>
        /// Добавить условие в группу
        /// </summary>
        public ICommand AddSubConditionCommand => new RelayCommand<EqualityParameterValue>(group =>
            group.SubConditions.Add(new EqualityParameterValue()));

        /// <summary>
        /// Удалить условие или условие группы
        /// </summary>
        public ICommand RemoveConditionCommand => new RelayCommand<EqualityParameterValue>(value =>
        {
            if (!EqualityParameterValues.Remove(value))
                EqualityParameterValues.FirstOrDefault(g => g.SubConditions.Contains(value))?.SubConditions.Remove(value);
        });

        /// <summary>
        /// Принять правки: фильтр сохраняет свои объекты условий (находит их по UniqName), поэтому правки копий
        /// (и условия группы с их сочетанием) переносятся в них; новые и удаленные условия фильтр берет из
        /// <see cref="EqualityParameterValues"/>
        /// </summary>
        public void Accept()
        {
            foreach (var value in EqualityParameterValues)
            {
                var source = _filter.EqualityParameters.FirstOrDefault(p => p.UniqName == value.UniqName);
                if (source == null)
                    continue;
                source.Name = value.Name;
                source.EqualityType = value.EqualityType;
                source.StringValues = value.StringValues;
                source.SubConditions = value.SubConditions;
                source.SubConditionsMatchType = value.SubConditionsMatchType;
            }
        }
    }
}
