/*
 * Geometry helpers shared by the element wrappers. They choose geometry options by the configured
 * selection mode, enumerate Z values over Revit geometry, check solids for validity, and turn a Z
 * range into millimetres relative to the project base point. GetZRangeInMm consumes the sequences
 * that EnumerateZ produces. Both Options objects are static and are handed out to every caller.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using RenbeRia;
using belviRex.Enums;
using Math = System.Math;

namespace belviRex.Models.Wrappers
{
    internal static class GeometryHelper
    {
        private static readonly Options OptionsInModel;

        /// <summary>
        /// No DetailLevel is set here. Its View is reassigned on each view-mode call to
        /// GetGeometryOptions, so all holders of this instance see whichever view was active at the
        /// latest call.
        /// </summary>
        private static readonly Options OptionsCurrentView;
        static GeometryHelper()
        {
            OptionsInModel = new Options
            {
                ComputeReferences = false,
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = false
            };
            OptionsCurrentView = new Options
            {
                ComputeReferences = false,
                IncludeNonVisibleObjects = false
            };
        }

        public static Options GetGeometryOptions(bool forceInModel)
        {
            // Document selection mode, or forceInModel, returns the fine-detail model options with
            // no view.
            if (Interop.CurrentConfiguration.SelectionMode == SelectionMode.Document || forceInModel)
                return OptionsInModel;

            OptionsCurrentView.View = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
            return OptionsCurrentView;
        }

        public static Autodesk.Revit.DB.View GetViewForGeometryRetrieving()
        {
            // Null in Document mode, otherwise the active graphical view; unlike
            // GetGeometryOptions there is no way to force model geometry.
            return Interop.CurrentConfiguration.SelectionMode == SelectionMode.Document
                ? null
                : ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
        }

        /// <summary>
        /// Read from the project base point on each call, so a base point moved after the first
        /// call gives its current elevation here.
        /// </summary>
        public static double GetProjectBasePointZInMm()
        {
            var document = ModPlus.UiApplication.ActiveUIDocument.Document;
            return Math.Round(BasePoint.GetProjectBasePoint(document).Position.Z.FtToMm(), 3);
        }

        public static (double BottomZ, double TopZ) GetZRangeInMm(IEnumerable<double> zValuesInFt, string elementInfo)
        {
            // Seeded inverted so an empty sequence leaves minZ above maxZ, which is reported as an
            // error naming elementInfo; a single value gives equal bottom and top.
            var minZ = double.MaxValue;
            var maxZ = double.MinValue;
            foreach (var currentZInFt in zValuesInFt)
            {
                if (currentZInFt < minZ)
                    minZ = currentZInFt;
                
                if(currentZInFt > maxZ)
                    maxZ = currentZInFt;
            }

            if (minZ > maxZ)
                throw new Exception(string.Format(Language.GetItem("err82"), elementInfo));

            // Both ends are rounded to three decimals in millimetres and then shifted by the base
            // point height. A lowest point of 1500 mm with the base point at 1000 mm gives a
            // BottomZ of 500.
            var zOffset = GetProjectBasePointZInMm();
            return (Math.Round(minZ.FtToMm(), 3) - zOffset, Math.Round(maxZ.FtToMm(), 3) - zOffset);
        }

        public static IEnumerable<double> EnumerateZ(GeometryObject geometryObject)
        {
            // Solid is not matched here, so solids inside a GeometryElement add nothing in this
            // overload; their heights come from the Solid overload. Other unmatched object types
            // are skipped silently.
            switch (geometryObject)
            {
                case GeometryElement geometryElement:
                    foreach (var innerGeometryObject in geometryElement)
                    {
                        foreach (var innerValue in EnumerateZ(innerGeometryObject))
                        {
                            yield return innerValue;
                        }
                    }

                    break;
                case Curve curve:
                    // Curves contribute the points of their tessellation, so arcs add intermediate
                    // heights as well as their ends.
                    foreach (var point in curve.Tessellate())
                    {
                        yield return point.Z;
                    }

                    break;
                case PolyLine polyLine:
                    foreach (var point in polyLine.GetCoordinates())
                    {
                        yield return point.Z;
                    }

                    break;
                case Point point:
                    yield return point.Coord.Z;
                    break;
                case Mesh mesh:
                    foreach (var point in mesh.Vertices)
                    {
                        yield return point.Z;
                    }

                    break;
            }
        }

        public static IEnumerable<double> EnumerateZ(IEnumerable<Solid> solids)
        {
            foreach (var solid in solids)
            {
                // A solid's heights come only from its tessellated edges, so face interiors that
                // bulge beyond the edges are not represented.
                foreach (var point in solid.Edges.OfType<Edge>().Select(e => e.AsCurve().Tessellate()).SelectMany(x => x))
                {
                    yield return point.Z;
                }
            }
        }

        public static bool IsValidSolid(Solid solid)
        {
            // Evaluated left to right and stops at the first failure, so HasVolume runs only on
            // solids that already have area and a centroid.
            return HasSurfaceArea(solid) && HasCentroid(solid) && solid.HasVolume();
        }

        public static bool HasCentroid(Solid solid)
        {
            try
            {
                return solid.ComputeCentroid() != null;
            }
            catch
            {
                return false;
            }
        }

        public static bool HasSurfaceArea(Solid solid)
        {
            try
            {
                return solid.SurfaceArea > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
