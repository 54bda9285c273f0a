using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Категория в списке отмеченного: ее параметры с отмеченными значениями
    /// </summary>
    public class ShortRevitCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShortRevitCategory"/> class.
        /// </summary>
        /// <param name="revitCategory">Категория дерева</param>
        public ShortRevitCategory(RevitCategory revitCategory)
        {
            Id = revitCategory.Id;
            DisplayName = revitCategory.DisplayName;
            SystemTypeName = revitCategory.SystemTypeName;
        }

        /// <summary>
        /// Удален последний параметр: категорию пора убрать из списка
        /// </summary>
        public event EventHandler OnAllParametersRemoved;

        /// <summary>
        /// Идентификатор категории (null - элементы без категории)
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Имя категории
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Системное имя типа элементов
        /// </summary>
        public string SystemTypeName { get; }

        /// <summary>
        /// Параметры с отмеченными значениями
        /// </summary>
        public ObservableCollection<ShortRevitParameter> Parameters { get; } = new ObservableCollection<ShortRevitParameter>();

        /// <summary>
        /// Добавить параметр
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public void AddParameter(ShortRevitParameter parameter) => Parameters.Add(parameter);

        /// <summary>
        /// Убрать параметр, у которого не осталось отмеченных значений
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public void RemoveParameter(ShortRevitParameter parameter)
        {
            parameter.Detach();
            Parameters.Remove(parameter);
            if (Parameters.Count == 0)
                OnAllParametersRemoved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Отписаться от параметров дерева
        /// </summary>
        public void Detach()
        {
            foreach (var parameter in Parameters)
                parameter.Detach();
        }

        /// <summary>
        /// Элементы отмеченных значений всех параметров
        /// </summary>
        public IEnumerable<ElementId> GetElementsIds() =>
            Parameters.SelectMany(p => p.ParameterValues).SelectMany(v => v.ElementIds).Distinct();
    }
}
