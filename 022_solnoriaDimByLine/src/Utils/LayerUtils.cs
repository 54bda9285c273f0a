using System.Collections.Generic;
#if NANOCAD
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
#endif

#if NANOCAD
namespace solnoriaDimByLine.Utils
#else
namespace mpDimByLine.Utils
#endif
{
    /// <summary>
    /// Layer names for the layer filter list, all layers in the table in table order.
    /// </summary>
    public static class LayerUtils
    {
        public static IEnumerable<string> GetLayersFromDocument()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            using Transaction ownTr = tr == null ? db.TransactionManager.StartOpenCloseTransaction() : null;
            tr ??= ownTr;
            var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId layerId in lt)
            {
                var layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
                yield return layer.Name;
            }
        }
    }
}
