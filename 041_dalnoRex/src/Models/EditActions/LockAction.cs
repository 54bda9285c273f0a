/*
 * Records a pending lock of a lockable family parameter. Parameters marked for removal,
 * non-lockable ones and already locked ones are refused. Lock and unlock exclude each other: any
 * pending unlock is dropped. A single lock entry is then appended at the end.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Зафиксировать параметр
    /// </summary>
    public class LockAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t192");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(LockAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Only a parameter whose lock state equals true is refused as already locked.
            if (parameter.MarkedForRemove
                || parameter is not EditFamilyParameter { IsParameterLockable: true } familyParameter
                || familyParameter.IsParameterLocked == true)
                return false;

            // A pending unlock is cancelled so the two never coexist.
            parameter.RemoveAction<UnlockAction>();
            parameter.RemoveAction<LockAction>();
            parameter.Actions.Add(new LockAction());
            // The new entry replaces any earlier lock entry and sits last.
            return true;
        }
    }
}
