using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Удалить параметр
    /// </summary>
    public class RemoveAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetCommonItem("remove");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(RemoveAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            if (!parameter.CanRemove || parameter.MarkedForRemove)
                return false;

            // A removed parameter takes no other change, so the queued ones are dropped.
            parameter.Actions.Clear();
            parameter.Actions.Add(new RemoveAction());
            return true;
        }
    }
}
