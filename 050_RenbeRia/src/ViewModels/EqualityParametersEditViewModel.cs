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
    /// выбора и специфические параметры, которые разрешены элементом управления
    /// </summary>
    public class EqualityParametersEditViewModel : ObservableObject
    {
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
            EqualityParameterValues = new ObservableCollection<EqualityParameterValue>(
                filter.EqualityParameters.Select(p => p.Clone()));
            EqualityParametersMatchType = filter.EqualityParametersMatchType;
            MaximumCount = filter.EqualityParametersMaximumCount;
            ParameterNamesByCategories = parameterNamesByCategories ?? new List<CategoryParameterNamesItem>();
            SpecificParameters = new List<string>();
            if (includeId)
                SpecificParameters.Add("[Id]");
            if (includeZ)
                SpecificParameters.Add("[Z]");
            if (includeParentGroupAndAssembly)
                SpecificParameters.AddRange(new[] { "[Group]", "[Assembly]" });
            if (includeDocumentTitle)
                SpecificParameters.Add("[Document]");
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
        /// Специфические параметры для выбора
        /// </summary>
        public List<string> SpecificParameters { get; }

        /// <summary>
        /// Наибольшее число условий (0 - без ограничения)
        /// </summary>
        public int MaximumCount { get; }

        /// <summary>
        /// Добавить условие (пока их меньше наибольшего числа)
        /// </summary>
        public ICommand AddConditionCommand => new RelayCommand(
            () => EqualityParameterValues.Add(new EqualityParameterValue()),
            _ => MaximumCount <= 0 || EqualityParameterValues.Count < MaximumCount);

        /// <summary>
        /// Удалить условие
        /// </summary>
        public ICommand RemoveConditionCommand => new RelayCommand<EqualityParameterValue>(value =>
            EqualityParameterValues.Remove(value));
    }
}
