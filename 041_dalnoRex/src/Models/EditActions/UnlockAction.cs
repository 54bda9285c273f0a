/*
 * Records a pending unlock of a lockable family parameter. Parameters marked for removal,
 * non-lockable ones and parameters whose lock state is false are refused. Any pending lock is
 * dropped. A single unlock entry is then appended at the end.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Снять фиксацию параметра
    /// </summary>
    public class UnlockAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t193");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(UnlockAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Only a parameter whose lock state equals false is refused as already unlocked.
            if (parameter.MarkedForRemove
                || parameter is not EditFamilyParameter { IsParameterLockable: true } familyParameter
                || familyParameter.IsParameterLocked == false)
                return false;

            // A pending lock is cancelled so the two never coexist.
            parameter.RemoveAction<LockAction>();
            parameter.RemoveAction<UnlockAction>();
            parameter.Actions.Add(new UnlockAction());
            // Exactly one unlock entry remains, at the end of the list.
            return true;
        }
    }
}
