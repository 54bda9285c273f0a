using dalnoRex.Models.ParameterModels.Edit;
using ModPlusAPI;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Изменение списка категорий: только пункт выбора действия. Окно категорий ставит вместо него
    /// <see cref="AddCategoriesAction"/> и <see cref="RemoveCategoriesAction"/>
    /// </summary>
    public class EditCategoriesFictiveAction : BaseEditAction
    {
        /// <inheritdoc />
        public override string Title { get; } = Language.GetItem("t159");

        /// <inheritdoc />
        public override string FullTitle => Title;

        /// <inheritdoc />
        public override bool IsChangeDefinitionAction => true;

        /// <inheritdoc />
        public override ActionDto GetDto() => throw new System.NotSupportedException(nameof(EditCategoriesFictiveAction));

        /// <inheritdoc />
        public override bool TryAddToParameter(EditBaseParameter parameter) => false;
    }
}
