/*
 * Axis-aligned box whose corners are rounded to three decimals when it is built. It offers a grown
 * copy and overlap tests against another box or raw coordinates. The overlap tests use strict
 * comparisons, so boxes that only share a face, edge or corner do not count as intersecting.
 */
using System;
using Autodesk.Revit.DB;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Bounding box 
    /// </summary>
    public class BoundingBoxWrapper
    {
        private readonly XYZ _min;
        private readonly XYZ _max;

        /// <summary>
        /// Min and Max are taken as stored on the BoundingBoxXYZ, without applying its Transform.
        /// </summary>
        public BoundingBoxWrapper(BoundingBoxXYZ bb)
        {
            if (bb == null)
                throw new ArgumentNullException(nameof(bb));
            // Rounding is per coordinate, so 1.23456 becomes 1.235 and 0.0004 becomes 0.
            _min = new XYZ(Math.Round(bb.Min.X, 3), Math.Round(bb.Min.Y, 3),
                Math.Round(bb.Min.Z, 3));
            _max = new XYZ(Math.Round(bb.Max.X, 3), Math.Round(bb.Max.Y, 3),
                Math.Round(bb.Max.Z, 3));
        }

        public BoundingBoxWrapper(XYZ min, XYZ max)
        {
            if (min == null)
                throw new ArgumentNullException(nameof(min));
            if (max == null)
                throw new ArgumentNullException(nameof(max));

            _min = new XYZ(Math.Round(min.X, 3), Math.Round(min.Y, 3), Math.Round(min.Z, 3));
            _max = new XYZ(Math.Round(max.X, 3), Math.Round(max.Y, 3), Math.Round(max.Z, 3));
        }

        /// <summary>
        /// The min
        /// </summary>
        public XYZ Min => _min;

        /// <summary>
        /// The max
        /// </summary>
        public XYZ Max => _max;

        /// <summary>
        /// The min x
        /// </summary>
        public double MinX => _min.X;

        /// <summary>
        /// The min y
        /// </summary>
        public double MinY => _min.Y;

        /// <summary>
        /// The min z
        /// </summary>
        public double MinZ => _min.Z;

        /// <summary>
        /// The max x
        /// </summary>
        public double MaxX => _max.X;

        /// <summary>
        /// The max y
        /// </summary>
        public double MaxY => _max.Y;

        /// <summary>
        /// The max z
        /// </summary>
        public double MaxZ => _max.Z;

        /// <summary>
        /// The margin is added on every side of every axis: Min (0,0,0) and Max (1,1,1) with margin
        /// 0.5 give (-0.5,-0.5,-0.5) and (1.5,1.5,1.5). The result passes through the rounding
        /// constructor again.
        /// </summary>
        public BoundingBoxWrapper GetInflated(double margin)
        {
            var xyz = new XYZ(margin, margin, margin);
            return new BoundingBoxWrapper(Min - xyz, Max + xyz);
        }

        public bool Intersects(BoundingBoxWrapper otherBb)
        {
            if (otherBb == null)
                throw new ArgumentNullException(nameof(otherBb));
            // Each axis is a separation test, and any separated axis ends the check. With X ranges
            // [0,1] and [1,2], _max.X 1 <= 1 holds, so the result is false.
            if (_max.X <= otherBb._min.X || otherBb._max.X <= _min.X)
                return false;
            if (_max.Y <= otherBb._min.Y || otherBb._max.Y <= _min.Y)
                return false;
            if (_max.Z <= otherBb._min.Z || otherBb._max.Z <= _min.Z)
                return false;

            return true;
        }

        /// <summary>
        /// This overload runs the same strict test against the caller's six values as given; they
        /// are not rounded.
        /// </summary>
        public bool Intersects(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            if (_max.X <= minX || maxX <= _min.X)
                return false;
            if (_max.Y <= minY || maxY <= _min.Y)
                return false;
            if (_max.Z <= minZ || maxZ <= _min.Z)
                return false;

            return true;
        }
    }
}
