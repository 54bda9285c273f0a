/*
 * Ties a point to a rectangle geometry, either to its center or to a side plus a fraction along
 * that side, keyed by the rectangle's GeometryGuid. GetRectangleGeometryRelation derives the
 * relation from a point on the center or on an edge. GetPointOnGeometry recomputes the point from
 * the rectangle's current corners. Clone copies the side, fraction and center flag onto another
 * Rectangle. Each side is walked in a fixed direction (top left to right, right top to bottom,
 * bottom right to left, left bottom to top), and both conversions measure the fraction from that
 * start corner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ModPlusAPI.DrawingControl.Interfaces;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Geometry;

namespace ModPlusAPI.DrawingControl.Relations
{
    public class RectangleGeomRelation : BaseGeomRelation
    {
        /// <summary>
        /// When true, the side and fraction are ignored and the center is used.
        /// </summary>
        private readonly bool           _bAttachToCenter    = false;
        private readonly RectangleSide  _side               = RectangleSide.eNone;
        /// <summary>
        /// Fraction along _side, measured from that side's start corner and expected in 0..1.
        /// </summary>
        private readonly double         _ratio              = 0.0;

        protected RectangleGeomRelation( Guid rectGeomGUID, RectangleSide rectSide, double ratio, bool bAttachToCenter, bool bIsInternalCompositeRelation )
            : base ( rectGeomGUID, bIsInternalCompositeRelation )
        {
            _side               = rectSide;
            _ratio              = ratio;
            _bAttachToCenter    = bAttachToCenter;
        }

        public bool AttachToCenter
        {
            get { return _bAttachToCenter; }
        }

        public RectangleSide Side
        {
            get { return _side; }
        }

        public double Ratio
        {
            get { return _ratio; }
        }

        public override IGeometryRelation Clone( IGeometry newGeom, bool bIsInternalCompositeRelation )
        {
            if ( newGeom == null )
                return null;

            Geometry.Rectangle   rectGeom    = newGeom as Geometry.Rectangle;
            if ( rectGeom != null )
                return new RectangleGeomRelation( rectGeom.GeometryGuid, Side, Ratio, AttachToCenter, bIsInternalCompositeRelation );

            return null;
        }

        public bool     GetPointOnGeometry( Geometry.Rectangle rect, out Point pointOnGeom )
        {
            pointOnGeom = new Point( 0.0, 0.0 );
            if ( rect == null )
                return false;
            if ( GeometryGuid != rect.GeometryGuid )
                return false;
            // The center flag is checked before the side, so a center relation works even though
            // its side is eNone.
            if ( _bAttachToCenter )
            {
                pointOnGeom = rect.CenterPoint;
                return true;
            }
            if ( _side == RectangleSide.eNone )
                return false;
            // A fraction outside 0..1 gives no point, rather than one beyond the corners.
            if ( MathUtils.DLT( _ratio, 0.0 ) || MathUtils.DGT( _ratio, 1.0 ) )
                return false;

            bool        bSideMatch  = false;
            Point       pBase       = new Point( 0.0, 0.0 );
            Vector      vec         = new Vector( 0.0, 0.0 );
            
            // These start corners and directions must match the corner pairs in
            // GetRectangleGeometryRelation. Otherwise a stored fraction would land at the mirrored
            // spot on the side.
            if ( _side == RectangleSide.eTop )
            {
                pBase       = rect.TopLeftPoint;
                vec         = rect.TopRightPoint - rect.TopLeftPoint;
                bSideMatch  = true;
            }
            else if ( _side == RectangleSide.eRight )
            {
                pBase       = rect.TopRightPoint;
                vec         = rect.BotRightPoint - rect.TopRightPoint;
                bSideMatch  = true;
            }
            else if ( _side == RectangleSide.eBot )
            {
                pBase       = rect.BotRightPoint;
                vec         = rect.BotLeftPoint - rect.BotRightPoint;
                bSideMatch  = true;
            }
            else if ( _side == RectangleSide.eLeft )
            {
                pBase       = rect.BotLeftPoint;
                vec         = rect.TopLeftPoint - rect.BotLeftPoint;
                bSideMatch  = true;
            }

            if ( bSideMatch )
            {
                pointOnGeom = pBase + _ratio * vec;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Side a point is attached to. eNone is stored for center attachment, and without the
        /// center flag it makes GetPointOnGeometry return false.
        /// </summary>
        public enum RectangleSide
        {
            eNone   = 0,
            eTop    = 1,
            eRight  = 2,
            eBot    = 3,
            eLeft   = 4
        }

        public static RectangleGeomRelation     GetRectangleGeometryRelation( Geometry.Rectangle rectGeom, Point pntOnRect )
        {
            if ( rectGeom == null )
                return null;

            Point   pCenter = rectGeom.CenterPoint;
            // A point on the center wins over any side, giving AttachToCenter true with side eNone
            // and fraction 0.
            if ( MathUtils.DEQ( pCenter.X, pntOnRect.X ) && MathUtils.DEQ( pCenter.Y, pntOnRect.Y ) )
                return new RectangleGeomRelation( rectGeom.GeometryGuid, RectangleSide.eNone, 0.0, true, false );

            // Each side is stored as its start and end corner, in the same direction
            // GetPointOnGeometry walks it.
            Dictionary< RectangleSide, List<Point> >    sidePntList     = new Dictionary<RectangleSide, List<Point>>();
            sidePntList[ RectangleSide.eTop ]   = new List<Point>( new Point[] { rectGeom.TopLeftPoint, rectGeom.TopRightPoint } );
            sidePntList[ RectangleSide.eRight ] = new List<Point>( new Point[] { rectGeom.TopRightPoint, rectGeom.BotRightPoint } );
            sidePntList[ RectangleSide.eBot ]   = new List<Point>( new Point[] { rectGeom.BotRightPoint, rectGeom.BotLeftPoint } );
            sidePntList[ RectangleSide.eLeft ]  = new List<Point>( new Point[] { rectGeom.BotLeftPoint, rectGeom.TopLeftPoint } );

            // The first side containing the point is returned. A corner lies on two sides, so
            // whether it gets fraction 1 on one side or 0 on the next depends on the dictionary's
            // enumeration order.
            foreach ( RectangleSide side in sidePntList.Keys )
            {
                if ( side == RectangleSide.eNone )
                    continue;

                List<Point> sidePntPair     = sidePntList[ side ];
                if ( sidePntPair == null || sidePntPair.Count != 2 )
                    continue;

                Point   pntLineBegin    = sidePntPair[0];
                Point   pntLineEnd      = sidePntPair[1];

                double      A   = pntOnRect.X - pntLineBegin.X;
                double      B   = pntOnRect.Y - pntLineBegin.Y;
                double      C   = pntLineEnd.X - pntLineBegin.X;
                double      D   = pntLineEnd.Y - pntLineBegin.Y;
                // Same collinearity test as for a line: a non-zero cross product moves on to the
                // next side.
                double      val = A * D - B * C;
                if ( MathUtils.DNE( val, 0.0 ) )
                    continue;

                bool        bInRange    = false;
                // The range is checked on the axis along which the side extends, with the bounds
                // ordered by the side's direction.
                if ( MathUtils.DGE( Math.Abs( C ), Math.Abs( D ) ) )
                {
                    if ( MathUtils.DGT( C, 0.0 ) )
                        bInRange    = MathUtils.DLE( pntLineBegin.X, pntOnRect.X ) && MathUtils.DLE( pntOnRect.X, pntLineEnd.X );
                    else
                        bInRange    = MathUtils.DLE( pntLineEnd.X, pntOnRect.X ) && MathUtils.DLE( pntOnRect.X, pntLineBegin.X );
                }
                else
                {
                    if ( MathUtils.DGT( D, 0.0 ) )
                        bInRange    = MathUtils.DLE( pntLineBegin.Y, pntOnRect.Y ) && MathUtils.DLE( pntOnRect.Y, pntLineEnd.Y );
                    else
                        bInRange    = MathUtils.DLE( pntLineEnd.Y, pntOnRect.Y ) && MathUtils.DLE( pntOnRect.Y, pntLineBegin.Y );
                }

                if ( !bInRange )
                    continue;

                double      length      = ( pntLineBegin - pntLineEnd ).Length;

                double      ratio       = 0.0;
                // Example: for the right side from (10,0) to (10,20) and point (10,6), the point
                // is collinear and Y lies within 0..20, so the fraction is 6/20 = 0.3. A
                // degenerate side keeps the fraction at 0.
                if ( MathUtils.DGT( length, 0.0 ) )
                    ratio       = ( pntOnRect - pntLineBegin ).Length / length;

                return new RectangleGeomRelation( rectGeom.GeometryGuid, side, ratio, false, false );
            }

            // Null when the point is neither the center nor on any side.
            return null;
        }
    }
}
