/*
 * Holds a folder display name, taken from a FolderItemInfo or given directly, plus an optional
 * sheet collection id that stays null unless passed.
 */
using Autodesk.Revit.DB;

namespace mprSheetCopy.Model
{
    internal class FolderItemWrapper
    {
        public FolderItemWrapper(FolderItemInfo folderItemInfo)
        {
            Name = folderItemInfo.Name;
        }

        public FolderItemWrapper(string name, ElementId sheetCollectionId = null)
        {
            Name = name;
            SheetCollectionId = sheetCollectionId;
        }

        public string Name { get; }

        public ElementId SheetCollectionId { get; }
    }
}
