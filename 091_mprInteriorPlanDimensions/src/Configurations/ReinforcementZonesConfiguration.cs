using mprInteriorPlanDimensions.Enums;
using System.Collections.Generic;
using mprInteriorPlanDimensions.SelectionFilters;

namespace mprInteriorPlanDimensions.Configurations
{
    /// <summary>
    /// Пользовательская конфигурация для зон армирования
    /// </summary>
    public class ReinforcementZonesConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Пользовательская конфигурация для зон армирования
        /// </summary>
        /// <param name="availableDimensionTypes">Допустимые типы размеров</param>
        /// <param name="reinforcementZonesSelectorContext">Контекст выбора элемента "Зоны армирования"</param>
        /// <param name="gridSelectorContext">Контекст выбора элемента "Оси"</param>
        public ReinforcementZonesConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes, 
            ElementSelectorContext reinforcementZonesSelectorContext, 
            ElementSelectorContext gridSelectorContext)
            : base(
            availableDimensionTypes, 
            gridSelectorContext)
        {
            // The context is kept so that UsedReinforcementsType can swap the filter, and the
            // initial filter uses the stored reinforcement type.
            ReinforcementZonesSelectorContext = reinforcementZonesSelectorContext;
            ReinforcementZonesSelectorContext.SetSelectionFilter(
                new ReinforcementsSelectionFilter(UsedReinforcementsType));
        }
        
        /// <summary>
        /// Тип используемого армирования
        /// </summary>
        public ReinforcementsType UsedReinforcementsType
        {
            // AreaReinforcement is used when no type has been saved.
            get => UserConfigFileUtils.GetValue(ReinforcementsType.AreaReinforcement);

            set
            {
                // The value is saved before the filter is rebuilt, because the filter reads it
                // back through the getter.
                UserConfigFileUtils.SetValue(value);
                // Each change installs a new filter, so only elements of the chosen reinforcement
                // kind can be picked. No property change is raised here.
                ReinforcementZonesSelectorContext.SetSelectionFilter(
                    new ReinforcementsSelectionFilter(UsedReinforcementsType));
            }
        }

        /// <summary>
        /// Привязывать размеры к осям
        /// </summary>
        public bool ReinforcementZonesBindToGrid
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Отступ первого размера
        /// </summary>
        public int ReinforcementZonesOffset
        {
            get => UserConfigFileUtils.GetValue(8);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение горизонтальных размерных выносных линий
        /// </summary>
        public HorizontalDimensionsPosition ReinforcementZonesHorizontalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(HorizontalDimensionsPosition.Bottom);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение вертикальных размерных выносных линий
        /// </summary>
        public VerticalDimensionsPosition ReinforcementZonesVerticalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(VerticalDimensionsPosition.Left);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Контекст выбора элемента "Зоны армирования"
        /// </summary>
        public ElementSelectorContext ReinforcementZonesSelectorContext { get; }
    }
}
