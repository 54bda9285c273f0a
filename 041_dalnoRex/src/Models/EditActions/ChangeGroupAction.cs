/*
 * Records a pending change of a parameter's group in that parameter's action list. A parameter
 * marked for removal, or one whose group cannot change, is refused. No entry is added when the
 * current group already has the target's display name. A parameter holds at most one group change:
 * a newer one overwrites the existing entry in place. The DTO carries the group only by display
 * name.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Группа параметра
    /// </summary>
    public class ChangeGroupAction : BaseEditAction
    {
        /// <inheritdoc />
        public ChangeGroupAction(ParameterGroupModel group)
        {
            Group = group;
            // For example, a localized prefix P and a group named Dimensions give P: "Dimensions".
            Title = $"{Language.GetItem("t10")}: \"{group.DisplayName}\"";
        }

        /// <inheritdoc />
        public override string Title { get; }

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => true;

        /// <summary>
        /// Новая группа
        /// </summary>
        public ParameterGroupModel Group { get; }

        /// <summary>
        /// Группу параметра можно изменить
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public static bool CanAddToParameter(EditBaseParameter parameter) =>
            !parameter.MarkedForRemove && parameter.CanChangeGroup;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            // ActionData holds only the display name, so the group is identified by its name.
            return new ActionDto
            {
                Type = nameof(ChangeGroupAction),
                FullTitle = FullTitle,
                ActionData = Group.DisplayName
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Nothing to record when the parameter is already in this group.
            if (!CanAddToParameter(parameter) || parameter.Group == Group.DisplayName)
                return false;

            // Looks for an earlier group change on this parameter.
            var action = parameter.Actions.OfType<ChangeGroupAction>().FirstOrDefault();
            if (action is null)
                parameter.Actions.Add(new ChangeGroupAction(Group));
            else
                parameter.Actions[parameter.Actions.IndexOf(action)] = new ChangeGroupAction(Group);
            // Returns true in both cases: the entry was either appended or replaced at its old
            // index, which keeps the list order.
            return true;
        }
    }
}
