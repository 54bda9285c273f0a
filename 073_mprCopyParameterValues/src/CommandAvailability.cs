namespace mprCopyParameterValues
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using RenbeRia.App;

    /// <summary>
    /// Проверка доступности команды в зависимости от контекста выполнения
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Проверка доступности команды в зависимости от контекста выполнения
        /// </summary>
        /// <param name="applicationData">Данные о приложении для проверки доступности</param>
        /// <param name="selectedCategories">Набор категорий для проверки доступности</param>
        /// <returns>
        /// True - если команда должна быть доступной. False - если команда
        /// должна быть недоступной
        /// </returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The boolean flags go straight to the shared ModPlus availability check; their order
            // follows that method's signature, so reordering changes which contexts enable the
            // button.
            return DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                true,
                false,
                true,
                true);
        }
    }
}
