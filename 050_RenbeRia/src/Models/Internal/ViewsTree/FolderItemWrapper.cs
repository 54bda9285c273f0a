using Autodesk.Revit.DB;

namespace RenbeRia.Models.Internal.ViewsTree
{
    /// <summary>
    /// Копия папки организации диспетчера проекта (сама папка API освобождается сразу)
    /// </summary>
    internal class FolderItemWrapper
    {
        public FolderItemWrapper(FolderItemInfo folderItemInfo)
        {
            Name = folderItemInfo.Name;
            GroupingPath = folderItemInfo.ElementId;
        }

        public FolderItemWrapper(string name, ElementId sheetCollectionId)
        {
            Name = name;
            SheetCollectionId = sheetCollectionId;
        }

        /// <summary>
        /// Имя папки
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Параметр группировки папки (null у набора листов)
        /// </summary>
        public ElementId GroupingPath { get; }

        /// <summary>
        /// Идентификатор набора листов
        /// </summary>
        public ElementId SheetCollectionId { get; }
    }
}
