/*
 * Builds and checks Revit references for dimensions by editing their stable representation
 * strings, whose fields are separated by colons. FixReference prefixes the element's UniqueId for
 * host elements, or builds a link-instance form with the RVTLINK token for linked ones, then
 * parses the string in the target document. GetSpecialFamilyReference takes the representation of
 * the first face, curve or point in a family's symbol geometry, replaces its tail with the enum's
 * integer, and adds a LINEAR or SURFACE suffix. IsReferenceExist tests a reference by trying to
 * dimension it inside a transaction that is not committed.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Utils
{
    public static class ReferenceHelper
    {
        /// <summary>
        /// Создает из ссылки на элемент ссылку для линий и точек, для выбора из связи
        /// </summary>
        public static Reference FixReference(this Reference reference, Document doc, Element element, RevitLinkInstance revitLinkInstance)
        {
            var repStr = reference.ConvertToStableRepresentation(element.Document);
            var repStrPart = repStr.Split(':');

            if (revitLinkInstance == null)
            {
                var docId = element.UniqueId;
                // A representation that already holds the element's UniqueId as a field is
                // returned unchanged.
                if (repStrPart.Contains(docId))
                    return reference;

                string stableRepresentation;
                // For fields a:b:c, a family instance gives uid:0:INSTANCE:a:b:c, while any other
                // element gives uid:b:c, its first field replaced.
                if (element is FamilyInstance)
                {
                    stableRepresentation = docId + ":0:INSTANCE:";
                    foreach (string part in repStrPart)
                        stableRepresentation += part + ":";
                }
                else
                {
                    stableRepresentation = docId + ":";
                    for (int i = 1; i < repStrPart.Length; i++)
                        stableRepresentation += repStrPart[i] + ":";
                }

                // Each loop leaves a trailing colon, which is removed before parsing.
                stableRepresentation = stableRepresentation.TrimEnd(':');
                return Reference.ParseFromStableRepresentation(doc, stableRepresentation);
            }

            string linkUniqueId = revitLinkInstance.UniqueId;
            string elementId = element.Id.ToString();
            // Only fields 1 and 2 are kept, so a:b:c becomes linkUid:0:RVTLINK:elementId:b:c;
            // fewer than three fields throws an index exception.
            string stableRepresentationForLinked = linkUniqueId + ":0:RVTLINK:" + elementId + ":" +
                                                   repStrPart[1] + ":" + repStrPart[2];
            return Reference.ParseFromStableRepresentation(doc, stableRepresentationForLinked);
        }

        /// <summary>
        /// Returns null for a null instance or when the rewritten reference maps to no geometry,
        /// and throws when the instance geometry holds no geometry instance.
        /// </summary>
        public static Reference GetSpecialFamilyReference(FamilyInstance inst, SpecialReferenceType refType)
        {
            Reference result = null;
            int refTypeInt = (int)refType;
            if (inst != null)
            {
                var doc = inst.Document;
                Options opt = doc.Application.Create.NewGeometryOptions();
                if (opt != null)
                {
                    opt.ComputeReferences = true;
                    opt.DetailLevel = ViewDetailLevel.Undefined;
                    opt.IncludeNonVisibleObjects = true;
                }

                GeometryElement gE = inst.get_Geometry(opt);

                GeometryInstance gI = null;
                // The loop does not break, so the last geometry instance found is the one used.
                foreach (GeometryObject gO in gE)
                    if (gO is GeometryInstance instance)
                        gI = instance;

                string repGA = null;
                if (gI != null)
                {
                    GeometryElement gESym = gI.GetSymbolGeometry();
                    if (gESym != null)
                    {
                        // A solid without faces is passed over; the first face of a solid, curve
                        // or point found ends the search.
                        foreach (GeometryObject gO2 in gESym)
                            if (gO2 is Solid solid)
                            {
                                if (solid.Faces.Size > 0)
                                {
                                    Face sF = solid.Faces[0];
                                    repGA = sF.Reference.ConvertToStableRepresentation(doc);
                                    break;
                                }
                            }
                            else if (gO2 is Curve curve)
                            {
                                repGA = curve.Reference.ConvertToStableRepresentation(doc);
                                break;
                            }
                            else if (gO2 is Point pt)
                            {
                                repGA = pt.Reference.ConvertToStableRepresentation(doc);
                                break;
                            }
                    }

                    if (repGA != null)
                    {
                        string[] arrRgA = repGA.Split(':');
                        // The first four fields are kept and the rest replaced by the enum's
                        // integer, e.g. CenterFrontBack gives 4; fewer than four fields throws an
                        // index exception.
                        string newRepGa = arrRgA[0] + ":" + arrRgA[1] + ":" + arrRgA[2] + ":" +
                                          arrRgA[3] + ":" + refTypeInt;
                        result = Reference.ParseFromStableRepresentation(doc, newRepGa);
                        var geometryObject = inst.GetGeometryObjectFromReference(result);
                        if (geometryObject != null)
                        {
                            // The suffix is LINEAR when the reference resolves to an edge and
                            // SURFACE in every other case.
                            string repGaType = ":SURFACE";
                            if (geometryObject is Edge)
                            {
                                repGaType = ":LINEAR";
                            }

                            if (geometryObject is Face)
                            {
                                repGaType = ":SURFACE";
                            }

                            newRepGa = newRepGa + repGaType;
                            result = Reference.ParseFromStableRepresentation(doc, newRepGa);
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }
                else
                {
                    throw new Exception("No Symbol Geometry found...");
                }
            }

            return result;
        }

        /// <summary>
        /// An invalid id or an id with no element gives false; otherwise the reference counts as
        /// existing only if a dimension between it and a sloped model line can be created in the
        /// active view. It must be called outside any open transaction.
        /// </summary>
        public static bool IsReferenceExist(this Reference reference, Document doc)
        {
            if (reference.ElementId == ElementId.InvalidElementId)
                return false;

            Element refElem = doc.GetElement(reference.ElementId);
            if (refElem == null)
                return false;

            // Проверка наклонной ссылки
            var p = new XYZ(10, 10, 10);
            ReferenceArray refarray = new ReferenceArray();
            refarray.Append(reference);

            using (var t = new Transaction(doc, "Check reference exist"))
            {
                t.Start();

                // The plane's cut vector is (10,10,10) crossed with Z, i.e. (10,-10,0), normalized
                // to about (0.707,-0.707,0), so the plane contains the diagonal model line.
                var plane = doc.Create.NewReferencePlane(XYZ.Zero, p, p.CrossProduct(XYZ.BasisZ).Normalize(), doc.ActiveView);
                var line = doc.Create.NewModelCurve(Line.CreateBound(XYZ.Zero, new XYZ(10, 10, 10)), SketchPlane.Create(doc, plane.Id));

                refarray.Append(line.GeometryCurve.GetEndPointReference(0));

                try
                {
                    // The dimension line runs along X from the origin; success needs both
                    // references to be usable for it.
                    var newDim = doc.Create.NewDimension(doc.ActiveView, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), refarray);
                    if (newDim != null)
                    {
                        // Returning here leaves the using block without a commit, so the test
                        // elements are not kept.
                        return true;
                    }
                }
                catch
                {
                    // Any failure while creating the dimension means the reference cannot be used.
                    return false;
                }

                t.RollBack();
            }

            return false;
        }

        /// <summary>
        /// The declaration order gives the integers 0 to 8 that are written into the stable
        /// representation.
        /// </summary>
        public enum SpecialReferenceType
        {
            Left,
            CenterLeftRight,
            Right,
            Front,
            CenterFrontBack,
            Back,
            Bottom,
            CenterElevation,
            Top
        }
    }
}
