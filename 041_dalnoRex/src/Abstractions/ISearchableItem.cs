/*
 * Item with display name, category and a settable visibility flag.
 */
namespace dalnoRex.Abstractions
{
    public interface ISearchableItem
    {
        string DisplayName { get; }
        
        string Category { get; }

        bool IsVisible { get; set; }
    }
}
