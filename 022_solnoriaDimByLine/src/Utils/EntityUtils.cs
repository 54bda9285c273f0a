using System.Collections.Generic;
using System.Linq;
#if NANOCAD
using HostMgd.ApplicationServices;
using solnoriaDimByLine.Configurations;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using mpDimByLine.Configurations;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
#endif

#if NANOCAD
namespace solnoriaDimByLine.Utils
#else
namespace mpDimByLine.Utils
#endif
{
    /// <summary>
    /// Computes the points where the user curve crosses the filtered drawing entities.
    /// </summary>
    public static class EntityUtils
    {
        /// <summary>
        /// Cache of filtered entity ids, built once per command and cleared by ResetCache; entries
        /// that can never intersect are removed from it as they are found, so repeated calls skip
        /// them.
        /// </summary>
        public static List<ObjectId> Entities;

        public static void ResetCache()
        {
            Entities = null;
        }

        public static List<Point3d> FindIntersections(Curve curve, Configuration configuration)
        {
            if (curve == null || configuration == null)
                return new List<Point3d>();
            var intersections = new HashSet<Point3d>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // An open-close transaction started here is ended in the finally block; a caller's top
            // transaction is left alone.
            Transaction tr = doc.TransactionManager.TopTransaction ??
                             doc.TransactionManager.StartOpenCloseTransaction();
            try
            {
                // Copied with ToList because CollectIntersections removes ids from the cached list
                // while it is iterated.
                foreach (ObjectId objectId in GetEntitiesIdsToWorkWith(configuration).ToList())
                {
                    if (tr.GetObject(objectId, OpenMode.ForRead) is Entity entity)
                        CollectIntersections(curve, entity, intersections, configuration.BlockIntersectOnlyWithOuterEntities);
                }
            }
            finally
            {
                if (tr is OpenCloseTransaction openCloseTransaction)
                {
                    openCloseTransaction.Commit();
                    openCloseTransaction.Dispose();
                }
            }

            // The HashSet drops points that are exactly equal, for example one crossing reported
            // by two adjacent segments; near-equal points stay.
            return intersections.ToList();
        }

        private static List<ObjectId> GetEntitiesIdsToWorkWith(Configuration configuration)
        {
            // The cached list ignores the configuration passed in, so filter changes take effect
            // only after ResetCache.
            if (Entities != null)
                return Entities;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Transaction tr = doc.TransactionManager.TopTransaction ??
                             doc.TransactionManager.StartOpenCloseTransaction();
            var result = new List<ObjectId>();
            try
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId objectId in btr)
                {
                    if (tr.GetObject(objectId, OpenMode.ForRead) is Entity entity && FilterEntity(entity, configuration))
                        result.Add(objectId);
                }
            }
            finally
            {
                if (tr is OpenCloseTransaction openCloseTransaction)
                {
                    openCloseTransaction.Abort();
                    openCloseTransaction.Dispose();
                }
            }

            Entities = result;
            return result;
        }

        /// <summary>
        /// Each filter rejects an entity only when a matching item exists and is disabled; a name
        /// with no item passes.
        /// </summary>
        private static bool FilterEntity(Entity entity, Configuration configuration)
        {
            if (configuration.UseEntityTypeFilters)
            {
                // With type filtering on, types missing from Constants.Types are always rejected.
                if (!Constants.Types.TryGetValue(entity.GetType(), out string typeName))
                    return false;
                var typeFilter = configuration.EntityTypeFilters.FirstOrDefault(x => x.Name == typeName);
                if (typeFilter != null && typeFilter.IsEnabled == false)
                    return false;
            }
            if (configuration.UseLayerFilters)
            {
                var layerFilter = configuration.LayerFilters.FirstOrDefault(x => x.Name == entity.Layer);
                if (layerFilter != null && layerFilter.IsEnabled == false)
                    return false;
            }

            if (configuration.UseColorFilters)
            {
                // Same comma-to-dot normalisation as ColorUtils, so names match the stored colour
                // filter items.
                var colorName = entity.Color.ColorNameForDisplay.Replace(',', '.');
                var colorFilter = configuration.ColorFilters.FirstOrDefault(x => x.Name == colorName);
                if (colorFilter != null && colorFilter.IsEnabled == false)
                    return false;
            }

            return true;
        }

        private static void CollectIntersections(
            Curve curve,
            Entity entity,
            HashSet<Point3d> result,
            bool intersectOnlyWithOuterEntities)
        {
            if (entity is BlockReference blockReference)
            {
                BlockUtils.CollectIntersections(curve, blockReference, result, intersectOnlyWithOuterEntities);
                return;
            }

            // Entities that cannot be intersected are dropped from the cache for later calls.
            if (!(entity is Curve) && !(entity is Hatch))
            {
                Entities.Remove(entity.ObjectId);
                return;
            }

            var intersectionPts = new Point3dCollection();
            try
            {
                curve.IntersectWith(entity, Intersect.OnBothOperands, intersectionPts, System.IntPtr.Zero, System.IntPtr.Zero);
            }
            catch (Exception ex) when (ex.ErrorStatus == ErrorStatus.NotApplicable)
            {
                // Ошибку, когда с линией нет пересечений, игнорируем
                Entities.Remove(entity.ObjectId);
            }
            catch (Exception ex) when (ex.ErrorStatus == ErrorStatus.MismatchObject)
            {
                // When a MismatchObject exception is thrown against a block, it seems to be a problem related to a complex block. 
                Entities.Remove(entity.ObjectId);
            }
            catch (Exception ex) when ((int) ex.ErrorStatus == 212)
            {
                // Шрифт
                Entities.Remove(entity.ObjectId);
            }
            catch (Exception)
            {
                // ignore
            }

            // After a caught exception the collection may be empty, so nothing is added.
            foreach (Point3d pt in intersectionPts)
                result.Add(pt);
        }
    }
}
