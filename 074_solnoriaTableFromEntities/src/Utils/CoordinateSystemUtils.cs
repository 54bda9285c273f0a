/*
 * Moves entities between world coordinates and the current user coordinate system (UCS) of the
 * active drawing, and reports the UCS rotation. With reverse false the UCS matrix is applied,
 * mapping UCS to world; with reverse true its inverse is applied, mapping world to UCS.
 */
using System;
using System.Collections.Generic;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaTableFromEntities.Utils
{
    public class CoordinateSystemUtils
    {
        public static void TransformByUCS(Entity entity, bool reverse = false)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;
            var matrixOfUcs = editor.CurrentUserCoordinateSystem;
            if (reverse)
                entity.TransformBy(matrixOfUcs.Inverse());
            else
                entity.TransformBy(matrixOfUcs);
        }

        public static void TransformLinesToUCS(List<Line> lines, bool reverse = false)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;
            // The matrix is read once, so every line in the list gets the same transform.
            var matrixOfUcs = editor.CurrentUserCoordinateSystem;
            foreach (var line in lines)
            {
                if (reverse)
                    line.TransformBy(matrixOfUcs.Inverse());
                else
                    line.TransformBy(matrixOfUcs);
            }
        }

        public static double GetCurrentUCSRotation()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;
            var xAxis = editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Xaxis;
            // The rotation is the angle of the UCS X axis in the XY plane: an X axis of (0, 1, 0)
            // gives Atan2(1, 0) = π/2, which is then passed to FormatAngle.
            var angleInRadians = Math.Atan2(xAxis.Y, xAxis.X);
            return GeometryUtils.FormatAngle(angleInRadians);
        }
    }
}
