/*
 * Describes an edit that lets a project parameter's values differ between groups. It carries no
 * data, so its DTO holds only the type name and caption. TryAddToParameter adds or replaces one
 * instance in the parameter's action list.
 */
using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Может отличаться в группах
    /// </summary>
    public class AllowVaryBetweenGroupsAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = $"{Language.GetItem("t11")}: {Language.GetItem("t12")}";

        /// <inheritdoc />
        public override string FullTitle => Title;
        
        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(AllowVaryBetweenGroupsAction),
                FullTitle = FullTitle
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Only project parameters that are not marked for removal and allow this change
            // qualify; the pattern also binds ep for the checks below.
            if ((parameter.MarkedForRemove)
                || parameter is not EditProjectParameter { CanChangeVariesAcrossGroups: true } ep)
                return false;
            // A parameter that already varies across groups needs no action, so false is returned.
            if (ep.VariesAcrossGroups)
                return false;

            var action = ep.Actions.OfType<AllowVaryBetweenGroupsAction>().FirstOrDefault();
            if (action is null)
                ep.Actions.Add(new AllowVaryBetweenGroupsAction());
            else
                ep.Actions[ep.Actions.IndexOf(action)] = new AllowVaryBetweenGroupsAction();
            return true;
        }
    }
}
