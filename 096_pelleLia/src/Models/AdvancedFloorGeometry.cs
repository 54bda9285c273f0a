/*
 * Extracts a floor's solid, its top and bottom planar faces, the up direction and the edge loops
 * of both faces, and sorts each face's loops into outer contours and inner ones such as holes.
 * TryGetGeometryData fills these in a fixed order: solid, faces, up direction, then loops. It
 * returns false with a localized message when the solid, a face or an outer loop is missing. Loops
 * are classified with a ray parity test at three sample points on each curve. IsInSolid tests a
 * point by intersecting a short segment along UpDirection with the solid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using pelleLia.Enums;
using RenbeRia.Utils;
using NumericExtensions = RenbeRia.Utils.NumericExtensions;

namespace pelleLia.Models
{
    /// <summary>
    /// Базовое перекрытие (или плита как частный случай)
    /// </summary>
    public class AdvancedFloorGeometry
    {
        /// <summary>
        /// Owning wrapper; only its Floor is read here.
        /// </summary>
        private readonly AdvancedFloor _advancedFloor;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdvancedFloorGeometry"/>
        /// </summary>
        /// <param name="advancedFloor">Расширенная информация о конструкции</param>
        public AdvancedFloorGeometry(AdvancedFloor advancedFloor)
        {
            _advancedFloor = advancedFloor;

            // The lists start empty, and TryGetGeometryData only appends to them, so each call
            // adds its loops on top of any already present.
            TopOuterBoundaries = new List<ExtBoundary>();
            TopInnerBoundaries = new List<ExtBoundary>();
            BottomOuterBoundaries = new List<ExtBoundary>();
            BottomInnerBoundaries = new List<ExtBoundary>();
        }

        /// <summary>
        /// Твердотельная модель перекрытия
        /// </summary>
        public Solid Solid { get; private set; }

        /// <summary>
        /// Верхняя грань перекрытия
        /// </summary>
        public PlanarFace TopFace { get; private set; }

        /// <summary>
        /// Нижняя грань перекрытия
        /// </summary>
        public PlanarFace BottomFace { get; private set; }

        /// <summary>
        /// Данные о направлении «вверх»
        /// </summary>
        public XYZ UpDirection { get; private set; }

        /// <summary>
        /// Верхние внешние контуры перекрытия
        /// </summary>
        public List<ExtBoundary> TopOuterBoundaries { get; }

        /// <summary>
        /// Верхние внутренние контуры перекрытия (из полученных проемов не обязательно будут вырезами,
        /// например, проем по периметру плиты перекрытия и т.д.)
        /// </summary>
        public List<ExtBoundary> TopInnerBoundaries { get; }
        
        /// <summary>
        /// Нижние внешние контуры перекрытия
        /// </summary>
        public List<ExtBoundary> BottomOuterBoundaries { get; }
        
        /// <summary>
        /// Нижне внутренние контуры перекрытия
        /// </summary>
        public List<ExtBoundary> BottomInnerBoundaries { get; }

        /// <summary>
        /// Попытка получения данных о геометрии
        /// </summary>
        /// <param name="errorMessage">Возвращаемое сообщение об ошибке</param>
        /// <returns>True - получено успешно</returns>
        public bool TryGetGeometryData(out string errorMessage)
        {
            try
            {
                // Takes the first solid with positive volume from the element geometry.
                Solid = GetSolid();
                if (Solid == null)
                {
                    errorMessage = Language.GetItem("e4");
                    return false;
                }

                // GetFaces falls back to Solid's faces, so the solid must be set first.
                GetFaces();

                if (TopFace == null || BottomFace == null)
                {
                    errorMessage = Language.GetItem("e5");
                    return false;
                }
                
                // The loop classification below uses UpDirection, so it has to be set before
                // either call.
                UpDirection = TopFace.FaceNormal;
                DeterminateInnerAndOuterCurveLoops(true);
                DeterminateInnerAndOuterCurveLoops(false);

                // Each face needs at least one outer loop for the geometry to be usable.
                if (!TopOuterBoundaries.Any() || !BottomOuterBoundaries.Any())
                {
                    errorMessage = Language.GetItem("e7");
                    return false;
                }
            }
            catch (Exception exception)
            {
                // The exception is shown here and errorMessage is null, so the caller receives
                // false with no message.
                ExceptionBox.Show(exception);
                errorMessage = null;
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Точка внутри оболочки? Отступ по 10 мм сверху и снизу 
        /// </summary>
        /// <param name="xyz">Точка</param>
        public bool IsInSolid(XYZ xyz)
        {
            // The segment runs from 10 mm below to 10 mm above the point, so a point that lies up
            // to 10 mm outside a top or bottom face still counts as inside.
            var line = Line.CreateBound(
                xyz - UpDirection * 10.0.MmToFt(),
                xyz + UpDirection * 10.0.MmToFt());
            try
            {
                var curveIntersectionWithSolid = Solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                });
                return curveIntersectionWithSolid.SegmentCount > 0;
            }
            catch 
            {
                // Any failed intersection is treated as outside.
                return false;
            }
        }

        #region private

        private Solid GetSolid()
        {
            // Fine detail level is used and non-visible objects are excluded.
            var opt = new Options
            {
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Fine
            };

            // Only top-level geometry objects are checked; a GeometryInstance is not a Solid and
            // is not opened.
            foreach (GeometryObject v in _advancedFloor.Floor.get_Geometry(opt))
            {
                if (v is Solid solid && solid.Volume > 0)
                {
                    return solid;
                }
            }

            return null;
        }

        private void GetFaces()
        {
            // Of the faces Revit reports as top faces, keeps the largest planar face with positive
            // area.
            foreach (var reference in HostObjectUtils.GetTopFaces(_advancedFloor.Floor))
            {
                var face = reference != null
                    ? _advancedFloor.Floor.GetGeometryObjectFromReference(reference) as PlanarFace
                    : null;
                if (face != null && face.Area > 0) 
                {
                    if (TopFace == null || face.Area > TopFace.Area)
                        TopFace = face; 
                }
            }

            // Fallback: the first planar solid face whose normal is within 0.001 of +Z, so a dot
            // product of 0.9995 passes because |0.9995 − 1| = 0.0005.
            if (TopFace == null)
            {
                foreach (var face in Solid.Faces.OfType<PlanarFace>())
                {
                    if (Math.Abs(face.FaceNormal.DotProduct(XYZ.BasisZ) - 1) < 0.001)
                    {
                        TopFace = face;
                        break;
                    }
                }
            }

            // Same choice of the largest planar face, taken from the faces reported as bottom
            // faces.
            foreach (var reference in HostObjectUtils.GetBottomFaces(_advancedFloor.Floor))
            {
                var face = reference != null
                    ? _advancedFloor.Floor.GetGeometryObjectFromReference(reference) as PlanarFace
                    : null;
                if (face != null && face.Area > 0) 
                {
                    if (BottomFace == null || face.Area > BottomFace.Area)
                        BottomFace = face; 
                }
            }

            if (BottomFace == null)
            {
                foreach (var face in Solid.Faces.OfType<PlanarFace>())
                {
                    // Fallback: a normal within 0.001 of −Z.
                    if (Math.Abs(face.FaceNormal.DotProduct(XYZ.BasisZ.Negate()) - 1) < 0.001)
                    {
                        BottomFace = face;
                        break;
                    }
                }
            }
        }

        private void DeterminateInnerAndOuterCurveLoops(bool byTopFace)
        {
            var face = byTopFace ? TopFace : BottomFace;
            var outerLoops = byTopFace ? TopOuterBoundaries : BottomOuterBoundaries;
            var innerLoops = byTopFace ? TopInnerBoundaries : BottomInnerBoundaries;
            var curveLoops = face.GetEdgesAsCurveLoops().ToArray();
            // A single loop is taken as the outer contour without any test.
            if (curveLoops.Length == 1)
            {
                outerLoops.Add(new ExtBoundary(
                    new Loop(curveLoops.First()), 
                    BoundaryType.SlabOuter));
                return;
            }
            
            var loops = curveLoops.Select(l => new Loop(l)).ToList();
            // A loop becomes inner as soon as one of its curves passes the parity test at two or
            // more of three samples at normalized parameters 0.45, 0.5 and 0.55.
            for (int i = loops.Count - 1; i >= 0; i--)
            {
                var loop = loops[i];
                bool isInnerLoop = false;
                foreach (var curve in loop.Curves)
                {
                    int num = 0;
                    XYZ evaluate = curve.Evaluate(0.45, true);
                    if (IsInnerLoop(evaluate, curve, i, loops))
                        ++num;
                    evaluate = curve.Evaluate(0.5, true);
                    if (IsInnerLoop(evaluate, curve, i, loops))
                        ++num;
                    evaluate = curve.Evaluate(0.55, true);
                    if (IsInnerLoop(evaluate, curve, i, loops))
                        ++num;
                    if (num >= 2)
                    {
                        isInnerLoop = true;
                        innerLoops.Add(new ExtBoundary(loop, BoundaryType.HoleOrigin));
                        break;
                    }
                }

                // Every loop that does not pass is added as outer, so a face with separate pieces
                // can have several outer loops.
                if (!isInnerLoop)
                    outerLoops.Add(new ExtBoundary(loop, BoundaryType.SlabOuter));
            }
        }

        private bool IsInnerLoop(XYZ pt, Curve curve, int i, List<Loop> loops)
        {
            // The ray lies in the face plane, perpendicular to the curve's chord; the chord is not
            // normalized, so the ray is 100000 times the chord length.
            Line line = Line.CreateBound(pt, pt + (curve.GetEndPoint(1) - curve.GetEndPoint(0)).CrossProduct(UpDirection) * 100000.0);
            int val1 = 0;
            // Counts single-point crossings of the ray with curves of every other loop, skipping
            // lines parallel to the ray.
            for (int index = 0; index < loops.Count; ++index)
            {
                if (i != index)
                {
                    foreach (Curve curve1 in loops[index].Curves)
                    {
                        if (!(curve1 is Line line1) || !GeometryUtils.IsParallelTo(line1, line, 1E-09))
                        {
                            if (GeometryUtils.IsIntersectCurve(line, curve1, out var intersectionPoints) && intersectionPoints.Count == 1)
                                ++val1;
                        }
                    }
                }
            }
            // An odd count places the point inside another loop: a hole's ray crosses the slab
            // edge once (1, inner), while an edge's ray crosses a hole twice or not at all (even,
            // outer).
            return val1 % 2 != 0;
        }
        #endregion
    }
}
