namespace mibeBex.SearchScopes
{
    using ModPlusAPI;

    /// <summary>
    /// Типовые аннотации на текущем виде
    /// </summary>
    public class GenericAnnotationInCurrentView : GenericAnnotationSearchScope
    {
        /// <inheritdoc />
        public override string Name => nameof(GenericAnnotationInCurrentView);

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("genericAnnotationInCurrentView");

        /// <inheritdoc />
        protected override bool IsByView => true;
    }
}
