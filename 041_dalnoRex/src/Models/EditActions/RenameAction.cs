using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Переименовать параметр
    /// </summary>
    public class RenameAction : BaseEditAction
    {
        /// <inheritdoc />
        public RenameAction(string name)
        {
            Name = name;
            Title = $"{Language.GetItem("t16")}: {name}";
        }

        /// <inheritdoc />
        public override string Title { get; }

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <summary>
        /// Новое имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Параметр можно переименовать: он не удаляется и переименовывается сам или после замены общего
        /// параметра параметром семейства
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public static bool CanAddToParameter(EditBaseParameter parameter) =>
            !parameter.MarkedForRemove && (parameter.CanRename || parameter.MarkedForReplace);

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(RenameAction),
                FullTitle = FullTitle,
                ActionData = Name
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            if (!CanAddToParameter(parameter) || string.IsNullOrEmpty(Name) || Name == parameter.Name)
                return false;

            // A parameter holds at most one new name, and the latest wins.
            var action = parameter.Actions.OfType<RenameAction>().FirstOrDefault();
            if (action is null)
                parameter.Actions.Add(new RenameAction(Name));
            else
                parameter.Actions[parameter.Actions.IndexOf(action)] = new RenameAction(Name);
            return true;
        }
    }
}
