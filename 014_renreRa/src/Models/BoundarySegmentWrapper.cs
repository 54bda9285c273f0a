/*
 * Wraps one room boundary segment, keeping its ids and curve and classifying the bounding element
 * as a wall, family instance, link, separator line, or empty when the id does not resolve. The
 * base element and creation lists start empty and are meant to be filled later. MergeWith joins a
 * neighbouring segment's curve into this one, so two segments sharing an end become one line or
 * one arc.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using renreRa.Enums;
using renreRa.Helpers;
using RenbeRia;
using RenbeRia.Utils;

namespace renreRa.Models
{
    /// <inheritdoc />
    public class BoundarySegmentWrapper
    {
        /// <inheritdoc />
        public BoundarySegmentWrapper(BoundarySegment boundarySegment)
        {
            LinkElementId = boundarySegment.LinkElementId;
            Curve = boundarySegment.GetCurve();
            CreateWalls = new List<FinishingWallWrapper>();
            CreateBaseboards = new List<FinishingWallWrapper>();
            BaseElements = new List<BaseElementWrapper>();
            BoundaryElementId = boundarySegment.ElementId;
            // The lookup goes to the active document only.
            var boundaryElement = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId);
            if (boundaryElement is null)
                BoundaryElementType = BoundaryElementType.Empty;
            else
            {
                // An element of any other kind leaves BoundaryElementType at its enum default,
                // while BoundaryElement is still set.
                switch (boundaryElement)
                {
                    case Wall _:
                        BoundaryElementType = BoundaryElementType.Wall;
                        break;
                    case FamilyInstance _:
                        BoundaryElementType = BoundaryElementType.FamilyInstance;
                        break;
                    case RevitLinkInstance _:
                        BoundaryElementType = BoundaryElementType.Link;
                        break;
                    case ModelCurve _:
                        BoundaryElementType = BoundaryElementType.SeparatorLine;
                        break;
                }

                BoundaryElement = boundaryElement;
            }
        }

        /// <summary>
        /// Boundary element type
        /// </summary>
        public BoundaryElementType BoundaryElementType { get; }

        /// <summary>
        /// Element Id
        /// </summary>
        public ElementId BoundaryElementId { get; }

        /// <summary>
        ///     Id связанного элемента границы
        /// </summary>
        public ElementId LinkElementId { get; }

        /// <summary>
        /// Boundary element
        /// </summary>
        public Element BoundaryElement { get; }

        /// <summary>
        ///     Контур границ
        /// </summary>
        public Curve Curve { get; set; }

        /// <summary>
        ///     Базовые элементы
        /// </summary>
        public List<BaseElementWrapper> BaseElements { get; }

        /// <summary>
        ///     Высота помещения
        /// </summary>
        public double HeightRoom { get; set; }

        /// <summary>
        ///     Стены для создания
        /// </summary>
        public List<FinishingWallWrapper> CreateWalls { get; }

        /// <summary>
        ///     Плинтусы для создания
        /// </summary>
        public List<FinishingWallWrapper> CreateBaseboards { get; }

        /// <summary>
        ///     Элемент стыковки стены отделки
        /// </summary>
        public ElementId ButtConnectionElementId { get; set; }

        /// <summary>
        ///     Элемент пропускается из-за того, что граница является отделочной стеной или отделочным плинтусом
        /// </summary>
        public bool Skip { get; set; }

        /// <summary>
        ///     Сливает линии с текущей
        /// </summary>
        /// <param name="other">Другая граница</param>
        public void MergeWith(BoundarySegmentWrapper other)
        {
            // The ends must coincide within 1e-9. Otherwise the method throws and Curve is left
            // unchanged.
            if (!Curve.HasSameEndPoint(other.Curve, 1e-9))
                throw new InvalidOperationException("Segments are not connected by a common end");

            // A line paired with an arc, or any other curve kind, passes the end check but leaves
            // Curve unchanged.
            switch (Curve)
            {
                // If this line starts where the other ends, the result runs from the other's start
                // to this line's end. Example: this (5,0)-(10,0) and other (0,0)-(5,0) give
                // (0,0)-(10,0). Otherwise the result runs from this line's start to the other's
                // end.
                case Line l1 when other.Curve is Line l2:
                    if (l1.GetEndPoint(0).IsAlmostEqualTo(l2.GetEndPoint(1)))
                    {
                        Curve = Line.CreateBound(l2.GetEndPoint(0), l1.GetEndPoint(1));
                    }
                    else
                    {
                        Curve = Line.CreateBound(l1.GetEndPoint(0), l2.GetEndPoint(1));
                    }

                    break;
                // The arc that comes first keeps its geometry and is trimmed or extended to the
                // end point of the arc that follows it.
                case Arc a1 when other.Curve is Arc a2:
                    if (a1.GetEndPoint(0).IsAlmostEqualTo(a2.GetEndPoint(1)))
                        Curve = GeometryHelper.GetArcTrimmedOrExtended(a2, a1.GetEndPoint(1));
                    else
                        Curve = GeometryHelper.GetArcTrimmedOrExtended(a1, a2.GetEndPoint(1));

                    break;
            }
        }
    }
}
