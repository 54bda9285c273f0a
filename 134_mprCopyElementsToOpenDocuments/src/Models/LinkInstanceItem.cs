using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Экземпляр связи в открытом документе
/// </summary>
public class LinkInstanceItem
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LinkInstanceItem"/> class.
    /// </summary>
    /// <param name="instance">Экземпляр связи</param>
    public LinkInstanceItem(RevitLinkInstance instance)
    {
        Instance = instance;
        Transform = instance.GetTotalTransform();
        DisplayName = $"{instance.Document.Title}: {instance.Name} [{instance.Id}]";
    }

    /// <summary>
    /// Экземпляр связи
    /// </summary>
    public RevitLinkInstance Instance { get; }

    /// <summary>
    /// Трансформация экземпляра связи в документе, в котором он размещен
    /// </summary>
    public Transform Transform { get; }

    /// <summary>
    /// Отображаемое имя: документ, имя и идентификатор экземпляра
    /// </summary>
    public string DisplayName { get; }
}
