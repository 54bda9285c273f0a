/*
 * Extension helpers for duct wrappers: compare a duct with a flex duct by cached size, extend a
 * straight duct to a point, and copy a connector's size onto a duct or flex duct. The comparison
 * and resize helpers work from the wrappers' cached `Shape` and dimensions. `ReadSizes` must have
 * run before they are called. The resize overloads call `ReadSizes` again so the cache matches the
 * new parameters. Writing parameters or changing curves needs an open Revit transaction.
 */
using System;
using syriRix.Models;
using syriRix.Models.MepCurves;
using Autodesk.Revit.DB;

namespace syriRix.Utils
{
    internal static class DuctUtils
    {
        /// <summary>
        /// Sizes count as equal only when both shapes match and the dimensions differ by less than
        /// 0.0001 in Revit internal length units. A round duct against an oval flex duct, for
        /// example, returns false.
        /// </summary>
        public static bool HasSameSize(this DuctWrapper duct, FlexDuctWrapper flexDuct)
        {
            if (duct.Shape == ConnectorProfileType.Round && flexDuct.Shape == ConnectorProfileType.Round)
                return Math.Abs(duct.Diameter - flexDuct.Diameter) < 0.0001;
            if (duct.Shape == ConnectorProfileType.Rectangular && flexDuct.Shape == ConnectorProfileType.Rectangular)
                return Math.Abs(duct.Width - flexDuct.Width) < 0.0001 && Math.Abs(duct.Height - flexDuct.Height) < 0.0001;
            if (duct.Shape == ConnectorProfileType.Oval && flexDuct.Shape == ConnectorProfileType.Oval)
                return Math.Abs(duct.Width - flexDuct.Width) < 0.0001 && Math.Abs(duct.Height - flexDuct.Height) < 0.0001;
            return false;
        }

        /// <summary>
        /// The end closer to `point` moves there and the other end stays. Example: start (0,0,0),
        /// end (10,0,0), point (12,0,0). The start is 12 away and the end is 2 away, so the result
        /// is a line from (0,0,0) to (12,0,0).
        /// </summary>
        public static void StretchToPoint([NotNull] this DuctWrapper duct, XYZ point)
        {
            // Only line-based ducts are handled. Arcs or other curves throw before any change is
            // made.
            if (!(duct.LocationCurve is Line))
                throw new ArgumentOutOfRangeException(nameof(duct), @"Location curve of duct is not a line");
            duct.SetCurve(duct.StartPoint.DistanceTo(point) > duct.EndPoint.DistanceTo(point)
                ? Line.CreateBound(duct.StartPoint, point)
                : Line.CreateBound(point, duct.EndPoint));
        }

        /// <summary>
        /// Uses the duct's cached `Shape` to choose which parameters to write, then calls
        /// `ReadSizes` to refresh the cache.
        /// </summary>
        public static void SetSizeFrom(this DuctWrapper duct, ConnectorWrapper connector)
        {
            SetSizeFrom(duct.MepCurve, duct.Shape, connector);
            duct.ReadSizes();
        }

        public static void SetSizeFrom(this FlexDuctWrapper duct, ConnectorWrapper connector)
        {
            SetSizeFrom(duct.MepCurve, duct.Shape, connector);
            duct.ReadSizes();
        }

        /// <summary>
        /// Maps a connector size onto the duct's own profile. A round connector of diameter 0.5 on
        /// a rectangular or oval duct sets both width and height to 0.5. A rectangular or oval
        /// connector on a round duct uses only its width as the diameter. Any other duct or
        /// connector shape throws.
        /// </summary>
        private static void SetSizeFrom(
            Element duct,
            ConnectorProfileType ductShape,
            ConnectorWrapper connector)
        {
            if (connector.Shape == ConnectorProfileType.Round)
            {
                if (ductShape == ConnectorProfileType.Round)
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).Set(connector.Diameter);
                }
                else if (ductShape == ConnectorProfileType.Rectangular || ductShape == ConnectorProfileType.Oval)
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(connector.Diameter);
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(connector.Diameter);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(ductShape), @"Unsupported duct shape");
                }
            }
            else if (connector.Shape == ConnectorProfileType.Rectangular ||
                     connector.Shape == ConnectorProfileType.Oval)
            {
                if (ductShape == ConnectorProfileType.Round)
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).Set(connector.Width);
                }
                else if (ductShape == ConnectorProfileType.Rectangular ||
                         ductShape == ConnectorProfileType.Oval)
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(connector.Width);
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(connector.Height);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(ductShape), @"Unsupported duct shape");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(connector.Shape), @"Unsupported connector shape");
            }
        }
    }
}
