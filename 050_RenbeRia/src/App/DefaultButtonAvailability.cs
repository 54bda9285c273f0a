using Autodesk.Revit.UI;

namespace RenbeRia.App
{
    /// <summary>
    /// Доступность кнопок ModPlus по умолчанию
    /// </summary>
    public static class DefaultButtonAvailability
    {
        /// <summary>
        /// Кнопка доступна: нет активного обхода ленты в режиме без документа или документ подходит
        /// </summary>
        /// <param name="applicationData">Приложение Revit</param>
        /// <param name="documentIsRequired">Нужен открытый документ</param>
        /// <param name="familyDocumentIsRequired">Нужен документ семейства</param>
        /// <param name="projectDocumentIsRequired">Нужен документ проекта (не семейства)</param>
        /// <param name="activeViewIsRequired">Нужен активный вид, не шаблон</param>
        public static bool IsCommandAvailable(
            UIApplication applicationData,
            bool documentIsRequired,
            bool familyDocumentIsRequired = false,
            bool projectDocumentIsRequired = false,
            bool activeViewIsRequired = false)
        {
            var uiDocument = applicationData?.ActiveUIDocument;
            var document = uiDocument?.Document;
            var isDocumentRequired = documentIsRequired || familyDocumentIsRequired || projectDocumentIsRequired || activeViewIsRequired;
            if (document == null)
                return !isDocumentRequired;
            if (familyDocumentIsRequired && !document.IsFamilyDocument)
                return false;
            if (projectDocumentIsRequired && document.IsFamilyDocument)
                return false;
            if (activeViewIsRequired && (uiDocument.ActiveView == null || uiDocument.ActiveView.IsTemplate))
                return false;
            return true;
        }
    }
}
