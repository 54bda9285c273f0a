/*
 * Finds which of a set of drawing entities are crossed by any of a set of curves, working inside
 * the active document's top transaction. Before testing, attribute references are swapped for the
 * block references that own them, so each block is tested as a whole. After testing, blocks that
 * were hit are swapped back for their attributes. A block counts as hit only if the reference
 * itself reports an intersection and then one of its exploded parts does too, recursing into
 * nested blocks. One point collection is shared through the private methods and cleared before
 * each test.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace mpNumbering.Helpers
{
    public class IntersectionHelper
    {
        /// <summary>
        /// Entities whose intersection test throws an AutoCAD exception with one of these messages
        /// are skipped instead of ending the search.
        /// </summary>
        private static readonly List<string> ErrorTypesToIgnore = ["eNullExtents", "eNotApplicable", "eNotImplementedYet"];
         public static List<Entity> FilterEntitiesByIntersection(List<Curve> curves, List<Entity> objectToSearch)
        {
            List<Entity> result =[];
            // The search runs on a copy, so the caller's list keeps its attribute references.
            List<Entity> updatedObjectsToSearch = ReplaceAttributesWithBlocks(objectToSearch);
            
            foreach (Curve curve in curves)
            {
                if (curve == null) continue;
                List<Entity> intersectingObjects = GetIntersectingObjectIds(curve, updatedObjectsToSearch);
                if (intersectingObjects.Count == 0) continue;
                result.AddRange(intersectingObjects);
            }

            // Block hits are turned back into their attribute entities, opened for write, so the
            // Id join below can match them to attribute references in the input. A block reference
            // passed in directly is removed here and so never appears in the output.
            ReplaceBlocksWithAttributes(result);
                
            // The join keeps the caller's instances in the input order; an entity hit by two
            // curves matches twice and is returned twice.
            List<Entity> filteredObjects = objectToSearch
                .Join(result, a => a.Id, b => b.Id, (a, _) => a)
                .ToList();

            return filteredObjects;
        }

        private static List<Entity> GetIntersectingObjectIds(Curve curve, List<Entity> objectToSearchIds)
        {
            List<Entity> resultingObjects = [];

            // One collection is reused for every test; each test clears it first, so a count above
            // zero means that test alone found points.
            Point3dCollection tempCollection = [];
            
            foreach (Entity entity in objectToSearchIds)
            {
                try
                {
                    if (entity is BlockReference block)
                    {
                        if (IsBlockIntersecting(block, curve, tempCollection))
                        {
                            resultingObjects.Add(entity);
                        }

                        continue;
                    }
                    
                    tempCollection.Clear();
                    curve.IntersectWith(entity, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);

                    if (tempCollection.Count > 0)
                    {
                        resultingObjects.Add(entity);
                    }
                }
                catch (AcException ex)
                {
                    if (ErrorTypesToIgnore.Contains(ex.Message))
                        continue;
                    
                    throw;
                }
            }

            return resultingObjects;
        }

        /// <summary>
        /// Checks if block boundaries intersect entity.
        /// </summary>
        private static bool IsBlockBoundariesIntersectEntity(BlockReference block, Curve curve, Point3dCollection tempCollection)
        {
            tempCollection.Clear();
            block.IntersectWith(curve, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);

            return tempCollection.Count > 0;
        }

        /// <summary>
        /// Chceks if block geometry intersect curve.
        /// </summary>
        private static bool IsBlockGeometryIntersectCurve(BlockReference block, Curve curve, Point3dCollection tempCollection)
        {
            DBObjectCollection explodedObjects = [];
            // Explode writes new objects that are not in the database into the collection; each is
            // disposed by the using block when its iteration ends.
            block.Explode(explodedObjects);

            foreach (DBObject obj in explodedObjects)
            {
                try
                {
                    using (obj)
                    {
                        // Attribute definitions that have no extents or are hidden are not tested,
                        // so invisible attribute text can't count as a hit.
                        if (obj is AttributeDefinition definition
                            && (!definition.Bounds.HasValue || !definition.Visible))
                        {
                            continue;
                        }
                    
                        if (obj is BlockReference nestedBlock)
                        {
                            // Nested references go through the same two-stage test, so the check
                            // recurses to any depth of nesting.
                            if (IsBlockIntersecting(nestedBlock, curve, tempCollection))
                            {
                                return true;
                            }

                            continue;
                        }

                        if (obj is not Entity entity)
                            continue;

                        tempCollection.Clear();
                        curve.IntersectWith(entity, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);
                        if (tempCollection.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                catch (AcException ex)
                {
                    if (ErrorTypesToIgnore.Contains(ex.Message))
                        continue;
                    
                    throw;
                }
            }
        
            return false;
        }

        /// <summary>
        /// Checks if block intersect entity
        /// </summary>
        private static bool IsBlockIntersecting(BlockReference block, Curve curve, Point3dCollection tempCollection)
        {
            // The reference's own test runs first and short-circuits, so the block is exploded
            // only when that test finds points.
            return IsBlockBoundariesIntersectEntity(block, curve, tempCollection)
                   && IsBlockGeometryIntersectCurve(block, curve, tempCollection);
        }

        /// <summary>
        /// Changes search to use block reference with attribute instead of
        /// just attribute entity.
        /// </summary>
        /// <param name="originalEntities">List of Ids to search for intersection on</param>
        /// <returns></returns>
        private static List<Entity> ReplaceAttributesWithBlocks(List<Entity> originalEntities)
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // A top transaction must already be open; the owning block references are read through
            // it.
            Transaction tr = db.TransactionManager.TopTransaction;
            
            List<Entity> entities = originalEntities.ToList();
            List<ObjectId> replacedBlockReferences = [];
            
            for (int i = 0; i < entities.Count; i++)
            {
                Entity entity = entities[i];
                
                if(entity is not AttributeReference attRef)
                    continue;
                
                ObjectId ownerId = attRef.OwnerId;

                if (!ownerId.ObjectClass.Equals(RXObject.GetClass(typeof(BlockReference))))
                    continue;

                // Other attributes of a block that is already in the list are dropped, so each
                // block is tested once; i-- revisits the slot the next element moved into.
                if (replacedBlockReferences.Contains(ownerId))
                {
                    entities.Remove(entity);
                    i--;
                    continue;
                }
                
                BlockReference blockReference = (BlockReference)tr.GetObject(ownerId, OpenMode.ForRead);
                replacedBlockReferences.Add(ownerId);
                
                // Removing the attribute at i and inserting its block at index 0 keeps the count
                // the same and shifts earlier items up by one, so index i+1 is still the next
                // unvisited item. For [X, A] with A owned by B, the list becomes [B, X].
                entities.Remove(entity);
                entities.Insert(0, blockReference);
            }

            return entities;
        }

        private static void ReplaceBlocksWithAttributes(List<Entity> entities)
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.TopTransaction;

            for (int i = 0; i < entities.Count; i++)
            {
                Entity entity = entities[i];
                
                if(entity is not BlockReference block)
                    continue;

                // Attributes are appended at the end; they aren't block references, so the loop
                // passes over them when it reaches them.
                List<ObjectId> attributeIds = EntityHelper.GetValidBlockAttributeIds(block);

                foreach (ObjectId id in attributeIds)
                {
                    Entity attributeReference = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    entities.Add(attributeReference);
                }
                
                entities.Remove(entity);
                // After removing the block at i, i-- makes the next pass read the element that
                // moved into slot i.
                i--;
            }
        }
    }
}
