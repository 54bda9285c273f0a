using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Расширения папок организации диспетчера проекта
    /// </summary>
    public static class FolderItemInfoExtensions
    {
        /// <summary>
        /// Путь группировки папки: идентификаторы параметров, по значениям которых она образована
        /// </summary>
        public static IList<ElementId> GetGroupingPath(this FolderItemInfo folderItemInfo) =>
            new List<ElementId> { folderItemInfo.ElementId };
    }
}
