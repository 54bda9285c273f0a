namespace norroLio.Models.ViewTemplate
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Enums;

    /// <summary>
    /// Фильтр с переопределением in view
    /// </summary>
    public class OverrideFilter
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="OverrideFilter"/>
        /// </summary>
        /// <param name="filter">Фильтр</param>
        /// <param name="ogs">Настройки переопределения категории</param>
        /// <param name="isVisible">Признак видимости фильтра</param>
        /// <param name="isEnabled">Признак является ли фильтр включённым</param>
        public OverrideFilter(ParameterFilterElement filter, OverrideGraphicSettings ogs, bool isVisible, bool isEnabled)
        {
            // The filter's own document is kept so that pattern ids in the settings resolve
            // against the model the filter belongs to.
            Document = filter.Document;

            Name = filter.Name;
            IsVisible = isVisible;
            IsEnabled = isEnabled;

            Overrides = BuildOverrideInfos(ogs);
        }

        /// <summary>
        /// Имя фильтра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Настройки override для категории
        /// </summary>
        public IReadOnlyList<OverrideInfo> Overrides { get; }

        /// <summary>
        /// Признак видимости фильтра (вычисленный с учётом родителя)
        /// </summary>
        private bool IsVisible { get; }

        /// <summary>
        /// Признак является ли фильтр включённым (вычисленный с учётом родителя)
        /// </summary>
        private bool IsEnabled { get; }

        private Document Document { get; }


        /// <summary>
        /// Enabled and visible are always flagged as overridden so they stay in the comparison,
        /// even when they match the default.
        /// </summary>
        private IReadOnlyList<OverrideInfo> BuildOverrideInfos(OverrideGraphicSettings ogs)
        {
            var list = new List<OverrideInfo>
            {
                new(OverrideProp.IsEnabled, ogs, Document)
                {
                    Value = IsEnabled.ToString(),
                    IsOverride = true
                },
                new(OverrideProp.IsVisible, ogs, Document)
                {
                    Value = IsVisible.ToString(),
                    IsOverride = true
                }
            };

            // Skips the two enum values already added above, so no property is listed twice; this
            // depends on those two values being 0 and 1.
            foreach (OverrideProp value in System.Enum.GetValues(typeof(OverrideProp)))
            {
                if ((uint)value <= 1 /*IsHidden и IsEnabled для фильтра - отдельно*/)
                    continue;

                list.Add(new OverrideInfo(value, ogs, Document));
            }

            return list;
        }
    }
}
