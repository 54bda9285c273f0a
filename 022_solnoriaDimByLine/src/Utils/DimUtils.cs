#if NANOCAD
namespace solnoriaDimByLine.Utils
#else
namespace mpDimByLine.Utils
#endif
{
    using System.Collections.Generic;
#if NANOCAD
    using HostMgd.ApplicationServices;
    using Teigha.DatabaseServices;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
#endif

    /// <summary>
    /// Lookups of dimension styles in the active document.
    /// </summary>
    public static class DimUtils
    {
        /// <summary>
        /// Exact, case-sensitive comparison of names; erased styles are not counted.
        /// </summary>
        public static bool IsDimStyleExistsInCurrentDocument(string dimStyleName)
        {
            foreach (string existsDimStyleName in GetDimStyleNamesFromDocument())
            {
                if (existsDimStyleName == dimStyleName)
                    return true;
            }

            return false;
        }
        
        /// <summary>Returns names</summary>
        public static IEnumerable<string> GetDimStyleNamesFromDocument()
        {
            // Reuses the running top transaction when there is one, otherwise opens an open-close
            // transaction.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            using Transaction ownTr = tr == null ? db.TransactionManager.StartOpenCloseTransaction() : null;
            tr ??= ownTr;
            foreach (var id in GetDimStyleIdsFromDocument())
            {
                if (id.IsNull)
                    continue;
                var rec = (DimStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
                yield return rec.Name;
            }
        }
        
        /// <summary>Returns ID of dimension style</summary>
        /// <param name="styleName">Dimension style name</param>
        public static ObjectId GetDimStyleId(string styleName)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            var tr = db.TransactionManager.TopTransaction;
            using Transaction ownTr = tr == null ? db.TransactionManager.StartOpenCloseTransaction() : null;
            tr ??= ownTr;
            var dimStyleTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForRead);

            // A blank name or a name missing from this drawing falls through to the first style in
            // the table, so a configuration saved in another drawing still gets a style.
            if (!string.IsNullOrWhiteSpace(styleName) &&
                dimStyleTable.Has(styleName))
                return dimStyleTable[styleName];

            // Если имя стиля пустое - пробуем вернуть первый попавшийся
            // Это может пригодиться в ситуации, когда пользователь сохранил сохраненную из одного файла конфигурацию в другом файле
            // где нет стиля...
            foreach (var objectId in dimStyleTable)
            {
                return objectId;
            }

            // Reached only when the style table has no entries.
            return ObjectId.Null;
        }

        /// <summary>
        /// Skips erased style records, which the table enumeration can still return.
        /// </summary>
        private static IEnumerable<ObjectId> GetDimStyleIdsFromDocument()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            using Transaction ownTr = tr == null ? db.TransactionManager.StartOpenCloseTransaction() : null;
            tr ??= ownTr;
            var dimStyleTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForRead);

            foreach (var id in dimStyleTable)
            {
                var rec = (DimStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
                if (rec != null && !rec.IsErased)
                    yield return id;
            }
        }
    }
}
