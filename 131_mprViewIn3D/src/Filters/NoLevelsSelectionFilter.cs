/*
 * Keeps levels out of a pick. AllowElement rejects levels by category. AllowReference resolves
 * references into linked models through the document given to the constructor and rejects linked
 * levels.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace mprViewIn3D.Filters
{
    public class NoLevelsSelectionFilter : ISelectionFilter
    {
        private readonly Document _doc;
        public NoLevelsSelectionFilter(Document doc) => _doc = doc;
        public bool AllowElement(Element element)
        {
            if (element.Category != null && element.Category.Is(BuiltInCategory.OST_Levels))        
                return false;           
            return true;
        }
        public bool AllowReference(Reference reference, XYZ xyz)
        {
            if(reference == null) return false;
            // Only links are checked here. A reference whose link instance or linked document
            // cannot be resolved is allowed.
            if (reference.LinkedElementId != ElementId.InvalidElementId)
            {
                if (_doc.GetElement(reference.ElementId) is not RevitLinkInstance linkInstance) return true;
                Document linkedDoc = linkInstance.GetLinkDocument();
                if (linkedDoc == null) return true;
                var linkedElement = linkedDoc.GetElement(reference.LinkedElementId);
                if (linkedElement is Level) return false;                      
            }
            return true;
        }
    }
}
