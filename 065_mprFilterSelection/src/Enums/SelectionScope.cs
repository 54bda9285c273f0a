/*
 * Chooses whether elements come from the active view or the whole document.
 */
namespace mprFilterSelection.Enums
{
    public enum SelectionScope
    {
        ActiveView,

        Document
    }
}
