/*
 * Moves one entity to a target elevation and reports the outcome as an EntityStatus. With
 * flattening on, lines, splines, 3D polylines and tilted lightweight or 2D polylines are pressed
 * onto the horizontal plane at the target Z and return at once. Every other entity, and every
 * entity when flattening is off, is shifted vertically. The shift is the difference between the
 * target and a base Z. The base Z comes from the dimension text, the multileader content, or the
 * bounding box, chosen by the reference point type.
 */
namespace mpSetHeight
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Enum;
    using System;
    using System.Linq;

    /// <summary>
    /// Изменение высотной отметки для любого примитива
    /// </summary>
    public static class ElevationSetter
    {
        /// <summary>
        /// Изменение высотной отметки в основном контексте
        /// </summary>
        /// <param name="entity">Примитив для изменения</param>
        /// <param name="newZ">Новая высотная отметка</param>
        /// <param name="isFlattenOn">Опция уплощения</param>
        /// <param name="referencePointType">Точка привязки</param>
        /// <returns></returns>
        public static EntityStatus SetElevation(
            Entity entity,
            double newZ,
            bool isFlattenOn,
            ReferencePointType referencePointType)
        {
            // An entity matching no flatten case falls through to the vertical shift below.
            if (isFlattenOn)
            {
                switch (entity)
                {
                    case Line line:
                        // Both ends are set to newZ, so a sloped line becomes level at exactly the
                        // target height, whatever the reference point.
                        line.StartPoint = new Point3d(line.StartPoint.X, line.StartPoint.Y, newZ);
                        line.EndPoint = new Point3d(line.EndPoint.X, line.EndPoint.Y, newZ);
                        return EntityStatus.Ok;
                    case Spline or Polyline3d:
                        // Projecting along Z onto this plane sets the Z of every point to newZ.
                        var plane = new Plane(new Point3d(0, 0, newZ), Vector3d.ZAxis);
                        entity.TransformBy(Matrix3d.Projection(plane, Vector3d.ZAxis));
                        return EntityStatus.Ok;
                    // Polylines whose normal is not parallel to Z are flattened here. Vertical
                    // ones come back as InVerticalPlane.
                    case Polyline polyline when !polyline.Normal.IsParallelTo(Vector3d.ZAxis):
                        return TryFlatten(polyline, newZ);
                    case Polyline2d polyline when !polyline.Normal.IsParallelTo(Vector3d.ZAxis):
                        return TryFlatten(polyline, newZ);
                }
            }

            // A failure to find the base Z, which happens when there are no bounds, is returned as
            // is.
            var checkBaseElevationStatus = TryGetBaseZ(entity, referencePointType, out var baseZ);
            if (checkBaseElevationStatus != EntityStatus.Ok)
                return checkBaseElevationStatus;

            // Есть необходимость изменения высоты?
            var deltaZ = newZ - baseZ;
            // For example, a base of 3.0 and a target of 5.0 give a displacement of +2.0 along Z.
            // A zero delta skips the transform.
            if (deltaZ != 0)
            {
                entity.TransformBy(
                    Matrix3d.Displacement(
                        new Vector3d(0, 0, deltaZ)));
            }

            return EntityStatus.Ok;
        }
        
        /// <summary>
        /// Dimensions, and multileaders with block or MText content, take Z from that content and
        /// ignore referencePointType. Other multileaders and all other entities use their bounds.
        /// </summary>
        private static EntityStatus TryGetBaseZ(Entity entity, ReferencePointType referencePointType, out double baseZ)
        {
            switch (entity)
            {
                case Dimension dimension:
                    baseZ = dimension.TextPosition.Z;
                    return EntityStatus.Ok;
                case MLeader mLeader:
                    switch (mLeader.ContentType)
                    {
                        case ContentType.BlockContent:
                            baseZ = mLeader.BlockPosition.Z;
                            return EntityStatus.Ok;
                        case ContentType.MTextContent:
                            baseZ = mLeader.TextLocation.Z;
                            return EntityStatus.Ok;
                    }

                    break;
            }

            // An entity with no bounds is reported as UnsupportedType, with baseZ set to 0.
            if (entity.Bounds is not { } ext)
            {
                baseZ = 0;
                return EntityStatus.UnsupportedType;
            }

            // For example, bounds with Z from 2 to 6 give 6 for Top, 4 for Middle, and 2 for
            // Bottom or any other value.
            baseZ = referencePointType switch
            {
                ReferencePointType.Top => ext.MaxPoint.Z,
                ReferencePointType.Middle => (ext.MinPoint.Z + ext.MaxPoint.Z) / 2.0,
                _ => ext.MinPoint.Z
            };
            return EntityStatus.Ok;
        }

        // ReSharper disable once InconsistentNaming
        private static EntityStatus TryFlatten(Polyline polyline, double z)
        {
            // A vertical polyline projects to a line in plan, so it is not flattened.
            if (IsVertical(polyline.Normal))
                return EntityStatus.InVerticalPlane;

            // A negative normal Z means the polyline is seen from below. The bulge signs are
            // flipped so the arcs keep their direction in plan.
            var normalZIsNegative = polyline.Normal.Z < 0;

            // World vertex positions are read before Normal and Elevation change, because those
            // changes reinterpret the stored 2D coordinates.
            var vertices = Enumerable
                .Range(0, polyline.NumberOfVertices)
                .Select(polyline.GetPoint3dAt)
                .ToList();

            polyline.Normal = Vector3d.ZAxis;
            polyline.Elevation = z;

            for (int i = 0; i < vertices.Count; i++)
            {
                // Only X and Y are kept, and the Z now comes from Elevation.
                polyline.SetPointAt(i, new Point2d(vertices[i].X, vertices[i].Y));
                if (normalZIsNegative)
                    polyline.SetBulgeAt(i, -polyline.GetBulgeAt(i));
            }

            return EntityStatus.Ok;
        }

        // ReSharper disable once InconsistentNaming
        private static EntityStatus TryFlatten(Polyline2d polyline, double z)
        {
            if (IsVertical(polyline.Normal))
                return EntityStatus.InVerticalPlane;

            var normalZIsNegative = polyline.Normal.Z < 0;

            // The vertices are opened for write through the current top transaction.
            var vertices = polyline
                .Cast<ObjectId>()
                .Select(id => (Vertex2d)id.GetObject(OpenMode.ForWrite))
                .ToList();

            // World positions are saved before the normal is reset.
            var points = vertices
                .Select(polyline.VertexPosition)
                .ToList();

            polyline.Normal = Vector3d.ZAxis;
            polyline.Elevation = z;

            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i].Position = new Point3d(points[i].X, points[i].Y, z);
                if (normalZIsNegative)
                    vertices[i].Bulge = -vertices[i].Bulge;
            }

            return EntityStatus.Ok;
        }

        private static bool IsVertical(Vector3d normal)
        {
            // A normal with a Z component within the global vector tolerance of zero means the
            // polyline lies in a vertical plane.
            return Math.Abs(normal.Z) < Tolerance.Global.EqualVector;
        }
    }
}
