/*
 * Provides two layer helpers. One lists every layer name through its own open-close transaction,
 * so it can run with no transaction open. The other makes sure a named layer exists and relies on
 * a top transaction the caller has already started, creating the layer inside it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI;
using System.Collections.Generic;
using Exception = System.Exception;

namespace mpSlope.Utils
{
    public static class LayerUtils
    {
        /// <summary>
        /// Получить имена всех доступных слоев
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllLayerNames()
        {
            var names = new List<string>();
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (var t = db.TransactionManager.StartOpenCloseTransaction())
            {
                var lt = (LayerTable)t.GetObject(db.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId layerId in lt)
                {
                    var ltr = (LayerTableRecord)t.GetObject(layerId, OpenMode.ForRead);
                    names.Add(ltr.Name);
                }
                t.Commit();
            }

            return names;
        }

        /// <summary>
        /// Используется внутри транзакции
        /// </summary>
        /// <returns></returns>
        public static bool TryConfirmOrCreateLayer(string layerName)
        {
            // A null or blank name returns false without touching the database.
            if (string.IsNullOrWhiteSpace(layerName))
                return false;

            try
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var transaction = db.TransactionManager.TopTransaction;
                
                // The table is opened for write even when the layer already exists.
                LayerTable lt = (LayerTable)transaction.GetObject(db.LayerTableId, OpenMode.ForWrite);
                // An existing layer is accepted as it is, without any change.
                if (lt.Has(layerName))
                    return true;
                
                var layerTableRecord = new LayerTableRecord() { Name = layerName };
                LayerTableRecord newLayerTableRecord = layerTableRecord;
                lt.Add(newLayerTableRecord);
                // The new layer gets default properties apart from its name and is committed with
                // the caller's transaction.
                transaction.AddNewlyCreatedDBObject(newLayerTableRecord, true);

                return true;
            }
            catch (Exception)
            {
                // Any failure, such as having no top transaction or a name the table rejects,
                // gives false.
                return false;
            }
        }
    }
}
