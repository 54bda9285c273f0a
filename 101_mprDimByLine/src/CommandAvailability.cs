namespace mprDimByLine
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Доступность кнопки команды: точки указываются на активном виде проекта или семейства
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, false, true);
        }
    }
}
