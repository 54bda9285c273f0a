using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Sets the insulation (or lining) type named by the value on the element's insulation (or lining): the
        /// existing one changes its type, since a new one would need a thickness; an empty value removes it
        /// </summary>
        /// <param name="parameter">Insulation or lining type parameter of the element</param>
        /// <param name="value">Type name</param>
        /// <param name="element">Element (pipe, duct, fitting)</param>
        /// <returns>True if the value was set</returns>
        public static bool SetInsulation(Parameter parameter, string value, Element element)
        {
            var doc = element.Document;
            var isLining = ParameterUtils.Is(parameter, BuiltInParameter.RBS_REFERENCE_LINING_TYPE);
            var ids = isLining
                ? InsulationLiningBase.GetLiningIds(doc, element.Id)
                : InsulationLiningBase.GetInsulationIds(doc, element.Id);
            var existing = ids.Select(doc.GetElement).Where(e => e != null).ToList();
            if (string.IsNullOrEmpty(value))
            {
                if (!existing.Any())
                    return false;
                doc.Delete(existing.Select(e => e.Id).ToList());
                return true;
            }

            if (!existing.Any())
                return false;

            ElementType type;
            if (isLining)
            {
                _ductLiningTypes ??= new FilteredElementCollector(doc).OfClass(typeof(DuctLiningType)).Cast<DuctLiningType>().ToList();
                type = _ductLiningTypes.FirstOrDefault(t => t.Name == value);
            }
            else if (existing.First() is PipeInsulation)
            {
                _pipeInsulationTypes ??= new FilteredElementCollector(doc).OfClass(typeof(PipeInsulationType)).Cast<PipeInsulationType>().ToList();
                type = _pipeInsulationTypes.FirstOrDefault(t => t.Name == value);
            }
            else
            {
                _ductInsulationTypes ??= new FilteredElementCollector(doc).OfClass(typeof(DuctInsulationType)).Cast<DuctInsulationType>().ToList();
                type = _ductInsulationTypes.FirstOrDefault(t => t.Name == value);
            }

            if (type == null)
                return false;
            foreach (var insulation in existing.Where(e => e.GetTypeId() != type.Id))
                insulation.ChangeTypeId(type.Id);
            return true;
        }
    }
}
