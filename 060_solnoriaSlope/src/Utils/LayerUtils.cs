using System.Collections.Generic;
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;

namespace solnoriaSlope.Utils;

/// <summary>
/// Layer table helpers: one lists all layer names in the active drawing, the other makes sure a
/// named layer exists for the caller's transaction.
/// </summary>
public static class LayerUtils
{
    public static List<string> GetAllLayerNames()
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;

        List<string> layerNames = new List<string>();

        // Uses its own open-close transaction, so it can be called without a transaction being
        // open, for example from the settings window.
        using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

            foreach (ObjectId entId in lt)
            {
                LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(entId, OpenMode.ForRead);
                layerNames.Add(ltr.Name);
            }

            tr.Commit();
        }

        return layerNames;
    }

    /// <summary>
    /// Works inside the caller's top transaction, so a new layer is kept or dropped together with
    /// that transaction. An empty or whitespace name, or any exception, returns false; an existing
    /// name returns true without changes.
    /// </summary>
    public static bool TryConfirmOrCreateLayer(string layerName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(layerName))
                return false;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Transaction transaction = database.TransactionManager.TopTransaction;
            LayerTable lt = (LayerTable)transaction.GetObject(database.LayerTableId, OpenMode.ForWrite);

            if (lt.Has(layerName))
                return true;

            LayerTableRecord ltr = new LayerTableRecord
            {
                Name = layerName
            };

            lt.Add(ltr);
            transaction.AddNewlyCreatedDBObject(ltr, add: true);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
