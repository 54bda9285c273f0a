using System;
using System.Collections.Generic;
using JetBrains.Annotations;
#if NANOCAD
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
#endif

#if NANOCAD
namespace solnoriaDimByLine.Utils
#else
namespace mpDimByLine.Utils
#endif
{
    /// <summary>
    /// Finds where a curve crosses the geometry inside a block reference, including nested blocks.
    /// </summary>
    public static class BlockUtils
    {
        public static void CollectIntersections(
            Curve curve,
            BlockReference blockRef,
            HashSet<Point3d> result,
            bool intersectOnlyWithOuterEntities)
        {
            // When true, at most the two outermost crossings along the curve are kept instead of
            // every crossing inside the block.
            if (!intersectOnlyWithOuterEntities)
                CollectIntersectionsWithBlockExploded(curve, blockRef, result);
            else
                CollectEdgeIntersectionsWithBlock(curve, blockRef, result);
        }

        /// <summary>
        /// Reduces all crossings with the exploded block to the first and last by curve parameter,
        /// so one block yields at most two points.
        /// </summary>
        private static void CollectEdgeIntersectionsWithBlock(Curve curve, BlockReference blockRef, HashSet<Point3d> result)
        {
            // Вместо ручного обхода границ блока используем Explode, так как GeometricExtents иногда
            // дает неверную информацию о bounding box.
            HashSet<Point3d> allIntersections = new HashSet<Point3d>();
            CollectIntersectionsWithBlockExploded(curve, blockRef, allIntersections);

            // Нет пересечений с линией
            if (allIntersections.Count == 0)
                return;

            // Так же, как и ранее ищем наиболее удаленные точки
            double minParam = double.MaxValue;
            // Start values chosen so the first intersection always replaces both the minimum and
            // the maximum.
            double maxParam = double.MinValue;
            Point3d firstPoint = default;
            Point3d lastPoint = default;

            foreach (var intersection in allIntersections)
            {
                var param = curve.GetParameterAtPoint(intersection);
                if (param < minParam)
                {
                    minParam = param;
                    firstPoint = intersection;
                }

                if (param > maxParam)
                {
                    maxParam = param;
                    lastPoint = intersection;
                }
            }

            // Always added, because the empty set returned earlier.
            result.Add(firstPoint);

            // Второй добавляем, но только при условии, что это не конец первичной полилинии (он вне блока)
            if (!IsPointInsideBlock(curve.EndPoint, blockRef))
            {
                // И есть три или более точек
                if (allIntersections.Count > 1)
                    result.Add(lastPoint);
            }
        }

        /// <summary>
        /// Tests the point against the axis-aligned extents box in all three axes, boundaries
        /// included; if the extents cannot be read it answers false.
        /// </summary>
        [UsedImplicitly]
        private static bool IsPointInsideBlock(Point3d pt, BlockReference blockRef)
        {
            try
            {
                var extents = blockRef.GeometricExtents;
                return pt.X >= extents.MinPoint.X &&
                       pt.X <= extents.MaxPoint.X &&
                       pt.Y >= extents.MinPoint.Y &&
                       pt.Y <= extents.MaxPoint.Y &&
                       pt.Z >= extents.MinPoint.Z &&
                       pt.Z <= extents.MaxPoint.Z;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Explode produces new, non-database objects that this method disposes; a nested block
        /// reference is walked recursively.
        /// </summary>
        private static void CollectIntersectionsWithBlockExploded(Curve curve, BlockReference blockRef, HashSet<Point3d> result)
        {
            using (DBObjectCollection collection = new DBObjectCollection())
            {
                blockRef.Explode(collection);
                foreach (object obj in collection)
                {
                    if (obj is BlockReference newBlockRef)
                    {
                        // Вложенные блоки
                        CollectIntersectionsWithBlockExploded(curve, newBlockRef, result);
                    }

                    if (obj is Entity entity)
                    {
                        // Only curves, block references and hatches are intersected; everything
                        // else is skipped.
                        if (!(entity is Curve) && !(entity is BlockReference) && !(entity is Hatch))
                            continue;
                        try
                        {
                            Point3dCollection intersectionPts = new Point3dCollection();
                            // OnBothOperands keeps only points lying on both objects, not on their
                            // extensions.
                            curve.IntersectWith(entity, Intersect.OnBothOperands, intersectionPts, IntPtr.Zero, IntPtr.Zero);
                            foreach (Point3d pt in intersectionPts)
                                result.Add(pt);
                        }
#if NANOCAD
                        catch (Teigha.Runtime.Exception ex) when (ex.ErrorStatus == ErrorStatus.NotApplicable)
#else
                        catch (Autodesk.AutoCAD.Runtime.Exception ex) when (ex.ErrorStatus == ErrorStatus.NotApplicable)
#endif
                        {
                            // Ошибку, когда с линией нет пересечений, игнорируем
                        }
#if NANOCAD
                        catch (Teigha.Runtime.Exception)
#else
                        catch (Autodesk.AutoCAD.Runtime.Exception)
#endif
                        {
                            // ignore
                        }
                    }

                    ((DisposableWrapper)obj).Dispose();
                }
            }
        }
    }
}
