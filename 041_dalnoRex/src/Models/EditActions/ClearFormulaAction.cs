/*
 * Records a pending removal of a family parameter's formula. The action applies only to family
 * parameters that allow clearing and are not marked for removal. Any pending formula change is
 * cancelled. Exactly one clear entry is kept, always moved to the end of the list. The DTO carries
 * no data.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Очистить формулу
    /// </summary>
    public class ClearFormulaAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t203");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(ClearFormulaAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Project parameters and family parameters that cannot clear their formula are
            // refused.
            if (parameter.MarkedForRemove
                || parameter is not EditFamilyParameter { CanClearFormula: true })
                return false;

            // Clearing the formula cancels any pending formula change, so the two never coexist.
            parameter.RemoveAction<ChangeFormulaAction>();
            // Removing an earlier clear entry first keeps at most one, and the new one lands last.
            parameter.RemoveAction<ClearFormulaAction>();
            parameter.Actions.Add(new ClearFormulaAction());
            return true;
        }
    }
}
