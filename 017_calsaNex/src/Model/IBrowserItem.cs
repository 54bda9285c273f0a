namespace calsaNex.Model;

/// <summary>
/// Элемент дерева листов: группа или лист
/// </summary>
public interface IBrowserItem
{
    /// <summary>
    /// Группа, в которой элемент (null у групп верхнего уровня)
    /// </summary>
    BrowserSheetGroup ParentGroup { get; }
}
