using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using mprContextFilter.Enums;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Параметр в списке отмеченного: отмеченные значения одноименного параметра дерева (одного или
    /// нескольких, если параметр повторяется в ветках дерева), обновляемые при изменении отметок
    /// </summary>
    public class ShortRevitParameter
    {
        private readonly ShortRevitCategory _parentCategory;
        private readonly List<RevitParameter> _sources = new List<RevitParameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ShortRevitParameter"/> class.
        /// </summary>
        /// <param name="parentCategory">Категория в списке отмеченного</param>
        /// <param name="revitParameter">Параметр дерева</param>
        public ShortRevitParameter(ShortRevitCategory parentCategory, RevitParameter revitParameter)
        {
            _parentCategory = parentCategory;
            ParameterName = revitParameter.ParameterName;
            Guid = revitParameter.Guid;
            FromType = revitParameter.FromType;
            IsForSelectAllCategory = revitParameter.IsForSelectAllCategory;
            AddParameterValues(revitParameter);
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// Guid общего параметра
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Параметр типа
        /// </summary>
        public bool FromType { get; }

        /// <summary>
        /// Строка "выбрать всю категорию"
        /// </summary>
        public bool IsForSelectAllCategory { get; }

        /// <summary>
        /// Отмеченные значения
        /// </summary>
        public ObservableCollection<ShortRevitParameterValue> ParameterValues { get; } = new ObservableCollection<ShortRevitParameterValue>();

        /// <summary>
        /// Взять отмеченные значения еще одного такого же параметра дерева и следить за их отметками
        /// </summary>
        /// <param name="revitParameter">Параметр дерева</param>
        public void AddParameterValues(RevitParameter revitParameter)
        {
            if (!_sources.Contains(revitParameter))
            {
                _sources.Add(revitParameter);
                revitParameter.OnParameterValueCheckedStatusChanged += RevitParameterOnValueCheckedStatusChanged;
            }

            Update();
        }

        /// <summary>
        /// Отписаться от параметров дерева
        /// </summary>
        public void Detach()
        {
            foreach (var source in _sources)
                source.OnParameterValueCheckedStatusChanged -= RevitParameterOnValueCheckedStatusChanged;
            _sources.Clear();
        }

        private void RevitParameterOnValueCheckedStatusChanged(object sender, EventArgs e) => Update();

        /// <summary>
        /// Значения собираются заново: одно значение (вид и текст) из нескольких параметров дерева - одной
        /// строкой с их элементами. Без отмеченных значений параметр уходит из категории
        /// </summary>
        private void Update()
        {
            var values = _sources
                .SelectMany(s => s.ParameterValues)
                .Where(v => v.IsChecked == true)
                .GroupBy(v => (v.Kind, v.DisplayValue))
                .Select(g => new ShortRevitParameterValue(g.Key.DisplayValue, g.Key.Kind, g.SelectMany(v => v.ElementIds).Distinct().ToList()))
                .ToList();
            ParameterValues.Clear();
            foreach (var value in values)
                ParameterValues.Add(value);

            if (ParameterValues.Count == 0 && _parentCategory.Parameters.Contains(this))
                _parentCategory.RemoveParameter(this);
        }
    }
}
