/*
 * Lets a pick accept only model elements that have 3D geometry. Groups and assemblies pass
 * outright. Other elements must pass the category, bounding box and geometry checks. Every
 * reference is allowed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;
using System;

namespace mprViewIn3D.Filters
{
    public class ModelElementSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
             
            // Element types and view-specific elements are rejected before any geometry is read.
            if(element is null || element is ElementType) return false;
            if(element.ViewSpecific)
                return false;
            // Groups and assemblies are accepted before the category and geometry checks run.
            switch(element)
            {
                case Group g: return true;
                case AssemblyInstance ai: return true;
            }
            // Elements with no category skip these checks and go straight to the bounding box
            // test.
            if(element.Category != null)
            {
                if(element.Category.CategoryType != CategoryType.Model)
                    return false;
                // The category id, converted by ToBuiltInCategory, must be a defined
                // BuiltInCategory value.
                if(!Enum.IsDefined(typeof(BuiltInCategory), element.Category.Id.ToBuiltInCategory()))
                    return false;
            }
            // A null view asks for the model bounding box, and elements without one are rejected.
            if(element.get_BoundingBox(null) == null) return false;
            
            // Geometry is read with the shared _options, and any exception counts as a rejection.
            try
            {
                var geometry = element.get_Geometry(_options);
                return geometry != null;
            }
            catch 
            { 
                return false;
            }
        }
        public bool AllowReference(Reference reference, XYZ xyz) => true;


        private static readonly Options _options = new Options
        {
            ComputeReferences = false,
            IncludeNonVisibleObjects = false,
            DetailLevel = ViewDetailLevel.Medium
        };
    }
}
