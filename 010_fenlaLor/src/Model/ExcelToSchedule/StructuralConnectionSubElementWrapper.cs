/*
 * Wraps one subelement of a structural connection so it can be treated like the other element
 * wrappers. The base receives the handler's id and document together with the subelement's own
 * unique id. At construction it keeps, as `ParameterElements`, each parameter id of the subelement
 * that resolves to a `ParameterElement` in the document; ids that do not resolve are dropped. The
 * three `SetParameterValue` overloads write through the subelement, wrapping the value in a
 * string, double or integer parameter value.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace fenlaLor.Model.ExcelToSchedule
{
    internal class StructuralConnectionSubElementWrapper : BaseElementWrapper
    {
        private readonly Subelement _subelement;

        public StructuralConnectionSubElementWrapper(
            Subelement subelement, 
            StructuralConnectionHandler structuralConnectionHandler) 
            : base(structuralConnectionHandler.Id, subelement.UniqueId, structuralConnectionHandler.Document)
        {
            _subelement = subelement;

            // The list is built once here and is not refreshed if the subelement's parameters
            // change later.
            ParameterElements = new List<ParameterElement>();
            var parameters = subelement.GetAllParameters();
            foreach (var parameterId in parameters)
            {
                if (Document.GetElement(parameterId) is ParameterElement parameterElement)
                    ParameterElements.Add(parameterElement);
            }
        }

        public List<ParameterElement> ParameterElements { get; }

        /// <summary>
        /// Callers must pick the overload that matches the parameter's storage type; as for any
        /// model change, the write needs an open transaction.
        /// </summary>
        public void SetParameterValue(ElementId parameterId, string value)
        {
            _subelement.SetParameterValue(parameterId, new StringParameterValue(value));
        }
        
        public void SetParameterValue(ElementId parameterId, double value)
        {
            _subelement.SetParameterValue(parameterId, new DoubleParameterValue(value));
        }
        
        public void SetParameterValue(ElementId parameterId, int value)
        {
            _subelement.SetParameterValue(parameterId, new IntegerParameterValue(value));
        }
    }
}
