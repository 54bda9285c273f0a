namespace Reinforcement.Common.Models
{
    using Autodesk.Revit.DB.Structure;
    using ModPlusAPI;

    /// <summary>
    /// Обёртка для <see cref="RebarHookType"/>
    /// </summary>
    public class RebarHookTypeHolder : IRebarShapeMapHolder
    {
        /// <summary>
        /// Основной конструктор
        /// </summary>
        /// <param name="rebarHookType">Тип гака</param>
        public RebarHookTypeHolder(RebarHookType rebarHookType)
        {
            // A null hook type stands for the automatic choice: Name is empty and DisplayName
            // shows the localized "auto" text.
            RebarHookType = rebarHookType;
            Name = rebarHookType?.Name ?? string.Empty;
            DisplayName = rebarHookType is null ? Language.GetCommonItem("auto") : rebarHookType.Name;
        }

        /// <summary>
        /// Экземпляр типа
        /// </summary>
        public RebarHookType RebarHookType { get; }

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public string DisplayName { get; }
    }
}
