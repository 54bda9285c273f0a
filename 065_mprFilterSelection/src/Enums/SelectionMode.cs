/*
 * Lists the ways a result can be combined with the current selection.
 */
namespace mprFilterSelection.Enums
{
    public enum SelectionMode
    {
        Select,
        
        SelectFromSelected,
        
        AddToCurrentSelection,
        
        ExcludeFromCurrentSelection
    }
}
