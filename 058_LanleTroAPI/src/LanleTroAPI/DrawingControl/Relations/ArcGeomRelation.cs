/*
 * Pins a dependent point to an arc, either at the arc's center or at a fraction of the way along
 * its sweep, and stores the arc's GUID with it. GetArcGeometryRelation turns a snapped point into
 * that fraction, GetPointOnGeometry turns the fraction back into a point on the arc's current
 * shape, and Clone rebinds the fraction to another arc. Both directions treat the arc as clockwise
 * and measure angles the same way, so a fraction made by one is read back consistently by the
 * other.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Geometry;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Relations
{
    /// <summary>
    /// Связь, для связи объекта с дугой
    /// </summary>
    public class ArcGeomRelation : BaseGeomRelation
    {
        /// <summary>
        /// Признак, должна ли точка выравниваться по центру геометрии
        /// </summary>
        private readonly bool m_bAttachToCircleCenter = false;

        /// <summary>
        /// Процент соотношения частей дуги
        /// </summary>
        private readonly double m_PercentLength = 0;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected ArcGeomRelation(Guid circleGeomGUID, double percentLength, bool bAttachToCenter, bool bIsInternalCompositeRelation) : base(circleGeomGUID, bIsInternalCompositeRelation)
        {
            // The fraction runs from 0 at the clockwise start to 1 at the clockwise end. It is
            // ignored when the center flag is set.
            m_PercentLength = percentLength;
            m_bAttachToCircleCenter = bAttachToCenter;
        }

        /// <summary>
        /// Публичный геттер m_bAttachToCircleCenter
        /// </summary>
        public bool AttachToCircleCenter => m_bAttachToCircleCenter;

        /// <summary>
        /// Публичный геттер м_PercentLength
        /// </summary>
        public double PercentLength => m_PercentLength;

        /// <summary>
        /// Копирует текушую связь
        /// </summary>
        public override IGeometryRelation Clone(IGeometry newGeom, bool bIsInternalCompositeRelation)
        {
            if (newGeom == null)
                return null;

            if (!(newGeom is Arc arcGeom))
                return null;

            // Only the GUID changes; the fraction and the center flag carry over. The internal
            // flag comes from the caller, not from this instance.
            return new ArcGeomRelation(arcGeom.GeometryGuid, PercentLength, AttachToCircleCenter, bIsInternalCompositeRelation);
        }

        /// <summary>
        /// Вычисляет координаты точки геометрии по геометрии и её связи
        /// </summary>
        public bool GetPointOnGeometry(Arc arcGeom, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);

            if (arcGeom == null)
                return false;

            // A relation resolves only against the arc whose GUID it stores. Any other arc yields
            // false, with the point left at (0, 0).
            if (GeometryGuid != arcGeom.GeometryGuid)
                return false;

            if (!arcGeom.GetStartEndPnt(out var startPoint, out var endPoint, out var centerPoint, out _,
                out var direction, out _))
                return false;

            if (m_bAttachToCircleCenter)
            {
                pointOnGeom = centerPoint;
                return true;
            }

            // Swapping the endpoints of a counterclockwise arc lets the rest of the method treat
            // every arc as running clockwise from startPoint to endPoint.
            if (direction == SweepDirection.Counterclockwise)
            {
                var temp = startPoint;
                startPoint = endPoint;
                endPoint = temp;
                direction = SweepDirection.Clockwise;
            }

            var startAng = Math.Atan2(startPoint.Y - centerPoint.Y, startPoint.X - centerPoint.X);
            if (startAng < 0)
                startAng += 2 * Math.PI;

            var endAng = Math.Atan2(endPoint.Y - centerPoint.Y, endPoint.X - centerPoint.X);
            if (endAng < 0)
                endAng += 2 * Math.PI;

            // This is the span of the sweep in radians, wrapped into [0, 2π). For example, a start
            // angle of 0.5 and an end angle of 6.0 give a difference of -5.5, which becomes about
            // 0.783 after adding 2π.
            endAng = startAng - endAng;
            if (MathUtils.DLT(endAng, 0))
                endAng += 2 * Math.PI;

            startAng = 0;

            var distanceAng = endAng * PercentLength;

            var vec = startPoint - centerPoint;
            // The start radius vector is turned by the negative of the swept share of the span,
            // matching the start-minus-angle direction used to measure the span.
            vec = GeometryUtils.RotateRadians(vec, -1 * distanceAng);

            pointOnGeom = centerPoint + vec;
            return true;
        }

        /// <summary>
        /// Возвращает связь на основе припятия объекта к геометрии дуги
        /// </summary>
        public static ArcGeomRelation GetArcGeometryRelation(Arc arcGeom, Point pntOnArc)
        {
            if (arcGeom == null)
                return null;

            if (!arcGeom.GetStartEndPnt(out var startPnt, out var endPnt, out var centerPnt, out _, out var direction, out _))
                return null;

            // Squared distance is compared with the squared radius at 1e-6 precision. The test is
            // against the whole circle, so a point on the circle but outside the sweep passes and
            // is handled by the projection and clamp below.
            var dist = Math.Pow(pntOnArc.X - arcGeom.CenterPoint.X, 2) + Math.Pow(pntOnArc.Y - arcGeom.CenterPoint.Y, 2);
            var radiusPow = Math.Pow(arcGeom.Radius, 2);

            if (MathUtils.DNE(dist, radiusPow))
            {
                var point = centerPnt;
                // A point off the circle is accepted only at the center, which gives a
                // center-attached relation with fraction 0. Any other point yields null.
                if (MathUtils.DEQ(point.X, pntOnArc.X) && MathUtils.DEQ(point.Y, pntOnArc.Y))
                    return new ArcGeomRelation(arcGeom.GeometryGuid, 0, true, false);

                return null;
            }

            var nearestPnt = arcGeom.GetNearestPoint(pntOnArc);

            if (direction == SweepDirection.Counterclockwise)
            {
                var temp = startPnt;
                startPnt = endPnt;
                endPnt = temp;
                direction = SweepDirection.Clockwise;
            }

            var startAng = Math.Atan2(startPnt.Y - centerPnt.Y, startPnt.X - centerPnt.X);
            if (startAng < 0)
                startAng += 2 * Math.PI;

            var endAng = Math.Atan2(endPnt.Y - centerPnt.Y, endPnt.X - centerPnt.X);
            if (endAng < 0)
                endAng += 2 * Math.PI;

            var nearestPointAng = Math.Atan2(nearestPnt.Y - centerPnt.Y, nearestPnt.X - centerPnt.X);
            if (nearestPointAng < 0)
                nearestPointAng += 2 * Math.PI;

            endAng = startAng - endAng;
            if (MathUtils.DLT(endAng, 0))
                endAng += 2 * Math.PI;

            nearestPointAng = startAng - nearestPointAng;
            if (MathUtils.DLT(nearestPointAng, 0))
                nearestPointAng += 2 * Math.PI;

            startAng = 0;

            // Continuing the example above, a nearest point at angle 0.1 lies 0.5 - 0.1 = 0.4
            // radians into the sweep, so the fraction is 0.4 / 0.783, about 0.511. The clamp then
            // keeps the result within [0, 1].
            var penetrationPer = nearestPointAng / endAng;

            if (MathUtils.DLT(penetrationPer, 0))
                penetrationPer = 0;
            else if (MathUtils.DGT(penetrationPer, 1))
                penetrationPer = 1;


            return new ArcGeomRelation(arcGeom.GeometryGuid, penetrationPer, false, false);
        }
    }
}
