using System;
using Autodesk.Revit.DB;
using mprApartmentViews.Enums;
using mprApartmentViews.Helpers;
using RenbeRia;
using Geometry = RenbeRia.Utils.GeometryUtils;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// Boundary segment wrapper
    /// </summary>
    public class BoundarySegmentWrapper
    {
        /// <summary>
        /// Initializes a new instance of <see cref="BoundarySegmentWrapper"/>
        /// </summary>
        /// <param name="boundarySegment">Boundary segment</param>
        public BoundarySegmentWrapper(BoundarySegment boundarySegment)
        {
            LinkElementId = boundarySegment.LinkElementId;
            Curve = boundarySegment.GetCurve();
            BoundaryElementId = boundarySegment.ElementId;
            // The element is looked up in the active document, so the active UI document must be
            // the one that owns the segment.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var element = doc.GetElement(boundarySegment.ElementId);
            // A null element (for example an invalid id) gives the Empty type and leaves
            // BoundaryElement null.
            if (element == null)
            {
                BoundaryElementType = BoundaryElementType.Empty;
            }
            else
            {
                // Element types not listed here keep the default BoundaryElementType value while
                // BoundaryElement is still set.
                switch (element)
                {
                    case Wall:
                        BoundaryElementType = BoundaryElementType.Wall;
                        break;
                    case FamilyInstance:
                        BoundaryElementType = BoundaryElementType.FamilyInstance;
                        break;
                    case RevitLinkInstance:
                        BoundaryElementType = BoundaryElementType.Link;
                        break;
                    // ModelLine derives from ModelCurve, so both cases map to the same separator
                    // type.
                    case ModelLine:
                    case ModelCurve:
                        BoundaryElementType = BoundaryElementType.SeparatorLine;
                        break;
                }

                BoundaryElement = element;
            }
        }

        /// <summary>
        /// Source element type
        /// </summary>
        public BoundaryElementType BoundaryElementType { get; }

        /// <summary>
        /// Source element identifier
        /// </summary>
        /// <remarks>For <see cref="RevitLinkInstance"/> - host project element model id</remarks>
        public ElementId BoundaryElementId { get; }

        /// <summary>
        /// Revit link instance identifier
        /// </summary>
        public ElementId LinkElementId { get; }

        /// <summary>
        /// Source element
        /// </summary>
        public Element BoundaryElement { get; }

        /// <summary>
        /// The geometric extension of the boundary, taking into account the connection to the adjacent boundary curve
        /// </summary>
        public Curve Curve { get; set; }

        /// <summary>
        /// Merges the current boundary segment with another, extending the boundary curve if they are connected by one end
        /// </summary>
        /// <param name="other">The boundary segment to merge with</param>
        public void MergeWith(BoundarySegmentWrapper other)
        {
            // Ends closer than 1e-09 count as shared; otherwise merging would join curves with a
            // gap, so it throws instead.
            if (!Geometry.HasSameEndPoint(Curve, other.Curve, 1e-09))
            {
                throw new InvalidOperationException("Segments are not connected by a common end");
            }

            switch (Curve)
            {
                case Line myLine:
                {
                    // A line merges only with a line; for other curve kinds the call returns and
                    // Curve is left unchanged.
                    if (!(other.Curve is Line otherLine))
                        return;
                    // If this segment starts where the other ends, the result runs from the
                    // other's start to this end; otherwise it runs from this start to the other's
                    // end.
                    if (myLine.GetEndPoint(0).IsAlmostEqualTo(otherLine.GetEndPoint(1)))
                        Curve = Line.CreateBound(otherLine.GetEndPoint(0), myLine.GetEndPoint(1));
                    else
                        Curve = Line.CreateBound(myLine.GetEndPoint(0), otherLine.GetEndPoint(1));
                    break;
                }
                case Arc myArc:
                {
                    // An arc merges only with an arc; a mismatched pair leaves Curve unchanged.
                    if (!(other.Curve is Arc otherArc))
                        return;
                    Curve = myArc.GetEndPoint(0).IsAlmostEqualTo(otherArc.GetEndPoint(1))
                        ? GeometryHelper.GetArcTrimmedOrExtended(otherArc, myArc.GetEndPoint(1))
                        : GeometryHelper.GetArcTrimmedOrExtended(myArc, otherArc.GetEndPoint(1));
                    break;
                }
            }
        }
    }
}
