namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using Enums;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Service for working with insulation and lining types
    /// </summary>
    internal static class InsulationService
    {
        /// <summary>
        /// Types of the document, read on first use. ClearCache resets them to null so they are
        /// read anew for another document.
        /// </summary>
        private static List<PipeInsulationType> _pipeInsulationTypes;
        private static List<DuctInsulationType> _ductInsulationTypes;
        private static List<DuctLiningType> _ductLiningTypes;

        /// <summary>
        /// Cleans the cache (for different projects in the same session)
        /// </summary>
        public static void ClearCache()
        {
            _pipeInsulationTypes = null;
            _ductInsulationTypes = null;
            _ductLiningTypes = null;
        }

        /// <summary>
        /// Is it a parameter "Insulation Type" or "Lining Type"?
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns></returns>
        public static bool IsInsulationOrLiningParameter(Models.Wrappers.ParameterWrapper parameter)
        {
            return IsInsulationParameter(parameter) || IsLiningParameter(parameter);
        }

        /// <summary>
        /// Sets the insulation or lining type named by the value to the insulation or lining of the element
        /// </summary>
        /// <param name="parameter">Parameter "Insulation Type" or "Lining Type"</param>
        /// <param name="valueToSet">Name of the type</param>
        /// <param name="element">Element (pipe, duct, fitting) that carries the insulation or lining</param>
        public static ProcessResultType SetInsulation(
            Models.Wrappers.ParameterWrapper parameter, string valueToSet, Models.Wrappers.ElementWrapperLight element)
        {
            var doc = element.Document;
            var isLining = IsLiningParameter(parameter);
            var insulations = (isLining
                    ? InsulationLiningBase.GetLiningIds(doc, element.Id)
                    : InsulationLiningBase.GetInsulationIds(doc, element.Id))
                .Select(doc.GetElement)
                .OfType<InsulationLiningBase>()
                .ToList();
            if (insulations.Count == 0)
                return ProcessResultType.RevitNotSet;

            IEnumerable<ElementType> types;
            if (isLining)
                types = _ductLiningTypes ??= GetTypes<DuctLiningType>(doc);
            else if (insulations[0] is PipeInsulation)
                types = _pipeInsulationTypes ??= GetTypes<PipeInsulationType>(doc);
            else
                types = _ductInsulationTypes ??= GetTypes<DuctInsulationType>(doc);

            var type = types.FirstOrDefault(t => t.Name.Equals(valueToSet, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                return ProcessResultType.InsulationNotFound;

            foreach (var insulation in insulations)
                insulation.ChangeTypeId(type.Id);
            return ProcessResultType.Set;
        }

        private static List<T> GetTypes<T>(Document doc)
            where T : ElementType =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        /// <summary>
        /// Is it a parameter "Insulation Type"?
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns></returns>
        private static bool IsInsulationParameter(Models.Wrappers.ParameterWrapper parameter)
        {
            // Only the built-in parameter identity is checked. A shared or project parameter with
            // the same display name does not match.
            return parameter.BuiltInParameter == BuiltInParameter.RBS_REFERENCE_INSULATION_TYPE;
        }

        /// <summary>
        /// Is it a parameter "Lining Type"?
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns></returns>
        private static bool IsLiningParameter(Models.Wrappers.ParameterWrapper parameter)
        {
            return parameter.BuiltInParameter == BuiltInParameter.RBS_REFERENCE_LINING_TYPE;
        }
    }
}
