/*
 * Holds cached lists of pipe insulation, duct insulation and duct lining types, which ClearCache
 * drops. It also recognises the Revit parameters that reference an insulation or lining type.
 */
namespace belviRex.Services
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using fenlaLor.Utils;

    /// <summary>
    /// Insulation service
    /// </summary>
    internal static class InsulationService
    {
        private static List<PipeInsulationType> _pipeInsulationTypes;
        private static List<DuctInsulationType> _ductInsulationTypes;
        private static List<DuctLiningType> _ductLiningTypes;
        public static void ClearCache()
        {
            _pipeInsulationTypes = null;
            _ductInsulationTypes = null;
            _ductLiningTypes = null;
        }

        /// <summary>
        /// Определяет относится ли параметр к параметрам наличия теплоизоляции
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public static bool IsInsulationParameter(Parameter parameter)
        {
            // True when the parameter matches either the insulation type reference or the lining
            // type reference built-in parameter, tested through the Is extension from
            // fenlaLor.Utils.
            return parameter.Is(BuiltInParameter.RBS_REFERENCE_INSULATION_TYPE) ||
                   parameter.Is(BuiltInParameter.RBS_REFERENCE_LINING_TYPE);
        }
    }
}
