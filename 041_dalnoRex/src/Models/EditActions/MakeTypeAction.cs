/*
 * Records a pending change of a parameter to a type parameter. A parameter is refused when it is
 * marked for removal, cannot switch between instance and type, or is already a type parameter. Any
 * pending make-instance entry is dropped. A single make-type entry is then appended at the end.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Сделать параметром типа
    /// </summary>
    public class MakeTypeAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t113");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => true;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(MakeTypeAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // A parameter that is already a type parameter needs no action, so false is returned.
            if (parameter.MarkedForRemove
                || !parameter.CanChangeInstanceOrType
                || parameter.InstanceOrType == Enums.InstanceOrType.Type)
                return false;

            // Instance and type exclude each other: the latest choice wins.
            parameter.RemoveAction<MakeInstanceAction>();
            parameter.RemoveAction<MakeTypeAction>();
            // Earlier duplicates were removed, so exactly one entry remains and it sits last.
            parameter.Actions.Add(new MakeTypeAction());
            return true;
        }
    }
}
