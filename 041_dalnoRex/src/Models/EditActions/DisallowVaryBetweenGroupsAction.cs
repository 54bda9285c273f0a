/*
 * Records that a project parameter should stop varying across groups. It applies only to project
 * parameters that can change this setting, are not marked for removal and currently vary. A
 * parameter holds at most one such entry, and a newer one replaces the old in place. The DTO
 * carries only the type and title.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Не может отличаться в группах
    /// </summary>
    public class DisallowVaryBetweenGroupsAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = $"{Language.GetItem("t11")}: {Language.GetItem("t13")}";

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(DisallowVaryBetweenGroupsAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // The pattern also binds ep, so the later checks use the project-parameter view.
            if ((parameter.MarkedForRemove)
                || parameter is not EditProjectParameter { CanChangeVariesAcrossGroups: true } ep)
                return false;
            // Nothing to record when the parameter already doesn't vary across groups.
            if (!ep.VariesAcrossGroups)
                return false;

            // Looks for an existing entry of this action.
            var action = ep.Actions.OfType<DisallowVaryBetweenGroupsAction>().FirstOrDefault();
            if (action is null)
                ep.Actions.Add(new DisallowVaryBetweenGroupsAction());
            else
                ep.Actions[ep.Actions.IndexOf(action)] = new DisallowVaryBetweenGroupsAction();
            // Returns true whether the entry was appended or replaced at its old position.
            return true;
        }
    }
}
