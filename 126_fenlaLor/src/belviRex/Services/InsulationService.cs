using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using fenlaLor.Utils;

namespace belviRex.Services
{
    /// <summary>
    /// Insulation service
    /// </summary>
    internal static class InsulationService
    {
        /// <summary>
        /// These lists are cached per process and are only reset through ClearCache; nothing in
        /// this class fills them.
        /// </summary>
        private static List<PipeInsulationType> _pipeInsulationTypes;
        private static List<DuctInsulationType> _ductInsulationTypes;
        private static List<DuctLiningType> _ductLiningTypes;

        /// <summary>
        /// Clear cache variables
        /// </summary>
        public static void ClearCache()
        {
            // Call between documents or sessions so that types from a previous document are not
            // reused.
            _pipeInsulationTypes = null;
            _ductInsulationTypes = null;
            _ductLiningTypes = null;
        }

        /// <summary>
        /// Is insulation parameter?
        /// </summary>
        /// <param name="parameter">Parameter for check</param>
        /// <returns></returns>
        public static bool IsInsulationParameter(Parameter parameter)
        {
            // True for either the insulation or the lining reference parameter, so one check
            // covers pipes and ducts alike.
            return ParameterUtils.Is(parameter, BuiltInParameter.RBS_REFERENCE_INSULATION_TYPE) ||
                   ParameterUtils.Is(parameter, BuiltInParameter.RBS_REFERENCE_LINING_TYPE);
        }
    }
}
