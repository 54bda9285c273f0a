using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace evtaFen.Model
{
    /// <summary>
    /// Текст перечня слоев типа по шаблону. Шаблон - текст параметра типа; группа в квадратных скобках перечисляет
    /// номера слоев (с 1, через точку или запятую) и заменяется строками этих слоев, остальной текст остается
    /// (первая строка с "^" - заголовок без номера). Без шаблона или без группы в нем - все слои по порядку после
    /// текста шаблона. Соседние слои из одного материала постоянной толщины объединяются в одну строку.
    /// </summary>
    internal static class LayerTemplate
    {
        private static readonly Regex LayerNumbersGroup = new Regex(@"\[(.+?)\]");

        /// <summary>
        /// Строки результата (с нумерацией по настройкам)
        /// </summary>
        /// <param name="type">Тип</param>
        /// <param name="settings">Настройки</param>
        /// <param name="materials">Имена материалов по их идентификаторам</param>
        /// <param name="formatLayer">Строка одного слоя</param>
        /// <param name="formatMerged">Строка объединенных слоев одного материала</param>
        public static string Build(
            BaseTypeWrapper type,
            BaseSettings settings,
            Dictionary<Autodesk.Revit.DB.ElementId, string> materials,
            Func<LayerWrapper, string, string> formatLayer,
            Func<IReadOnlyList<LayerWrapper>, string, string> formatMerged)
        {
            string LayersText(IEnumerable<LayerWrapper> layers) => string.Join("\r\n", Merge(layers.ToList()).Select(group =>
            {
                var name = materials != null && materials.TryGetValue(group[0].MaterialId, out var materialName) && !string.IsNullOrEmpty(materialName)
                    ? materialName
                    : group[0].MaterialName;
                return group.Count == 1 ? formatLayer(group[0], name) : formatMerged(group, name);
            }));

            string text;
            var template = type.HasTemplateParameterValue ? type.TemplateParameterValue.Replace("\r\n", "\n").Replace("\n", "\r\n") : string.Empty;
            var match = LayerNumbersGroup.Match(template);
            if (match.Success)
            {
                var layers = type.GetLayerNumbers(match.Groups[1].Value)
                    .Where(n => n >= 1 && n <= type.Layers.Count)
                    .Select(n => type.Layers[n - 1]);
                text = template.Substring(0, match.Index) + LayersText(layers) + template.Substring(match.Index + match.Length);
            }
            else
            {
                text = string.IsNullOrEmpty(template) ? LayersText(type.Layers) : template + "\r\n" + LayersText(type.Layers);
            }

            return string.Join("\r\n", type.NumberingExceptFirst(text, settings));
        }

        private static IEnumerable<List<LayerWrapper>> Merge(List<LayerWrapper> layers)
        {
            var group = new List<LayerWrapper>();
            foreach (var layer in layers)
            {
                if (group.Count > 0 && (layer.IsVariableWidth || group[0].IsVariableWidth || layer.Width == 0 || group[0].Width == 0 ||
                                        layer.MaterialId != group[0].MaterialId))
                {
                    yield return group;
                    group = new List<LayerWrapper>();
                }

                group.Add(layer);
            }

            if (group.Count > 0)
                yield return group;
        }

        /// <summary>
        /// Строка по формату пользователя; при ошибке в формате - имя материала
        /// </summary>
        public static string Format(string format, string name, params object[] values)
        {
            try
            {
                return string.Format(format ?? "{0}", new object[] { name }.Concat(values).ToArray());
            }
            catch (FormatException)
            {
                return name;
            }
        }
    }
}
