/*
 * Holds one element's geometry behind a delegate and derives from it, on first use, the valid
 * solids, the bare curves and the Z range in millimetres. Results are cached once computed. The Z
 * range uses the solids when there are any and then adds heights from the remaining geometry
 * through GeometryHelper.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace belviRex.Models.Wrappers
{
    internal class GeometryObjectWrapper
    {
        private readonly Func<GeometryObject> _geometrySource;
        private readonly Func<string> _elementInfo;

        /// <summary>
        /// A separate flag ensures that a null geometry from the source is also remembered, so the
        /// delegate runs at most once.
        /// </summary>
        private bool _isGeometryRetrieved;
        private (double BottomZ, double TopZ)? _zRangeInMm;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SolidWrapper _solid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Curve> _twoDGeometry;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GeometryObject _geometryObject;

        public GeometryObjectWrapper(Func<GeometryObject> geometrySource, Func<string> elementInfo)
        {
            _geometrySource = geometrySource;
            _elementInfo = elementInfo;
        }
        
        /// <summary>
        /// GetSolid returns null when there is no valid solid, and a null result isn't kept, so in
        /// that case the solids are scanned again on each access.
        /// </summary>
        public SolidWrapper Solid => _solid ?? (_solid = GetSolid());

        public List<Curve> TwoDGeometry => _twoDGeometry ?? (_twoDGeometry = GetTwoDGeometry());

        /// <summary>
        /// BottomZ and TopZ share one cached range. If GetZRangeInMm throws, nothing is stored and
        /// the next access tries again.
        /// </summary>
        public double BottomZ => (_zRangeInMm ?? (_zRangeInMm = GetZRangeInMm())).GetValueOrDefault().BottomZ;

        public double TopZ => (_zRangeInMm ?? (_zRangeInMm = GetZRangeInMm())).GetValueOrDefault().TopZ;

        private GeometryObject GeometryObject
        {
            get
            {
                if (!_isGeometryRetrieved)
                {
                    _geometryObject = _geometrySource();
                    _isGeometryRetrieved = true;
                }

                return _geometryObject;
            }
        }

        private SolidWrapper GetSolid()
        {
            var result = GetSolids().ToList();
            return result.Any() ? new SolidWrapper(result) : null;
        }

        /// <summary>
        /// Only a top-level solid or the direct children of a GeometryElement are considered;
        /// GeometryHelper.IsValidSolid drops degenerate ones.
        /// </summary>
        private IEnumerable<Solid> GetSolids()
        {
            if (GeometryObject is Solid solid)
            {
                if (GeometryHelper.IsValidSolid(solid))
                    yield return solid;
            }
            else if (GeometryObject is GeometryElement geometryElement)
            {
                foreach (var geometryObject in geometryElement)
                {
                    if (geometryObject is Solid innerSolid && GeometryHelper.IsValidSolid(innerSolid))
                        yield return innerSolid;
                }
            }
        }

        private List<Curve> GetTwoDGeometry()
        {
            var result = new List<Curve>();
            switch (GeometryObject)
            {
                case Curve curve:
                    result.Add(curve);
                    break;
                case GeometryElement geometryElement:
                    result.AddRange(geometryElement.OfType<Curve>());
                    break;
            }

            return result;
        }

        private (double BottomZ, double TopZ) GetZRangeInMm()
            => GeometryHelper.GetZRangeInMm(EnumerateZ(), _elementInfo());

        private IEnumerable<double> EnumerateZ()
        {
            // When the object is itself a solid that fails validation, its edges are still used,
            // so it keeps a Z range. The GeometryObject pass afterwards adds curve, point,
            // polyline and mesh heights and skips solids, so no solid is counted twice.
            if (Solid is { } solidWrapper)
            {
                foreach (var currentZ in GeometryHelper.EnumerateZ(solidWrapper.Solids))
                    yield return currentZ;
            }
            else if (GeometryObject is Solid rawSolid)
            {
                foreach (var currentZ in GeometryHelper.EnumerateZ(new[] { rawSolid }))
                    yield return currentZ;
            }

            foreach (var currentZ in GeometryHelper.EnumerateZ(GeometryObject))
                yield return currentZ;
        }
    }
}
