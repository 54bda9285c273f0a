using Autodesk.Revit.DB;

namespace RenbeRia.Models
{
    /// <summary>
    /// Связанная модель в списке областей поиска значений (или строка "все связи")
    /// </summary>
    internal class LinkSearchScopeItem
    {
        public LinkSearchScopeItem(RevitLinkType linkType, RevitLinkInstance linkInstance)
        {
            LinkTypeId = linkType.Id;
            LinkInstanceId = linkInstance.Id;
            DisplayName = linkType.Name;
        }

        private LinkSearchScopeItem()
        {
            IsAll = true;
            DisplayName = ModPlusAPI.Language.GetCommonItem("all");
        }

        /// <summary>
        /// Строка "все связи"
        /// </summary>
        public bool IsAll { get; }

        /// <summary>
        /// Тип связи
        /// </summary>
        public ElementId LinkTypeId { get; }

        /// <summary>
        /// Первый экземпляр связи
        /// </summary>
        public ElementId LinkInstanceId { get; }

        /// <summary>
        /// Имя в списке
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Строка "все связи"
        /// </summary>
        public static LinkSearchScopeItem CreateAll() => new LinkSearchScopeItem();

        /// <inheritdoc />
        public override string ToString() => DisplayName;
    }
}
