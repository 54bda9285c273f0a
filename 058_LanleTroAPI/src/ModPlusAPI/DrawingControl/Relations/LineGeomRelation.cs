/*
 * Ties a point to a line geometry as a fraction of the way from FirstPoint to SecondPoint, keyed
 * by the line's GeometryGuid. GetLineGeometryRelation builds the relation from a point lying on
 * the segment. GetPointOnGeometry turns it back into a point on the line's current ends after the
 * line moves. Clone carries the same fraction over to another Line.
 */
using System;
using System.Windows;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.DrawingControl.Geometry;

namespace ModPlusAPI.DrawingControl.Relations
{
    public class LineGeomRelation : BaseGeomRelation
    {
        /// <summary>
        /// Fraction along the line: 0 is FirstPoint and 1 is SecondPoint.
        /// </summary>
        private readonly double     m_Relation  = 0.0;

        protected LineGeomRelation( Guid lineGeomGUID, double relation, bool bIsInternalCompositeRelation )
            : base ( lineGeomGUID, bIsInternalCompositeRelation )
        {
            m_Relation  = relation;
        }

        public double Relation
        {
            get { return m_Relation; }
        }

        public override IGeometryRelation Clone( IGeometry newGeom, bool bIsInternalCompositeRelation )
        {
            if ( newGeom == null )
                return null;

            Line    lineGeom    = newGeom as Line;
            if ( lineGeom == null )
                return null;

            return new LineGeomRelation( lineGeom.GeometryGuid, m_Relation, bIsInternalCompositeRelation );
        }

        public bool     GetPointOnGeometry( Line line, out Point pointOnGeom )
        {
            pointOnGeom = new Point( 0.0, 0.0 );
            if ( line == null )
                return false;
            if ( GeometryGuid != line.GeometryGuid )
                return false;
            // A fraction outside 0..1 yields no point at all, rather than one extended past the
            // ends.
            if ( MathUtils.DLT( m_Relation, 0.0 ) || MathUtils.DGT( m_Relation, 1.0 ) )
                return false;

            Vector  vecLine = line.SecondPoint - line.FirstPoint;
            pointOnGeom = line.FirstPoint + m_Relation * vecLine;
            return true;
        }

        /// <summary>
        /// Returns null for a null line, a point off the line, or a point beyond its ends.
        /// </summary>
        public static LineGeomRelation      GetLineGeometryRelation( Line lineGeom, Point pntOnLine )
        {
            if ( lineGeom == null )
                return null;

            double      A   = pntOnLine.X - lineGeom.FirstPoint.X;
            double      B   = pntOnLine.Y - lineGeom.FirstPoint.Y;
            double      C   = lineGeom.SecondPoint.X - lineGeom.FirstPoint.X;
            double      D   = lineGeom.SecondPoint.Y - lineGeom.FirstPoint.Y;
            // This is the cross product of the point offset (A,B) and the line vector (C,D), and a
            // non-zero value means the point is not collinear. Example: for line (0,0)-(10,0) and
            // point (4,1), 4*0-1*10 = -10, so the result is null.
            double      val = A * D - B * C;
            if ( MathUtils.DNE( val, 0.0 ) )
                return null;

            bool        bInRange    = false;
            // The range is tested on the axis along which the line extends more, so a steep line
            // is not judged by a tiny X span. The sign branch orders the bounds for lines drawn in
            // either direction.
            if ( MathUtils.DGE( Math.Abs( C ), Math.Abs( D ) ) )
            {
                if ( MathUtils.DGT( C, 0.0 ) )
                    bInRange    = MathUtils.DLE( lineGeom.FirstPoint.X, pntOnLine.X ) && MathUtils.DLE( pntOnLine.X, lineGeom.SecondPoint.X );
                else
                    bInRange    = MathUtils.DLE( lineGeom.SecondPoint.X, pntOnLine.X ) && MathUtils.DLE( pntOnLine.X, lineGeom.FirstPoint.X );
            }
            else
            {
                if ( MathUtils.DGT( D, 0.0 ) )
                    bInRange    = MathUtils.DLE( lineGeom.FirstPoint.Y, pntOnLine.Y ) && MathUtils.DLE( pntOnLine.Y, lineGeom.SecondPoint.Y );
                else
                    bInRange    = MathUtils.DLE( lineGeom.SecondPoint.Y, pntOnLine.Y ) && MathUtils.DLE( pntOnLine.Y, lineGeom.FirstPoint.Y );
            }

            if ( !bInRange )
                return null;

            double      length      = ( lineGeom.FirstPoint - lineGeom.SecondPoint ).Length;

            double      relation    = 0.0;
            // The fraction is the distance from FirstPoint over the line's length. For
            // (0,0)-(10,0) and point (4,0) that is 4/10 = 0.4. A zero-length line keeps the
            // fraction at 0.
            if ( MathUtils.DGT( length, 0.0 ) )
                relation    = ( pntOnLine - lineGeom.FirstPoint ).Length / length;

            return new LineGeomRelation( lineGeom.GeometryGuid, relation, false );
        }
    }
}
