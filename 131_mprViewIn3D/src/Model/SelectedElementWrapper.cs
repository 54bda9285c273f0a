/*
 * Carries a picked element together with the link instance and the document it comes from.
 */
using Autodesk.Revit.DB;

namespace mprViewIn3D.Model
{
    public class SelectedElementWrapper
    {
        public Autodesk.Revit.DB.Element Element;
        public Autodesk.Revit.DB.RevitLinkInstance ElementLinkInstance;
        public Autodesk.Revit.DB.Document ElementDocument;
    }
}
