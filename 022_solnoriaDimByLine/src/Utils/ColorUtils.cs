using System.Collections.Generic;
using ModPlusAPI;
#if NANOCAD
using HostMgd.ApplicationServices;
using Teigha.Colors;
using Teigha.DatabaseServices;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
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
    /// Gathers colour choices for the colour filter list.
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>Список цветов объектов, располагающихся в пространстве модели</summary>
        public static IEnumerable<Color> GetColorsFromDocument()
        {
            // Only the current space is scanned, so colours used only inside block definitions are
            // not listed.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            using Transaction ownTr = tr == null ? db.TransactionManager.StartOpenCloseTransaction() : null;
            tr ??= ownTr;
            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
            HashSet<string> colors = new HashSet<string>();
            foreach (ObjectId entityId in btr)
            {
                var ent = (Entity)tr.GetObject(entityId, OpenMode.ForRead);
                Color color = ent.Color;
                // Commas are turned into dots so the key matches the colour names compared in
                // EntityUtils.FilterEntity.
                string colorName = color.ColorNameForDisplay.Replace(',', '.');
                // Each display name is returned once; later entities with the same colour are
                // skipped.
                if (colors.Add(colorName))
                    yield return color;
            }
        }
    }
}
