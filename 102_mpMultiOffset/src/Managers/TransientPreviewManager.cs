/*
 * Shows offset results as temporary on-screen graphics without adding them to the drawing.
 * UpdatePreview discards the previous preview. It then asks the offset service to build offset
 * curves for the sources inside a transaction, registers each curve as a transient and records it
 * with its viewport collection. ClearPreview erases exactly those recorded pairs, so the list is
 * the only record of what is on screen.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Exception = System.Exception;
using mpMultiOffset.Data;
using mpMultiOffset.Services;
using IntegerCollection = Autodesk.AutoCAD.Geometry.IntegerCollection;

namespace mpMultiOffset.Managers
{
    /// <summary>
    /// Transient preview manager for drawing offsets.
    /// </summary>
    public class TransientPreviewManager
    {
        /// <summary>
        /// Each entry keeps the viewport collection the entity was added with, because the same
        /// collection is passed back when erasing it.
        /// </summary>
        private readonly List<(Entity Entity, IntegerCollection Viewports)> _currentTransients = new List<(Entity, IntegerCollection)>();

        /// <summary>
        /// Adds offsets to the transient display.
        /// </summary>
        /// <param name="document">The document to draw the offsets in.</param>
        /// <param name="sourceIds">The ObjectIds of the source objects.</param>
        /// <param name="distances">The distances to offset the objects by.</param>
        public void UpdatePreview(
            Document document,
            IReadOnlyList<ObjectId> sourceIds, 
            OffsetDistances distances)
        {
            // Clearing first stops repeated calls, one per text change, from stacking previews.
            ClearPreview();

            var transactionManager = document.Database.TransactionManager;
            var tm = TransientManager.CurrentTransientManager;

            using (var tr = transactionManager.StartTransaction())
            {
                // The callback only adds transients and appends nothing to the database, so the
                // transaction here just reads the sources.
                OffsetService.ProcessOffsetEntitiesForObjects(tr, sourceIds, distances, (ent, _) =>
                {
                    var vpMask = new IntegerCollection();
                    tm.AddTransient(ent, TransientDrawingMode.DirectShortTerm, 128, vpMask);
                    _currentTransients.Add((ent, vpMask));
                });

                document.Editor.Regen();
                tr.Commit();
            }
        }

        /// <summary>
        /// Clears all transients
        /// </summary>
        public void ClearPreview()
        {
            if (_currentTransients.Count == 0)
                return;

            var tm = TransientManager.CurrentTransientManager;

            foreach (var (entity, viewports) in _currentTransients)
            {
                try
                {
                    tm.EraseTransient(entity, viewports);
                }
                catch
                {
                    // If erasing fails, the entity is disposed instead; either way the list is
                    // emptied below.
                    entity?.Dispose();
                }
            }

            _currentTransients.Clear();
        }
    }
}
