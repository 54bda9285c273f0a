/*
 * Choices for placing an import: new view, existing view, or erased existing view.
 */
namespace fenlaLor.Enums
{
    public enum AddingNewSheetWinResult
    {
        None = 0,
        AddNewView = 1,
        InsertIntoExistsView = 2,
        InsertIntoExistsViewWithErasing = 3
    }
}
