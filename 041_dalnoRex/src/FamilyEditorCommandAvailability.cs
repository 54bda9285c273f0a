/*
 * Decides the family-editor button's availability with the shared default check, passing true for
 * familyDocumentIsRequired; the selected categories are ignored.
 */
namespace dalnoRex
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Доступность кнопки редактора семейства: в документе семейства
    /// </summary>
    public class FamilyEditorCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // CommandAvailability makes the same call with false, so this flag is the only
            // difference between the two buttons' checks.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, familyDocumentIsRequired: true);
        }
    }
}
