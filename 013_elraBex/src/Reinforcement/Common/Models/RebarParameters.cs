namespace Reinforcement.Common.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;

    /// <summary>
    /// Значения параметров, задаваемые создаваемым арматурным стержням (сохраняются вместе с данными армирования)
    /// </summary>
    public class RebarParameters : ICloneable<RebarParameters>
    {
        /// <summary>
        /// Параметры (имя и значение)
        /// </summary>
        public List<RebarParameterValue> Values { get; set; } = new List<RebarParameterValue>();

        /// <inheritdoc />
        public RebarParameters Clone()
        {
            return new RebarParameters
            {
                Values = Values.Select(v => new RebarParameterValue { Name = v.Name, Value = v.Value }).ToList()
            };
        }

        /// <summary>
        /// Задать значения параметров элементу. Параметр, который не найден, только для чтения или не принял
        /// значение, попадает в результаты как предупреждение
        /// </summary>
        /// <param name="element">Элемент (арматурный стержень)</param>
        /// <param name="resultService">Результаты работы</param>
        public void ApplyToElement(Element element, ResultService resultService)
        {
            foreach (var value in Values.Where(v => !string.IsNullOrEmpty(v.Name)))
            {
                var parameter = element.LookupParameter(value.Name);
                var isSet = parameter is { IsReadOnly: false } && parameter.StorageType switch
                {
                    StorageType.String => parameter.Set(value.Value ?? string.Empty),
                    StorageType.Integer => int.TryParse(value.Value, out var i) && parameter.Set(i),
                    _ => parameter.SetValueString(value.Value ?? string.Empty)
                };
                if (!isSet)
                    resultService.Add($"{value.Name} = {value.Value}", element.Id.ToString(), ResultItemType.Warning);
            }
        }
    }

    /// <summary>
    /// Значение параметра арматурного стержня
    /// </summary>
    public class RebarParameterValue
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Значение (строкой, в единицах документа)
        /// </summary>
        public string Value { get; set; }
    }
}
