/*
 * Records a pending change of a parameter to an instance parameter. A parameter is refused when it
 * is marked for removal, cannot switch between instance and type, or is already an instance
 * parameter. Any pending make-type entry is dropped. A single make-instance entry is then appended
 * at the end.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Сделать параметром экземпляра
    /// </summary>
    public class MakeInstanceAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t112");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => true;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(MakeInstanceAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // A parameter that is already an instance parameter needs no action, so false is
            // returned.
            if (parameter.MarkedForRemove
                || !parameter.CanChangeInstanceOrType
                || parameter.InstanceOrType == Enums.InstanceOrType.Instance)
                return false;

            // Instance and type exclude each other: the latest choice wins.
            parameter.RemoveAction<MakeTypeAction>();
            parameter.RemoveAction<MakeInstanceAction>();
            // Earlier duplicates were removed, so exactly one entry remains and it sits last.
            parameter.Actions.Add(new MakeInstanceAction());
            return true;
        }
    }
}
