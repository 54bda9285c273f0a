/*
 * Shows temporary copies of entities as transient graphics for previews. Either overload clones
 * each entity, recolours the clone, draws it in contrast mode and adds it to the caller's list.
 * EraseAllTransient then takes that same list to remove and dispose the clones, so a clone left
 * out of the list is never cleaned up.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;

namespace mpSlope.Utils
{
    using Autodesk.AutoCAD.Geometry;

    public static class TransientUtils
    {
        public static void CloneEntityToTransient(List<Entity> transientStorage, int colorIndex = 1, params ObjectId[] ids)
        {
            var tm = TransientManager.CurrentTransientManager;
            foreach (var objectId in ids)
            {
                // GetObject works through the top transaction, so this overload must run inside an
                // open transaction.
                var ent = (Entity)objectId.GetObject(OpenMode.ForRead);
                var clone = (Entity)ent.Clone();
                transientStorage.Add(clone);
                // Only the clone is recoloured; the source entity keeps its colour.
                clone.ColorIndex = colorIndex;
                tm.AddTransient(clone, TransientDrawingMode.Contrast, 0, new IntegerCollection());
            }
        }

        public static void CloneEntityToTransient(List<Entity> transientStorage, int colorIndex = 1, params Entity[] entities)
        {
            var tm = TransientManager.CurrentTransientManager;
            foreach (var entity in entities)
            {
                var clone = (Entity)entity.Clone();
                transientStorage.Add(clone);
                clone.ColorIndex = colorIndex;
                tm.AddTransient(clone, TransientDrawingMode.Contrast, 0, new IntegerCollection());
            }
        }

        public static void EraseAllTransient(List<Entity> activeTransient)
        {
            var tm = TransientManager.CurrentTransientManager;
            foreach (var ent in activeTransient)
            {
                tm.EraseTransient(ent, new IntegerCollection());
                // Each clone is removed from the display before it is disposed, and the list is
                // cleared afterwards so it can be reused for the next preview.
                ent.Dispose();
            }

            activeTransient.Clear();
        }
    }
}
