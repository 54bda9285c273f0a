/*
 * Keeps only the entities of a selection that at least one curve crosses. Attribute references are
 * first swapped for their owning block references, and each curve is tested against every
 * candidate. Intersecting blocks are then expanded back into attribute entities, and the result is
 * the subset of the original list whose Ids matched, in the original order. A block is tested
 * first through the reference's own IntersectWith and, only if that finds points, against its
 * exploded geometry, recursing into nested blocks. One Point3dCollection is shared through a test
 * and cleared before each IntersectWith call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace solnoriaNumbering.Helpers;

public class IntersectionHelper
{
    /// <summary>
    /// A Teigha exception whose Message equals one of these names skips the current entity or block
    /// part; any other exception is rethrown.
    /// </summary>
    private static readonly List<string> ErrorTypesToIgnore = new()
    {
        "eNullExtents", "eNotApplicable", "eNotImplementedYet"
    };
    
    public static List<Entity> FilterEntitiesByIntersection(List<Curve> curves, List<Entity> objectToSearch)
    {
        List<Entity> filteredObjects = new List<Entity>();
        // The swap works on a copy, so objectToSearch itself is not changed here.
        var objectToSearchIntersect = ReplaceAttributesWithBlocks(objectToSearch);
        foreach (Curve? curve in curves)
        {
            if (curve == null)
                continue;
            
            var intersectingObjects = GetIntersectingObjectIds(curve, objectToSearchIntersect);
            if (intersectingObjects.Count == 0)
                continue;

            filteredObjects.AddRange(intersectingObjects);
        }
        ReplaceBlocksWithAttributes(filteredObjects);

        // Join yields the caller's own instances from objectToSearch, in its order, for Ids found
        // among the filtered entities, so attributes reopened from the database map back to the
        // original objects.
        var result =
            objectToSearch.Join(filteredObjects, a => a.Id, b => b.Id, (a, b) => a).ToList();
        return result;
    }
    
    private static List<Entity> GetIntersectingObjectIds(Curve curve, List<Entity> objectToSearchIds)
    {
        List<Entity> intersectingObjects = new();
        Point3dCollection tempCollection = new();
        foreach (Entity entity in objectToSearchIds)
        {
            try
            {
                // Block references get the two-stage block test. Other entities are tested
                // directly with OnBothOperands, so only points lying on both actual objects count.
                if (entity is BlockReference block)
                {
                    if (IsBlockIntersecting(block, curve, tempCollection))
                    {
                        intersectingObjects.Add(entity);
                    }
                }
                else
                {
                    tempCollection.Clear();
                    curve.IntersectWith(entity, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);
                    if (tempCollection.Count > 0)
                    {
                        intersectingObjects.Add(entity);
                    }
                }
            }
            catch (Teigha.Runtime.Exception ex)
            {
                if (ErrorTypesToIgnore.Contains(ex.Message))
                    continue;
                throw;
            }
        }
        
        return intersectingObjects;
    }
    
    private static bool IsBlockBoundariesIntersectEntity(BlockReference block, Curve curve, Point3dCollection tempCollection)
    {
        tempCollection.Clear();
        block.IntersectWith(curve, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);
        return tempCollection.Count > 0;
    }
    
    /// <summary>
    /// Explode yields non-database copies of the block parts, and the using block disposes each one
    /// it enters. Hidden or boundless attribute definitions are skipped, nested references recurse,
    /// and the first part that meets the curve ends the search with true.
    /// </summary>
    private static bool IsBlockGeometryIntersectCurve(BlockReference block, Curve curve, Point3dCollection tempCollection)
    {
        DBObjectCollection blockParts = new DBObjectCollection();
        block.Explode(blockParts);
        foreach (DBObject part in blockParts)
        {
            try
            {
                using (part)
                {
                    if (part is AttributeDefinition { Bounds: null } or AttributeDefinition { Visible: false })
                        continue;
                    if (part is BlockReference nestedBlock)
                    {
                        if (IsBlockIntersecting(nestedBlock, curve, tempCollection))
                            return true;
                        continue;
                    }

                    if (part is not Entity partEntity)
                        continue;
                    
                    tempCollection.Clear();
                    curve.IntersectWith(partEntity, Intersect.OnBothOperands, tempCollection, IntPtr.Zero, IntPtr.Zero);
                    if (tempCollection.Count > 0)
                        return true;
                }
            }
            catch (Teigha.Runtime.Exception ex)
            {
                if (ErrorTypesToIgnore.Contains(ex.Message))
                    continue;
                throw;
            }
        }
        
        return false;
    }
    
    private static bool IsBlockIntersecting(BlockReference block, Curve curve, Point3dCollection tempCollection)
    {
        // The whole-reference check comes first, so exploding happens only for blocks that already
        // report an intersection.
        if (!IsBlockBoundariesIntersectEntity(block, curve, tempCollection))
            return false;
        
        return IsBlockGeometryIntersectCurve(block, curve, tempCollection);
    }
    
    /// <summary>
    /// Returns a copy in which each attribute owned by a block reference is replaced by that block,
    /// placed at the front. Further attributes of the same block are dropped, so each block is
    /// tested once. Attributes with other owners stay as they are.
    /// </summary>
    private static List<Entity> ReplaceAttributesWithBlocks(List<Entity> originalEntities)
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var tr = db.TransactionManager.TopTransaction;
        
        List<Entity> entities = originalEntities.ToList();
        List<ObjectId> processedBlockIds = new();
        for (int i = 0; i < entities.Count; i++)
        {
            Entity entity = entities[i];
            if (entity is not AttributeReference attribute)
                continue;

            if (attribute.OwnerId.ObjectClass.Equals(RXObject.GetClass(typeof(BlockReference))))
            {
                if (processedBlockIds.Contains(attribute.OwnerId))
                {
                    // The i-- is needed because the removed entry's successor moved into slot i.
                    entities.Remove(entity);
                    i--;
                    continue;
                }
                
                var block = (BlockReference)tr.GetObject(attribute.OwnerId, OpenMode.ForRead);
                processedBlockIds.Add(attribute.OwnerId);
                // Removing at i and inserting at 0 shift the earlier items right by one, so the
                // next unseen item sits at i + 1 and no i-- is needed.
                entities.Remove(entity);
                entities.Insert(0, block);
            }
        }
        
        return entities;
    }

    /// <summary>
    /// Replaces each block reference by the attributes EntityHelper.GetValidBlockAttributeIds
    /// picks, opened for write through the top transaction and appended to the end. The appended
    /// attributes are not block references, so later passes skip them.
    /// </summary>
    private static void ReplaceBlocksWithAttributes(List<Entity> entities)
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var tr = db.TransactionManager.TopTransaction;

        for (int i = 0; i < entities.Count; i++)
        {
            Entity entity = entities[i];
            if (entity is not BlockReference block)
                continue;
            
            List<ObjectId> validIds = EntityHelper.GetValidBlockAttributeIds(block);
            foreach (ObjectId id in validIds)
            {
                var attribute = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                entities.Add(attribute);
            }

            entities.Remove(entity);
            i--;
        }
    }
}
