namespace dalnoRex
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Доступность кнопки команды: и без открытого документа (параметры в семействах из файлов)
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, false);
        }
    }
}
