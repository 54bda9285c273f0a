namespace norroLio.Models.ViewTemplate
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Рабочий набор с помеченной видимостью in view
    /// </summary>
    public class OverrideWorkSet
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="OverrideWorkSet"/>
        /// </summary>
        /// <param name="workset">Рабочий набор</param>
        /// <param name="visibility">Видимость рабочего набора</param>
        public OverrideWorkSet(Workset workset, WorksetVisibility visibility)
        {
            // Only the name is stored, not the workset, so views from different documents compare
            // by name.
            Name = workset.Name;
            Visibility = visibility;
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Видимость
        /// </summary>
        public WorksetVisibility Visibility { get; }
    }
}
