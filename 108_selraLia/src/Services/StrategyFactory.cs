/*
 * Chooses a level-change strategy for each element through an ordered chain of tests, where the
 * first match wins. Curve-driven elements other than walls are matched by category or by which
 * level parameter they have, and can get null. Other elements are matched by category, by class,
 * or by parameters. The last test falls through to a default strategy, so these elements never get
 * null. Because tests run in order, moving a check changes which strategy an element gets.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI.Services;
using selraLia.Services.SetLevelStrategies;

namespace selraLia.Services
{
    /// <summary>
    /// Фабрика для создания стратегий обработки элементов
    /// </summary>
    public class StrategyFactory
    {
        private readonly ElementIsCurveDrivenFilter _lineElementFilter;
        
        public StrategyFactory()
        {
            // The filter is built once and reused for every GetStrategy call.
            _lineElementFilter = new ElementIsCurveDrivenFilter();
        }

        /// <summary>
        /// Получает подходящую стратегию для элемента
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="resultService">Сервис результатов</param>
        public BaseStrategy GetStrategy(Element element, ResultService resultService)
        {
            // Linear
            if (IsLineElement(element))
            {
                // Каркас несущий
                if (element.Is(BuiltInCategory.OST_StructuralFraming))
                {
                    // Structural framing is matched before the parameter checks, even though
                    // framing can also have level parameters.
                    return new StructuralFramingStrategy(resultService);
                }

                // Линейные элементы с параметром уровня
                if (element.get_Parameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM) != null)
                {
                    // The schedule level parameter takes priority over the start level and group
                    // level parameters.
                    return new LevelStrategy(resultService);
                }

                // Линейные элементы с параметром базового уровня
                if (element.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM) != null)
                {
                    return new BaseLevelStrategy(resultService);
                }

                // Линейные элементы с параметром уровня группы
                if (element.get_Parameter(BuiltInParameter.GROUP_LEVEL) != null)
                {
                    return new GroupLevelStrategy(resultService);
                }

                // No strategy is returned here; SetLevelService logs this element as an error and
                // moves on.
                return null;
            }

            // Non-linear
            
            // Walls
            if (element.Is(BuiltInCategory.OST_Walls))
            {
                // Walls reach this branch because IsLineElement excludes them, even though they
                // are curve-driven.
                return new WallStrategy(resultService);
            }

            // Stairs and ramps
            if (element.Is(BuiltInCategory.OST_Stairs) || element.Is(BuiltInCategory.OST_Ramps))
            {
                return new StairsStrategy(resultService);
            }

            // Doors and windows
            if (element.Is(BuiltInCategory.OST_Doors) || element.Is(BuiltInCategory.OST_Windows))
            {
                // Doors and windows are matched before the elevation-parameter test, so they get
                // OpeningStrategy and not the generic strategy.
                return new OpeningStrategy(resultService);
            }

            // Floors
            if (element is Floor)
            {
                // Floors are matched by class rather than by category.
                return new FloorStrategy(resultService);
            }

            // Roofs
            if (element.Is(BuiltInCategory.OST_Roofs))
            {
                return new RoofStrategy(resultService);
            }

            // Ceilings
            if (element.Is(BuiltInCategory.OST_Ceilings))
            {
                return new CeilingsStrategy(resultService);
            }

            // Соединительные детали трубопроводов
            if (element.Is(BuiltInCategory.OST_PipeFitting))
            {
                // Pipe fittings and cable tray fittings share this strategy, but only pipe
                // fittings get connector preservation inside it.
                return new BaseFamilyLevelStrategy(resultService);
            }

            // Соединительные детали кабельных лотков
            if (element.Is(BuiltInCategory.OST_CableTrayFitting))
            {
                return new BaseFamilyLevelStrategy(resultService);
            }

            // Колонны
            if (element.Is(BuiltInCategory.OST_StructuralColumns) || element.Is(BuiltInCategory.OST_Columns))
            {
                // Slanted columns never get this far, because GetElements has already dropped
                // them.
                return new ColumnStrategy(resultService);
            }

             // Помещения
            if (element.Is(BuiltInCategory.OST_Rooms))
            {
                return new RoomStrategy(resultService);
            }

            // Любые элементы с параметром смещения от уровня
            if (element.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM) != null)
            {
                // Any element that has the instance elevation parameter and was not matched above
                // gets this strategy.
                return new DefaultNonLineNoHostStrategy(resultService);
            }

            // Любые элементы с параметром уровня группы
            if (element.get_Parameter(BuiltInParameter.GROUP_LEVEL) != null)
            {
                return new GroupLevelStrategy(resultService);
            }

            // Ограждения
            if (element.Is(BuiltInCategory.OST_StairsRailing))
            {
                // Railings are tested only after the elevation-parameter and group-level tests, so
                // a railing with either of those parameters is handled by those strategies
                // instead.
                return new RailingsStrategy(resultService);
            }

            // Дефолтная обработка всех остальных элементов
            return new DefaultNonLineStrategy(resultService);
        }

        private bool IsLineElement(Element element)
        {
            // Curve-driven means the element's location is a curve; walls are excluded so they go
            // to their own strategy.
            return _lineElementFilter.PassesFilter(element) && !element.Is(BuiltInCategory.OST_Walls);
        }
    }
}
