namespace mprSheetCopy.Models
{
    /// <summary>
    /// For projectBrowser tree
    /// </summary>
    public interface IBrowserItem
    {
        /// <summary>
        /// Controls whether the item is shown in the project browser tree.
        /// </summary>
        bool IsVisible { get; set; }
    }
}
