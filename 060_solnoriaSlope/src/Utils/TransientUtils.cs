/*
 * Shows temporary copies of entities through the current TransientManager and removes them again.
 * Both CloneEntityToTransient overloads clone each source, record the clone in the caller's list,
 * set its colour index and register it in contrast mode. EraseAllTransient takes that same list to
 * unregister and dispose every clone and empty it, so the list is the caller's only handle on the
 * clones.
 */
namespace solnoriaSlope.Utils
{
    using System;
    using System.Collections.Generic;
    using Teigha.DatabaseServices;
    using Teigha.GraphicsInterface;
    using Teigha.Geometry;
    using Teigha.Runtime;

    /// <summary>
    /// Utils for transient
    /// </summary>
    public static class TransientUtils
    {
        /// <summary>
        /// Draws transient preview from entityIds
        /// </summary>
        /// <param name="transientStorage">Transient lines storage</param>
        /// <param name="colorIndex">Color index</param>
        /// <param name="ids">Object IDs</param>
        public static void CloneEntityToTransient(List<Entity> transientStorage, int colorIndex = 1, params ObjectId[] ids)
        {
            var transientManager = TransientManager.CurrentTransientManager;
            foreach (var id in ids)
            {
                // The source entity is only opened for read and cloned, so it keeps its colour;
                // only the clone gets colorIndex, which defaults to 1.
                var origEntity = (Entity)id.GetObject(OpenMode.ForRead);
                var cloneEntity = (Entity)origEntity.Clone();
                transientStorage.Add(cloneEntity);
                cloneEntity.ColorIndex = colorIndex;
                transientManager.AddTransient(cloneEntity, TransientDrawingMode.Contrast, 0, new IntegerCollection());
            }
        }

        /// <summary>
        /// Draws transient preview from entities
        /// </summary>
        /// <param name="transientStorage">Transient lines storage</param>
        /// <param name="colorIndex">Color index</param>
        /// <param name="entities">Entities</param>
        public static void CloneEntityToTransient(List<Entity> transientStorage, int colorIndex = 1, params Entity[] entities)
        {
            var transientManager = TransientManager.CurrentTransientManager;
            foreach (var entity in entities)
            {
                // This works the same as the id overload, but for entities already in memory; the
                // passed entity itself is not shown or recoloured.
                var clone = (Entity)entity.Clone();
                transientStorage.Add(clone);
                clone.ColorIndex = colorIndex;
                transientManager.AddTransient(clone, TransientDrawingMode.Contrast, 0, new IntegerCollection());
            }
        }

        /// <summary>
        /// Erases all transient objects
        /// </summary>
        public static void EraseAllTransient(List<Entity> activeTransient)
        {
            var transientManager = TransientManager.CurrentTransientManager;
            foreach (var drawable in activeTransient)
            {
                // Each clone is unregistered before it is disposed, and the list is cleared
                // afterwards so it can be reused for the next preview.
                transientManager.EraseTransient(drawable, new IntegerCollection());
                drawable.Dispose();
            }

            activeTransient.Clear();
        }
    }
}
