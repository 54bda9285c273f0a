using System.Linq;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение - Заменить параметр общим параметром из файла общих параметров
    /// </summary>
    public class ReplaceParameterWithSharedParameterAction : BaseEditAction
    {
        /// <summary>
        /// Замена общим параметром, который ищется в файле общих параметров по имени
        /// </summary>
        /// <param name="parameterName">Имя общего параметра</param>
        public ReplaceParameterWithSharedParameterAction(string parameterName)
            : this(parameterName, string.Empty)
        {
        }

        /// <summary>
        /// Замена общим параметром, выбранным в файле общих параметров
        /// </summary>
        /// <param name="parameterName">Имя общего параметра</param>
        /// <param name="parameterGuid">GUID общего параметра</param>
        public ReplaceParameterWithSharedParameterAction(string parameterName, string parameterGuid)
        {
            ParameterName = parameterName;
            ParameterGuid = parameterGuid;
            Title = $"{Language.GetItem("t195")}: {parameterName}";
        }

        /// <inheritdoc />
        public override string Title { get; }

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => false;

        /// <summary>
        /// Имя общего параметра
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// GUID общего параметра (пустая строка - поиск по имени)
        /// </summary>
        public string ParameterGuid { get; }

        /// <summary>
        /// Параметр семейства (не встроенный) можно заменить общим параметром
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public static bool CanAddToParameter(EditBaseParameter parameter) =>
            !parameter.MarkedForRemove && parameter is EditFamilyParameter { IsBuiltIn: false };

        /// <inheritdoc />
        public override ActionDto GetDto()
        {
            return new ActionDto
            {
                Type = nameof(ReplaceParameterWithSharedParameterAction),
                FullTitle = FullTitle,
                ActionData = ParameterName
            };
        }

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter)
        {
            if (!CanAddToParameter(parameter) || string.IsNullOrEmpty(ParameterName))
                return false;

            // Replacing with a shared parameter cancels a pending replacement with a family parameter.
            parameter.RemoveAction<ReplaceSharedWithFamilyParameterAction>();
            var action = parameter.Actions.OfType<ReplaceParameterWithSharedParameterAction>().FirstOrDefault();
            if (action is null)
                parameter.Actions.Add(new ReplaceParameterWithSharedParameterAction(ParameterName, ParameterGuid));
            else
                parameter.Actions[parameter.Actions.IndexOf(action)] =
                    new ReplaceParameterWithSharedParameterAction(ParameterName, ParameterGuid);
            return true;
        }
    }
}
