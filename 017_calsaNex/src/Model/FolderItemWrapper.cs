namespace calsaNex.Model;

using Autodesk.Revit.DB;

/// <summary>
/// Папка диспетчера проекта, в которой лежит лист: имя папки (значение параметра группировки), набор листов,
/// если папка - набор
/// </summary>
public class FolderItemWrapper
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FolderItemWrapper"/> class.
    /// </summary>
    /// <param name="folderItemInfo">Папка</param>
    /// <param name="document">Документ</param>
    public FolderItemWrapper(FolderItemInfo folderItemInfo, Document document = null)
    {
        Name = folderItemInfo.Name;
        ParameterId = folderItemInfo.ElementId;
        if (document?.GetElement(folderItemInfo.ElementId) is SheetCollection collection)
            SheetCollectionId = collection.Id;
    }

    /// <summary>Имя папки</summary>
    public string Name { get; }

    /// <summary>Параметр группировки</summary>
    public ElementId ParameterId { get; }

    /// <summary>Набор листов, если папка - набор (иначе null)</summary>
    public ElementId SheetCollectionId { get; }

    /// <summary>Путь группировки для сортировки (null - папка сортируется по имени)</summary>
    public string GroupingPath { get; }
}
