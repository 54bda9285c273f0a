using System.Collections.Generic;
using mprInteriorPlanDimensions.Enums;
using mprInteriorPlanDimensions.SelectionFilters;

namespace mprInteriorPlanDimensions.Configurations
{
    /// <summary>
    /// Пользовательская конфигурация для размеров по сваям
    /// </summary>
    public class PilesConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Пользовательская конфигурация для размеров по сваям
        /// </summary>
        /// <param name="availableDimensionTypes">Допустимые типы размеров</param>
        /// <param name="pilesSelectorContext">Контекст выбора элемента "Сваи"</param>
        /// <param name="gridSelectorContext">Контекст выбора элемента "Оси"</param>
        public PilesConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes, 
            ElementSelectorContext pilesSelectorContext, 
            ElementSelectorContext gridSelectorContext)
            : base(
            availableDimensionTypes, 
            gridSelectorContext)
        {
            // The context must be assigned before its filter is set. PileSelectionFilter takes no
            // settings, so nothing here ever has to replace it.
            PilesSelectorContext = pilesSelectorContext;
            PilesSelectorContext.SetSelectionFilter(
                new PileSelectionFilter());
        }

        /// <summary>
        /// Условие создания размеров для свай
        /// </summary>
        public PileGroupCondition PileGroupCondition
        {
            // The default, DistanceToEach, requires every pile in a group to be closer than the
            // distance to the next pile. DistanceToAny only requires a pile to be close to any
            // other pile in the group.
            get => UserConfigFileUtils.GetValue(PileGroupCondition.DistanceToEach);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Возможные дистанции для свай
        /// </summary>
        public IEnumerable<int> PileGroupConditionDistances
        {
            get
            {
                // This produces 30 choices from 100 to 3000 in steps of 100, for example i = 10
                // gives 1000. The sequence is rebuilt on each enumeration.
                for (int i = 1; i <= 30; i++)
                {
                    yield return i * 100;
                }
            }
        }

        /// <summary>
        /// Дистанция расстановки свай до следующей свай
        /// </summary>
        public int PileGroupConditionDistance
        {
            // The default of 1000 is one of the listed choices. A stored value is not checked
            // against the list, so it may fall outside it.
            get => UserConfigFileUtils.GetValue(1000);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Отступ первого размера
        /// </summary>
        public int PilesFirstOffset
        {
            get => UserConfigFileUtils.GetValue(8);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение горизонтальных размерных выносных линий
        /// </summary>
        public HorizontalDimensionsPosition PilesHorizontalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(HorizontalDimensionsPosition.Bottom);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение вертикальных размерных выносных линий
        /// </summary>
        public VerticalDimensionsPosition PilesVerticalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(VerticalDimensionsPosition.Left);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Контекст выбора элемента "Сваи"
        /// </summary>
        public ElementSelectorContext PilesSelectorContext { get; }
    }
}
