/*
 * Gives display text and ordering for view template parameters. It returns localized view type
 * names, the editable template-controlled parameter ids, each parameter's name and group label,
 * and the view's own parameter order. Built-in parameters are recognised by a negative id value.
 * Other ids are looked up as ParameterElement in the document. When a label lookup throws or comes
 * back blank, it falls back to the enum name, the id text or the localized "other" group name.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using ModPlusAPI;

namespace mprViewTemplateManager.Utils
{
    public static class ViewTemplateUtils
    {
        public static string OtherGroupName => Language.GetItem("t64");
        
        public static string GetName(ViewType viewType)
        {
            // View types not listed fall back to the enum member's name, which is not localized.
            return viewType switch
            {
                ViewType.FloorPlan => Language.GetItem("vt1"),
                ViewType.CeilingPlan => Language.GetItem("vt2"),
                ViewType.Elevation => Language.GetItem("vt3"),
                ViewType.ThreeD => Language.GetItem("vt4"),
                ViewType.Schedule => Language.GetItem("vt5"),
                ViewType.DrawingSheet => Language.GetItem("vt6"),
                ViewType.DraftingView => Language.GetItem("vt7"),
                ViewType.Legend => Language.GetItem("vt8"),
                ViewType.Section => Language.GetItem("vt9"),
                ViewType.Detail => Language.GetItem("vt10"),
                ViewType.EngineeringPlan => Language.GetItem("vt11"),
                ViewType.AreaPlan => Language.GetItem("vt12"),
                ViewType.Walkthrough => Language.GetItem("vt13"),
                ViewType.Rendering => Language.GetItem("vt14"),
                _ => viewType.ToString()
            };
        }
        
        public static HashSet<ElementId> GetEditableTemplateParamIds(View view)
        {
            // Starts from every template-controlled id and removes those the view reports as
            // read-only, leaving only the writable ones.
            var hashSet = new HashSet<ElementId>(view.GetTemplateParameterIds());
            foreach (Parameter parameter in view.Parameters)
            {
                if (parameter.IsReadOnly)
                    hashSet.Remove(parameter.Id);
            }

            return hashSet;
        }
        
        public static string GetParamName(View view, ElementId paramId)
        {
            var builtInParameter = GetBuiltInParameter(paramId);
            if (builtInParameter.HasValue)
            {
                try
                {
                    var name = LabelUtils.GetLabelFor(builtInParameter.Value);
                    if (!string.IsNullOrWhiteSpace(name))
                        return name;
                }
                catch (ApplicationException)
                {
                }
                
                // Reached when the label is blank or the lookup threw.
                return builtInParameter.Value.ToString();
            }

            // Non-built-in ids name a document element; only a ParameterElement with a non-blank
            // definition name is used.
            if (view.Document.GetElement(paramId) is ParameterElement element 
                && !string.IsNullOrWhiteSpace(element.GetDefinition()?.Name))
                return element.GetDefinition()?.Name;

            // Last resort: the raw id text.
            return paramId.ToString();
        }
        
        public static string GetParamGroupName(View view, ElementId paramId)
        {
            var definition = GetDefinition(view, paramId);
            // No definition means either no matching parameter on the view or no ParameterElement,
            // and both land in the "other" group.
            if (definition == null)
                return OtherGroupName;
            
            try
            {
                var s = LabelUtils.GetLabelForGroup(definition.GetGroupTypeId());
                return string.IsNullOrWhiteSpace(s) ? OtherGroupName : s;
            }
            catch (ApplicationException)
            {
                return OtherGroupName;
            }
        }
        
        public static Dictionary<ElementId, int> GetParamOrder(View view)
        {
            var paramOrder = new Dictionary<ElementId, int>();
            try
            {
                // Each id keeps the index of its first appearance; for example, the sequence A, B,
                // A gives A=0 and B=1.
                foreach (Parameter orderedParameter in view.GetOrderedParameters())
                {
                    var id = orderedParameter.Id;
                    if (!paramOrder.ContainsKey(id))
                        paramOrder[id] = paramOrder.Count;
                }
            }
            catch (ApplicationException)
            {
            }

            // If GetOrderedParameters throws, whatever was gathered before the failure is
            // returned, possibly nothing.
            return paramOrder;
        }
        
        private static long GetIdValue(ElementId elementId)
        {
            return elementId.Value;
        }
        
        private static Definition GetDefinition(View view, ElementId paramId)
        {
            var builtInParameter = GetBuiltInParameter(paramId);
            
            return builtInParameter.HasValue 
                ? view.get_Parameter(builtInParameter.Value)?.Definition 
                : (view.Document.GetElement(paramId) as ParameterElement)?.GetDefinition();
        }
        
        private static BuiltInParameter? GetBuiltInParameter(ElementId paramId)
        {
            var value = GetIdValue(paramId);
            // Example: a value of -1001 becomes the BuiltInParameter with that value, while 0 or
            // any positive value gives null.
            return value >= 0 ? (BuiltInParameter?)null : (BuiltInParameter)(int)value;
        }
    }
}
