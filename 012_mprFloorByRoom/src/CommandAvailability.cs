using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using RenbeRia.App;

namespace mprFloorByRoom
{
    /// <summary>
    /// Доступность кнопки команды
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Доступность кнопки
        /// </summary>
        /// <param name="applicationData">Объект приложения</param>
        /// <param name="selectedCategories">Категории</param>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The flag meanings are defined by DefaultButtonAvailability; this command only passes
            // its fixed set.
            return DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                true,
                false,
                true,
                true);
        }
    }
}
