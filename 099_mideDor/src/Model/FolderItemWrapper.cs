using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mideDor.Model
{
    /// <summary> Обертка для папок и узлов дерева проекта </summary>
    internal class FolderItemWrapper
    {
        /// <summary> Initializes a new instance of the <see cref="FolderItemWrapper"/> class. </summary>
        /// <param name="folderItemInfo"> исходный элемент </param>
        public FolderItemWrapper(FolderItemInfo folderItemInfo)
        {
            // In this form SheetCollectionId stays null.
            Name = folderItemInfo.Name;
            GroupingPath = folderItemInfo.GetGroupingPath();
        }

        /// <summary> Initializes a new instance of the <see cref="FolderItemWrapper"/> class. </summary>
        public FolderItemWrapper(string name, ElementId sheetCollectionId = null)
        {
            // In this form GroupingPath stays null; sheetCollectionId is null unless one is given.
            Name = name;
            SheetCollectionId = sheetCollectionId;
        }

        /// <summary> Имя папки </summary>
        public string Name { get; }

        /// <summary> Id листа-сборки </summary>
        public ElementId SheetCollectionId { get; }

        /// <summary> Полный путь </summary>
        public IList<ElementId> GroupingPath { get; }
    }
}
