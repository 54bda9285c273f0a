using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Вложенная группа дерева: категория, семейство, рабочие наборы
/// </summary>
public class BrowserGroup : BrowserGroupBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserGroup"/> class.
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="parent">Родительская группа</param>
    public BrowserGroup(string name, IBrowserItem parent)
        : base(name, parent)
    {
    }
}
