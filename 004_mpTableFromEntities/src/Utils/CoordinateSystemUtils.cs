namespace mpTableFromEntities.Utils
{
    using System;
    using System.Collections.Generic;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Набор методов для работы с системами координат AutoCAD
    /// </summary>
    public class CoordinateSystemUtils
    {
        /// <summary>
        /// Returns a copy of the vector transformed by ucs matrix.
        /// </summary>
        /// <param name="vector">A vector to transforms.</param>
        /// <returns>Returns a copy of the vector with its own coordinate system converted to UCS coordinate system.</returns>
        public static Vector3d GetVectorTransformedByUCS(Vector3d vector)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acDocEd = acDoc.Editor;

            Matrix3d ucsMatrix = acDocEd.CurrentUserCoordinateSystem;

            // Only the rotation part applies to vectors; the UCS origin does not shift them.
            return vector.TransformBy(ucsMatrix);
        }

        public static void TransformByUCS(Entity entity, bool reverse = false)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acDocEd = acDoc.Editor;

            Matrix3d ucsMatrix = acDocEd.CurrentUserCoordinateSystem;

            if (reverse)
            {
                // With reverse true, coordinates are mapped from world into the UCS frame; without
                // it, from UCS back to world.
                entity.TransformBy(ucsMatrix.Inverse());
            }
            else
            {
                entity.TransformBy(ucsMatrix);
            }
        }

        public static void TransformLinesToUCS(List<Line> lines, bool reverse = false)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acDocEd = acDoc.Editor;

            Matrix3d ucsMatrix = acDocEd.CurrentUserCoordinateSystem;
            foreach (var line in lines)
            {
                // Each line is changed in place, so the caller's Line objects are changed for
                // good.
                if (reverse)
                {
                    line.TransformBy(ucsMatrix.Inverse());
                }
                else
                {
                    line.TransformBy(ucsMatrix);
                }
            }
        }

        /// <summary>
        /// Метод позволяet определить угол поворота текущей системы координат
        /// </summary>
        /// <returns>Значение угла поворота текущей системы координат</returns>
        public static double GetCurrentUCSRotation()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            var xAxis = ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Xaxis;
            // Angle of the UCS X axis in the world XY plane. For example, an axis of (0, 1) gives
            // pi/2.
            var rotation = Math.Atan2(xAxis.Y, xAxis.X);

            return GeometryUtils.FormatAngle(rotation);
        }
    }
}
