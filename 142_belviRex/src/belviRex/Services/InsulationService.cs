namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Service for working with insulation and lining types
    /// </summary>
    internal static class InsulationService
    {
        /// <summary>
        /// These caches are not filled by any code shown here. ClearCache resets them to null so
        /// they can be rebuilt for another document.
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
