/*
 * Records a pending replacement of a shared family parameter by an ordinary family parameter. The
 * action applies only to family parameters that are shared and not marked for removal. A pending
 * replacement with another shared parameter is dropped. Exactly one entry of this action is kept,
 * at the end of the list.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Заменить общий параметр параметром семейства
    /// </summary>
    public class ReplaceSharedWithFamilyParameterAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t109");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(ReplaceSharedWithFamilyParameterAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Non-family parameters and family parameters that are not shared are refused.
            if (parameter.MarkedForRemove
                || parameter is not EditFamilyParameter { IsShared: true })
                return false;

            // Replacing with a family parameter cancels a pending replacement with another shared parameter.
            parameter.RemoveAction<ReplaceParameterWithSharedParameterAction>();
            // Removing an earlier entry of the same action prevents duplicates.
            parameter.RemoveAction<ReplaceSharedWithFamilyParameterAction>();
            // The new entry is appended, so it follows every other pending action.
            parameter.Actions.Add(new ReplaceSharedWithFamilyParameterAction());
            return true;
        }
    }
}
