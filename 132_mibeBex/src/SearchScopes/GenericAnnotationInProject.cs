namespace mibeBex.SearchScopes
{
    using ModPlusAPI;

    /// <summary>
    /// Типовые аннотации на всех видах проекта
    /// </summary>
    public class GenericAnnotationInProject : GenericAnnotationSearchScope
    {
        /// <inheritdoc />
        public override string Name => nameof(GenericAnnotationInProject);

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("genericAnnotationInProject");

        /// <inheritdoc />
        protected override bool IsByView => false;
    }
}
