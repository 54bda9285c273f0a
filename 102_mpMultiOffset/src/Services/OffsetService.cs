/*
 * Creates offset curves of the source objects at every distance and hands each result to a
 * caller-supplied action. AddOffsetsToDrawing uses the shared static walk to append results to the
 * current space in one transaction, and the preview manager uses it to show transients. Each
 * result takes the source's layer and color before the action runs. Errors during the walk are
 * shown to the user rather than thrown.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mpMultiOffset.Data;
using mpMultiOffset.Utils;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace mpMultiOffset.Services
{
    /// <summary>
    /// Service for performing offsets
    /// </summary>
    public class OffsetService
    {
        /// <summary>
        /// Adds offset entities to the drawing
        /// </summary>
        /// <param name="doc">The document to draw the offsets in</param>
        /// <param name="sourceIds">The id objects to drawing offsets</param>
        /// <param name="distances">The offset distances</param>
        public void AddOffsetsToDrawing(Document doc, List<ObjectId> sourceIds, OffsetDistances distances)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The current space is whichever space is active, model or paper, and is opened
                // for write so entities can be appended.
                var btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                ProcessOffsetEntitiesForObjects(
                    tr,
                    sourceIds,
                    distances,
                    (ent, _) =>
                    {
                        btr.AppendEntity(ent);
                        // Registering with the transaction ties the new entity to the commit
                        // below.
                        tr.AddNewlyCreatedDBObject(ent, true);
                    });

                // The walk catches its own errors, so this commit still runs after a failure and
                // keeps offsets created before it.
                tr.Commit();
            }
        }

        /// <summary>
        /// Process the offset entities for the objects
        /// </summary>
        /// <param name="transaction">The transaction</param>
        /// <param name="sourceIds">The ids objects</param>
        /// <param name="distances">The offset distances</param>
        /// <param name="processEntity">Process entity method</param>
        public static void ProcessOffsetEntitiesForObjects(
            Transaction transaction,
            IReadOnlyList<ObjectId> sourceIds,
            OffsetDistances distances,
            System.Action<Entity, Curve> processEntity)
        {
            try
            {
                foreach (var objectId in sourceIds)
                {
                    // Ids are checked by class before opening, so non-curve objects from an
                    // unfiltered pick set are skipped.
                    if (!objectId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Curve))))
                        continue;
                    
                    var source = transaction.GetObject(objectId, OpenMode.ForRead) as Curve;
                    ProcessOffsetEntities(source, distances, processEntity);
                }
            }
            catch (Exception ex)
            {
                // InvalidInput gets a localized message and other errors the exception box; in
                // both cases the remaining sources and distances are abandoned.
                if (ex.ErrorStatus == ErrorStatus.InvalidInput)
                {
                    MessageBox.Show(Language.GetItem("e1"));
                }
                else
                {
                    ExceptionBox.Show(ex);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        }

        private static void ProcessOffsetEntities(
            Curve source,
            OffsetDistances distances,
            System.Action<Entity, Curve> processEntity)
        {
            // Distances is the union of all four sets, so a value in several sets is offset once;
            // its sign picks the side of the curve.
            foreach (var d in distances.Distances)
            {
                var offsetCollection = source.GetOffsetCurves(d);
                if (offsetCollection == null)
                    continue;

                ProcessOffsets(source, offsetCollection, processEntity);
            }
        }

        private static void ProcessOffsets(
            Curve source, 
            DBObjectCollection offsetCollection,
            System.Action<Entity, Curve> processEntity)
        {
            foreach (DBObject dbObject in offsetCollection)
            {
                // Non-entity results are disposed because they go nowhere.
                if (dbObject is not Entity entity)
                {
                    dbObject?.Dispose();
                    continue;
                }

                try
                {
                    entity.LayerId = source.LayerId;
                    entity.Color = source.Color;

                    processEntity(entity, source);
                }
                catch
                {
                    // If styling or the action throws, the entity is disposed and the loop moves
                    // on without reporting it.
                    entity?.Dispose();
                }
            }
        }
    }
}
