namespace ralriTro
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Доступность кнопки команды: виды копируются в документе проекта
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, false);
        }
    }
}
