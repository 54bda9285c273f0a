namespace norroLio.Models.ViewTemplate
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Enums;

    /// <summary>
    /// Категория с переопределением in view
    /// </summary>
    public class OverideCategory
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="OverideCategory"/>
        /// </summary>
        /// <param name="category">Категория</param>
        /// <param name="doc">Документ</param>
        /// <param name="ogs">Настройки переопределения категории</param>
        /// <param name="isHidden">Признак скрытия категории</param>
        public OverideCategory(Category category, Document doc, OverrideGraphicSettings ogs, bool isHidden)
        {
            // Values are copied out of the category at construction, and only the document is kept
            // for later name lookups.
            Name = category.Name;
            Id = category.Id;
            CategoryType = category.CategoryType;
            Document = doc;
            IsHidden = isHidden;
            Overrides = BuildOverrideInfos(ogs);
        }

        /// <summary>
        /// Тип категории
        /// </summary>
        public CategoryType CategoryType { get; }

        /// <summary>
        /// Id категории
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Имя категории
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Имя категории-родителя
        /// </summary>
        public string ParentCategoryName { get; init; }

        /// <summary>
        /// Настройки override для категории
        /// </summary>
        public IReadOnlyList<OverrideInfo> Overrides { get; }

        /// <summary>
        /// Гарантированная скрытость
        /// </summary>
        private bool IsHidden { get; }

        private Document Document { get; }

        /// <summary>
        /// Visibility comes first and is filled from the hidden flag rather than from the override
        /// settings. It counts as overridden only when the category is hidden.
        /// </summary>
        private IReadOnlyList<OverrideInfo> BuildOverrideInfos(OverrideGraphicSettings ogs)
        {
            var list = new List<OverrideInfo>
            {
                new(OverrideProp.IsVisible, ogs, Document)
                {
                    Value = (!IsHidden).ToString(),
                    IsOverride = IsHidden
                }
            };

            // The enum values 0 and 1 are handled separately and skipped here, so every other
            // OverrideProp is read from the settings. This relies on those two values keeping
            // their place at the start of the enum.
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
