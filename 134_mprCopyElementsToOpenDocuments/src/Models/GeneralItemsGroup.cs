namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Группа верхнего уровня дерева: типы, элементы, семейства, виды и листы, элементы модели
/// </summary>
public class GeneralItemsGroup : BrowserGroupBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralItemsGroup"/> class.
    /// </summary>
    /// <param name="name">Имя</param>
    public GeneralItemsGroup(string name)
        : base(name, null)
    {
    }
}
