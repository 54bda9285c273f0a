/*
 * Wraps an MEP curve by element id and looks the element up in the document on every access.
 * Geometry queries therefore see the current model after regeneration, and IsValid turns false
 * once the element is gone. Helpers find connectors and move a curve end, either by shifting its
 * end connector or by rebuilding the straight location line.
 */
using System;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using zenneTec.Utils;
using Document = Autodesk.Revit.DB.Document;

namespace zenneTec.Models
{
    public class MepCurveWrapper
    {
        private readonly Document _doc;

        public MepCurveWrapper(MEPCurve mepCurve)
        {
            _doc = mepCurve.Document;
            Id = mepCurve.Id;
            TypeId = mepCurve.GetTypeId();
        }

        /// <summary>
        /// Creates an empty wrapper: with an invalid id, MepCurve resolves to null, so the geometry
        /// properties and connector lookups return null.
        /// </summary>
        public MepCurveWrapper(Document document)
        {
            _doc = document;
            Id = ElementId.InvalidElementId;
            TypeId = ElementId.InvalidElementId;
        }

        public ElementId Id { get; }

        public ElementId TypeId { get; }

        public MEPCurve MepCurve => _doc.GetElement(Id) as MEPCurve;

        public bool IsValid => MepCurve is { IsValidObject: true };

        public Curve Curve => (MepCurve?.Location as LocationCurve)?.Curve;

        public bool IsLine => Curve is Line;

        public XYZ StartPoint => Curve?.GetEndPoint(0);

        public XYZ EndPoint => Curve?.GetEndPoint(1);

        public XYZ Direction => (Curve as Line)?.Direction;

        /// <summary>
        /// Получение ближайшего коннектора
        /// </summary>
        /// <param name="point">Точка для поиска</param>
        public Connector GetNearestConnector(XYZ point)
        {
            return MepCurve?.GetNearestConnector(point);
        }

        /// <summary>
        /// Получение ближайшего свободного коннектора
        /// </summary>
        /// <param name="point">Точка для поиска</param>
        public Connector GetNearestUnusedConnector(XYZ point)
        {
            return MepCurve?.GetNearestUnusedConnector(point);
        }

        /// <summary>
        /// Получение конечной точки, дальней к заданной
        /// </summary>
        /// <param name="point">Точка для расчета</param>
        public XYZ GetFarthestEndPoint(XYZ point)
        {
            // A tie returns EndPoint. For example, if the start is 2 away and the end is 5 away,
            // EndPoint is returned.
            return StartPoint.DistanceTo(point) > EndPoint.DistanceTo(point) ? StartPoint : EndPoint;
        }

        /// <summary>
        /// Растягивает трубу до точки
        /// </summary>
        /// <param name="newPoint">Новая точка, до которой производится растягивание</param>
        public void StretchToPoint(XYZ newPoint, bool moveStartPoint)
        {
            // Only straight curves can be stretched; any other curve throws.
            if (Curve is not Line curveLine)
                throw new ArgumentOutOfRangeException(nameof(newPoint), @"Кривая расположения не является прямой");

            // The target is first projected onto the line, so the pipe keeps its direction.
            // moveStartPoint picks which end is replaced, and the other end stays fixed.
            var mainPoint = MepGeometryUtils.ProjectPoint(curveLine, newPoint);
            var newCurve = moveStartPoint
                ? Line.CreateBound(mainPoint, curveLine.GetEndPoint(1))
                : Line.CreateBound(curveLine.GetEndPoint(0), mainPoint);

            SetCurve(newCurve);
        }

        public void MoveEndTo(XYZ currentPoint, XYZ targetPoint)
        {
            if (currentPoint.IsAlmostEqual(targetPoint))
                return;

            var nearestConnector = GetNearestConnector(currentPoint);
            // When the nearest connector sits exactly at the old end, its origin is moved
            // directly. Otherwise the location line is rebuilt; the start moves if the old point
            // equals StartPoint, and the end moves otherwise.
            if (nearestConnector is not null && nearestConnector.Origin.IsAlmostEqual(currentPoint))
            {
                nearestConnector.Origin = targetPoint;
            }
            else
            {
                StretchToPoint(targetPoint, StartPoint.IsAlmostEqual(currentPoint));
            }
        }

        private void SetCurve(Curve curve)
        {
            if (MepCurve?.Location is LocationCurve locationCurve)
                locationCurve.Curve = curve;
        }
    }
}
