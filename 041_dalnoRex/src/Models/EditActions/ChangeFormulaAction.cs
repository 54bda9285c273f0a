/*
 * Describes an edit that sets a formula on a family parameter. The constructor stores the formula
 * and builds captions, and GetDto passes the formula text as the action data. TryAddToParameter
 * swaps any formula-clearing actions for this one.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение формулы
    /// </summary>
    public class ChangeFormulaAction : BaseEditAction
    {
        /// <inheritdoc />
        public ChangeFormulaAction(string formula)
        {
            Formula = formula;
            // The short caption shows the formula only when it is under 50 characters, otherwise
            // just the label; FullTitle always includes it.
            Title = formula.Length < 50
                ? $"{Language.GetItem("t9")}: {formula}"
                : Language.GetItem("t9");
            FullTitle = $"{Language.GetItem("t9")}: {formula}";
        }

        /// <inheritdoc />
        public override string Title { get; }
        
        /// <inheritdoc />
        public override string FullTitle { get; }
        
        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <summary>
        /// Формула
        /// </summary>
        public string Formula { get; }

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(ChangeFormulaAction),
                FullTitle = FullTitle,
                ActionData = Formula
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            if ((parameter.MarkedForRemove)
                || parameter is not EditFamilyParameter { CanAssignFormula: true })
                return false;

            // Clearing actions are copied to a list first because the loop removes from the same
            // collection it would otherwise be enumerating. Removing them keeps a parameter from
            // holding both a clear and a set.
            var clearFormulaActions = parameter.Actions.OfType<ClearFormulaAction>().ToList();
            foreach (var action in clearFormulaActions)
            {
                parameter.Actions.Remove(action);
            }

            var action2 = parameter.Actions.OfType<ChangeFormulaAction>().FirstOrDefault();
            if (action2 is null)
                parameter.Actions.Add(new ChangeFormulaAction(Formula));
            else
                parameter.Actions[parameter.Actions.IndexOf(action2)] = new ChangeFormulaAction(Formula);
            return true;
        }
    }
}
