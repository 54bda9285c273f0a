/*
 * Accepts a floor when at least one of its top faces is planar and faces straight up; floors whose
 * top faces are all sloped or curved are rejected.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Floor = Autodesk.Revit.DB.Floor;

namespace galraRio.SelectionFilters
{
    public class FloorSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            if (elem is Floor floor)
            {
                // An empty list skips the loop and the floor is rejected.
                IList<Reference> topFaces = HostObjectUtils.GetTopFaces(floor);
                foreach (var topFaceReference in topFaces)
                {
                    var geomObj = floor.GetGeometryObjectFromReference(topFaceReference);
                    // Non-planar faces have no single normal, so they are skipped rather than
                    // measured.
                    if (geomObj is PlanarFace planarFace)
                    {
                        var normal = planarFace.FaceNormal;
                        // FaceNormal is a unit vector, so the dot product with Z is the cosine of
                        // its tilt; above 0.9999 means a tilt under about 0.81 degrees.
                        if (Math.Abs(normal.DotProduct(XYZ.BasisZ) - 1) < 0.0001)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Reference picks are never allowed.
            return false;
        }
    }
}
