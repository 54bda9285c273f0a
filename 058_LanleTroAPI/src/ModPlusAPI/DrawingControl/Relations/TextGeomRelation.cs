/*
 * Ties a point to a text geometry's origin, keyed by the text's GeometryGuid. Clone copies the
 * relation to another GText, and GetPointOnGeometry returns that text's OriginPoint.
 */
using System;
using System.Windows;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.DrawingControl.Geometry;

namespace ModPlusAPI.DrawingControl.Relations
{
    public class TextGeomRelation : BaseGeomRelation
    {
        protected TextGeomRelation( Guid textGeomGUID, bool bIsInternalCompositeRelation )
            : base ( textGeomGUID, bIsInternalCompositeRelation )
        {
        }

        public override IGeometryRelation Clone( IGeometry newGeom, bool bIsInternalCompositeRelation )
        {
            if ( newGeom == null )
                return null;

            GText     textGeom    = newGeom as GText;
            if ( textGeom == null )
                return null;

            return new TextGeomRelation( textGeom.GeometryGuid, bIsInternalCompositeRelation );
        }

        /// <summary>
        /// Returns the OriginPoint of any non-null GText passed in. No fraction or side is stored,
        /// so there is nothing to range-check.
        /// </summary>
        public bool     GetPointOnGeometry( GText gText, out Point pointOnGeom )
        {
            pointOnGeom = new Point( 0.0, 0.0 );
            if ( gText == null )
                return false;

            pointOnGeom = gText.OriginPoint;
            return true;
        }

        public static TextGeomRelation     GetTextGeometryRelation( GText textGeom, Point pntOnText )
        {
            // Always anchors to the text origin, whatever point is given, and returns null only
            // for a null text.
            return textGeom == null ? null : new TextGeomRelation( textGeom.GeometryGuid, false );
        }
    }
}
