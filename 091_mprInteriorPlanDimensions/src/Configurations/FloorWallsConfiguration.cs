using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprInteriorPlanDimensions.SelectionFilters;

namespace mprInteriorPlanDimensions.Configurations
{
    /// <summary>
    /// Пользовательская конфигурация для размеров по контурам перекрытий и стен
    /// </summary>
    public class FloorWallsConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Пользовательская конфигурация для размеров по контурам перекрытий и стен
        /// </summary>
        /// <param name="availableDimensionTypes">Допустимые типы размеров</param>
        /// <param name="floorWallsSelectorContext">Контекст выбора элемента "Пол или внешние контуры"</param>
        /// <param name="gridSelectorContext">Контекст выбора элемента "Оси"</param>
        public FloorWallsConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes, 
            ElementSelectorContext floorWallsSelectorContext, 
            ElementSelectorContext gridSelectorContext)
            : base(
            availableDimensionTypes, 
            gridSelectorContext)
        {
            // The context is kept so that the setter of FloorWallsDimOpenings can replace its
            // filter later. It must be assigned before that property is used.
            FloorWallsSelectorContext = floorWallsSelectorContext;
            // The filter is built from the value that is stored now, so a saved choice takes
            // effect as soon as the configuration is created. The other two arguments are fixed at
            // false and 0 for floors and walls.
            FloorWallsSelectorContext.SetSelectionFilter(
                new FloorWallsSelectionFilter(FloorWallsDimOpenings, false, 0));
        }

        /// <summary>
        /// Отступ первого размера. По умолчанию 8
        /// </summary>
        public int FloorWallsFirstOffset
        {
            // The value comes from the user config file, keyed by this property, and defaults to 8
            // when nothing has been saved.
            get => UserConfigFileUtils.GetValue(8);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Привязывать размеры по контурам перекрытий и стен к осям
        /// </summary>
        public bool FloorWallsDimGrids
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Выдавать размеры проемов
        /// </summary>
        public bool FloorWallsDimOpenings
        {
            get => UserConfigFileUtils.GetValue(true);

            set
            {
                // The value is saved first because the filter below reads it back through the
                // getter. Reversing the order would build the filter from the old value.
                UserConfigFileUtils.SetValue(value);
                // The selector holds a filter built from a snapshot of the value, so any change
                // has to install a new filter. Otherwise the elements the user may pick would not
                // follow the choice.
                FloorWallsSelectorContext.SetSelectionFilter(
                    new FloorWallsSelectionFilter(FloorWallsDimOpenings, false, 0));
            }
        }

        /// <summary>
        /// Минимальная ширина стены
        /// </summary>
        public int FloorWallsMinWallWidth
        {
            get => UserConfigFileUtils.GetValue(50);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Имена типов стен, по которым фильтровать
        /// </summary>
        public string FloorWallsExclusionByTypeName
        {
            // No default is passed, so the result when nothing has been saved depends on
            // UserConfigFileUtils.
            get => UserConfigFileUtils.GetValue();

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Имена материалов, по которым фильтровать
        /// </summary>
        public string FloorWallsExclusionByMaterialName
        {
            get => UserConfigFileUtils.GetValue();

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Контекст выбора элемента "Пол или внешние контуры"
        /// </summary>
        public ElementSelectorContext FloorWallsSelectorContext { get; }
    }
}
