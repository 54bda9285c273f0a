/*
 * Selection filter that admits only one kind of reinforcement, fixed when the filter is built:
 * area reinforcement, fabric area, fabric sheet or path reinforcement, matched by the element's
 * Revit class. Any other ReinforcementsType value admits nothing.
 */
namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;

    /// <summary>
    /// Выбор армирования заданного типа
    /// </summary>
    public class ReinforcementsSelectionFilter : BaseSelectionFilter
    {
        /// <summary>
        /// Read-only after construction; choosing another kind needs a new filter instance.
        /// </summary>
        private readonly ReinforcementsType _reinforcementsType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReinforcementsSelectionFilter"/> class.
        /// </summary>
        /// <param name="reinforcementsType">Тип армирования</param>
        public ReinforcementsSelectionFilter(ReinforcementsType reinforcementsType)
        {
            _reinforcementsType = reinforcementsType;
        }

        /// <inheritdoc />
        protected override bool IsAllowed(Element element) => _reinforcementsType switch
        {
            ReinforcementsType.AreaReinforcement => element is AreaReinforcement,
            ReinforcementsType.FabricArea => element is FabricArea,
            ReinforcementsType.FabricSheet => element is FabricSheet,
            ReinforcementsType.PathReinforcement => element is PathReinforcement,
            _ => false
        };
    }
}
