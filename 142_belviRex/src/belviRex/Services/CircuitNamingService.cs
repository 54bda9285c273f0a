/*
 * Sets the circuit naming scheme of electrical equipment from a text value. SetCircuitNaming first
 * looks the text up in a case-insensitive map from display names to built-in schemes.
 * GetNamingSchemesByDisplayName builds that map once: it applies each built-in scheme to the
 * equipment in turn, reads back the parameter's display text, then adds fixed aliases. If the text
 * is not in the map, SetCircuitNaming searches the document for a CircuitNamingScheme element with
 * that name. The map lives in a static field reused by later calls, and after probing
 * RestoreCircuitNaming puts back the equipment's original scheme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ModPlusAPI;
using belviRex.Enums;
using belviRex.Models;
using belviRex.Models.Wrappers;

namespace belviRex.Services
{
    /// <summary>
    /// Service for setting the circuit naming scheme
    /// </summary>
    internal static class CircuitNamingService
    {
        /// <summary>
        /// Schemes are probed in this order; when two give the same display text, the later one
        /// takes that key in the map.
        /// </summary>
        private static readonly CircuitNaming[] BuiltInNamingSchemes =
        {
            CircuitNaming.Prefixed,
            CircuitNaming.Standard,
            CircuitNaming.PanelName,
            CircuitNaming.Phase,
            CircuitNaming.ProjectSetting
        };

        /// <summary>
        /// Fixed English and Russian spellings, added after probing; several point to the same
        /// scheme, and none replaces a display text already read from Revit.
        /// </summary>
        private static readonly (string DisplayName, CircuitNaming Naming)[] Aliases =
        {
            ("Prefixed", CircuitNaming.Prefixed),
            ("Prefix", CircuitNaming.Prefixed),
            ("С префиксами", CircuitNaming.Prefixed),
            ("Standard", CircuitNaming.Standard),
            ("Стандартное", CircuitNaming.Standard),
            ("PanelName", CircuitNaming.PanelName),
            ("Panel Name", CircuitNaming.PanelName),
            ("Имя панели", CircuitNaming.PanelName),
            ("Phase", CircuitNaming.Phase),
            ("По фазам", CircuitNaming.Phase),
            ("ProjectSetting", CircuitNaming.ProjectSetting),
            ("Project Setting", CircuitNaming.ProjectSetting),
            ("По проекту", CircuitNaming.ProjectSetting)
        };

        /// <summary>
        /// Case-insensitive map that stays null until a probe resolves at least one display text,
        /// then is reused by every later call.
        /// </summary>
        private static Dictionary<string, CircuitNaming> _namingSchemesByDisplayName;

        /// <summary>
        /// Recognises the parameter by its built-in id alone, whatever its name.
        /// </summary>
        public static bool IsCircuitNamingParameter(IParameter parameter)
        {
            return parameter.BuiltInParameter == BuiltInParameter.RBS_ELEC_CIRCUIT_NAMING;
        }

        public static ProcessResultType SetCircuitNaming(Parameter parameter, string value)
        {
            // The comparison ignores case, so "standard" against a current "Standard" returns
            // SkipSameValue without touching the element.
            if (string.Equals(parameter.AsValueString(), value, StringComparison.OrdinalIgnoreCase))
                return ProcessResultType.SkipSameValue;

            // Only family instances whose MEP model is electrical equipment carry a scheme that
            // can be set here; anything else reports RevitNotSet.
            if (!(parameter.Element is FamilyInstance { MEPModel: ElectricalEquipment equipment }))
                return ProcessResultType.RevitNotSet;

            try
            {
                // Built-in schemes are tried before scheme elements, so a value found in the map
                // never reaches the element search below.
                if (GetNamingSchemesByDisplayName(parameter, equipment).TryGetValue(value, out var naming))
                {
                    equipment.SetCircuitNamingSchemeType(naming);
                    return ProcessResultType.Set;
                }

                // Fallback: the first CircuitNamingScheme element whose name matches ignoring case
                // is assigned by id.
                var namingScheme = new FilteredElementCollector(parameter.Element.Document)
                    .OfClass(typeof(CircuitNamingScheme))
                    .FirstOrDefault(e => string.Equals(e.Name, value, StringComparison.OrdinalIgnoreCase));
                if (namingScheme != null)
                {
                    equipment.CircuitNamingSchemeId = namingScheme.Id;
                    return ProcessResultType.Set;
                }
            }
            catch (Exception)
            {
                // Any API failure while probing or setting becomes RevitNotSet instead of reaching
                // the caller.
                return ProcessResultType.RevitNotSet;
            }

            // Reached when neither the map nor the document holds the value.
            return ProcessResultType.ReferenceNotFound;
        }

        private static Dictionary<string, CircuitNaming> GetNamingSchemesByDisplayName(Parameter parameter, ElectricalEquipment equipment)
        {
            if (_namingSchemesByDisplayName != null)
                return _namingSchemesByDisplayName;

            var namingSchemesByDisplayName = new Dictionary<string, CircuitNaming>(StringComparer.OrdinalIgnoreCase);
            var isAnyNamingSchemeResolved = false;
            // The current type and scheme id are captured before probing so the finally block can
            // restore them.
            var originalNaming = equipment.GetCircuitNamingSchemeType();
            var originalSchemeId = equipment.CircuitNamingSchemeId;

            try
            {
                foreach (var naming in BuiltInNamingSchemes)
                {
                    try
                    {
                        // A scheme the equipment rejects is skipped and gets no entry from
                        // probing.
                        equipment.SetCircuitNamingSchemeType(naming);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Regenerates so that AsValueString reads the text for the scheme just set.
                    parameter.Element.Document.Regenerate();
                    var displayName = parameter.AsValueString();
                    // An empty display text cannot serve as a key, so that scheme is left to the
                    // aliases.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        continue;
                    }

                    namingSchemesByDisplayName[displayName] = naming;
                    isAnyNamingSchemeResolved = true;
                }
            }
            finally
            {
                // Runs even if probing throws, so the original scheme is put back and the document
                // regenerated in every case.
                RestoreCircuitNaming(equipment, originalNaming, originalSchemeId);
                parameter.Element.Document.Regenerate();
            }

            foreach (var alias in Aliases)
            {
                if (!namingSchemesByDisplayName.ContainsKey(alias.DisplayName))
                    namingSchemesByDisplayName[alias.DisplayName] = alias.Naming;
            }

            // With nothing resolved, the alias-only map is returned but not cached, so the next
            // call probes again.
            if (isAnyNamingSchemeResolved)
                _namingSchemesByDisplayName = namingSchemesByDisplayName;

            return namingSchemesByDisplayName;
        }

        private static void RestoreCircuitNaming(ElectricalEquipment equipment, CircuitNaming naming, ElementId schemeId)
        {
            // Exceptions are ignored so a failed restore cannot throw out of the caller's finally
            // block.
            try
            {
                // Custom is restored through the saved scheme element id, and only when that id is
                // valid.
                if (naming == CircuitNaming.Custom)
                {
                    if (schemeId != null && schemeId != ElementId.InvalidElementId)
                        equipment.CircuitNamingSchemeId = schemeId;
                }
                else if (naming != (CircuitNaming)(-1))
                {
                    // Other captured types, except the -1 value, are reapplied directly.
                    equipment.SetCircuitNamingSchemeType(naming);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
