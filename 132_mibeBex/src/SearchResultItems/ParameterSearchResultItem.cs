/*
 * Represents a matched parameter value together with a flag for instance ownership and the id of a
 * type. Replace computes the new text with GetNewValue and forwards parameter, text, flag and type
 * id to the supplied action, leaving the creator's action to decide how instance and type
 * parameters are written.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class ParameterSearchResultItem : SearchResultItem
    {
        private readonly Parameter _parameter;
        private readonly bool _isInstanceParameter;
        private readonly ElementId _typeId;
        private readonly Action<Parameter, string, bool, ElementId> _parameterReplaceAction;

        public ParameterSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            Parameter parameter,
            bool isInstanceParameter,
            ElementId typeId,
            Action<Parameter, string, bool, ElementId> parameterReplaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            _isInstanceParameter = isInstanceParameter;
            // Unlike the parameter and the action, the type id is not null-checked, so it can
            // reach the action as null.
            _typeId = typeId;
            _parameterReplaceAction = parameterReplaceAction ?? throw new ArgumentNullException(nameof(parameterReplaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _parameterReplaceAction.Invoke(_parameter, newValue, _isInstanceParameter, _typeId);
        }
    }
}
