using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Удаление категорий
    /// </summary>
    public class RemoveCategoriesAction : BaseEditAction
    {
        /// <inheritdoc />
        public RemoveCategoriesAction(List<RevitBuiltInCategory> categories)
        {
            var joinName = string.Join(", ", categories.Select(c => c.DisplayName));
            // Short lists are shown by name. Once the joined names reach 50 characters, only the
            // count is shown.
            Title = joinName.Length < 50
                ? $"{Language.GetItem("t155")}: {joinName}"
                : $"{Language.GetItem("t155")}: {categories.Count}";
            
            FullTitle = $"{Language.GetItem("t155")}: {joinName}";

            // Only the built-in enum values are stored. The DTO writes them out by their enum
            // name.
            Categories = categories.Select(c => c.SourceBuiltInCategory).ToList();
        }

        /// <inheritdoc />
        public override string Title { get; }
        
        /// <inheritdoc />
        public override string FullTitle { get; }
        
        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => true;
        
        /// <summary>
        /// Категории для удаления
        /// </summary>
        public List<BuiltInCategory> Categories { get; }

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(RemoveCategoriesAction),
                FullTitle = FullTitle,
                ActionData = Categories.Select(c => c.ToString()).ToList()
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            // Removed parameters, and project parameters whose categories cannot change, are
            // rejected. Any other parameter type is accepted.
            if ((parameter.MarkedForRemove)
                || parameter is EditProjectParameter { CanChangeCategories: false })
                return false;
            
            // A parameter keeps at most one remove-categories action, and a newer one replaces the
            // older one in the same position instead of being added.
            var action = parameter.Actions.OfType<RemoveCategoriesAction>().FirstOrDefault();
            if (action is null)
            {
                // A fresh copy is stored rather than this instance, so the same action can be
                // applied to many parameters.
                parameter.Actions.Add(new RemoveCategoriesAction(
                    Categories.Select(c => new RevitBuiltInCategory(c)).ToList()));
            }
            else
            {
                parameter.Actions[parameter.Actions.IndexOf(action)] = new RemoveCategoriesAction(
                    Categories.Select(c => new RevitBuiltInCategory(c)).ToList());
            }
            
            return true;
        }
    }
}
