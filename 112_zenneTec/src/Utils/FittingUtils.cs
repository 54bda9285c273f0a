/*
 * Classifies MEP family instances as tap, tee or unknown junctions and collects their end
 * connectors. The part type comes from the mechanical fitting when there is one, otherwise from an
 * instance parameter, then from a family parameter. `GetJunctionKind` first checks the tap part
 * types. If that does not settle it, it looks at the connectors: a link to a curve-type connector
 * means a tap, and three end connectors with a collinear main pair mean a tee.
 * `TrySplitConnectors` is also used alone to get the main pair and the branch. The symbol checks
 * read only the family parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using zenneTec.Enums;

namespace zenneTec.Utils
{
    /// <summary>
    /// Утилиты для классификации fitting-ов и подбора их коннекторов
    /// </summary>
    public static class FittingUtils
    {
        /// <summary>
        /// Параметр экземпляра, хранящий part type
        /// </summary>
        private const BuiltInParameter InstancePartTypeParameter = (BuiltInParameter)(-1115958);

        /// <summary>
        /// Параметр семейства, хранящий part type
        /// </summary>
        private const BuiltInParameter FamilyPartTypeParameter = (BuiltInParameter)(-1114206);

        /// <summary>
        /// Family part types of supported tap fittings
        /// </summary>
        private static readonly HashSet<PartType> TapPartTypes = new()
        {
            PartType.TapAdjustable,
            PartType.TapPerpendicular,
            PartType.SpudPerpendicular,
            PartType.SpudAdjustable
        };

        /// <summary>
        /// Возвращает part type fitting-а
        /// </summary>
        public static PartType GetPartType(this FamilyInstance familyInstance)
        {
            // A mechanical fitting carries its part type directly, so the parameters are read only
            // for other MEP models.
            if (familyInstance.MEPModel is MechanicalFitting fitting)
                return fitting.PartType;

            // Falls back to the instance parameter, but only when it stores an integer that can be
            // cast to `PartType`.
            var partTypeParam = familyInstance.get_Parameter(InstancePartTypeParameter);
            if (partTypeParam != null && partTypeParam.StorageType == StorageType.Integer)
                return (PartType)partTypeParam.AsInteger();

            // The last fallback is the family parameter. A missing symbol, family or parameter
            // gives `Undefined`.
            var familyPartTypeParam = familyInstance.Symbol?.Family?.get_Parameter(FamilyPartTypeParameter);
            return familyPartTypeParam != null && familyPartTypeParam.StorageType == StorageType.Integer
                ? (PartType)familyPartTypeParam.AsInteger()
                : PartType.Undefined;
        }

        /// <summary>
        /// Возвращает вид сменяемого fitting-а
        /// </summary>
        public static JunctionKind GetJunctionKind(this FamilyInstance familyInstance)
        {
            // Without a connector manager there are no connectors to judge by, so the kind is
            // `Unknown`.
            if (familyInstance.MEPModel?.ConnectorManager == null)
                return JunctionKind.Unknown;

            // A tap part type settles the kind without looking at the connectors.
            return TapPartTypes.Contains(familyInstance.GetPartType())
                ? JunctionKind.Tap
                : familyInstance.GetJunctionKindByConnectors();
        }

        /// <summary>
        /// Разделяет end-коннекторы fitting-а на две главные ветви и одну боковую ветвь
        /// </summary>
        public static bool TrySplitConnectors(
            this List<Connector> connectors,
            out List<Connector> mainConnectors,
            out Connector branchConnector)
        {
            // The outputs are reset first, so on `false` callers always get null.
            mainConnectors = null;
            branchConnector = null;

            // Only a three-way junction can be split into a main pair and a branch.
            if (connectors.Count != 3)
                return false;

            // The loops check each unordered pair once: (0,1), (0,2) and (1,2).
            for (var index = 0; index < connectors.Count; index++)
            {
                for (var otherIndex = index + 1; otherIndex < connectors.Count; otherIndex++)
                {
                    var first = connectors[index];
                    var second = connectors[otherIndex];

                    // The Z axes must be parallel, in either direction, since `IsCollinearTo`
                    // ignores orientation.
                    if (!first.CoordinateSystem.BasisZ.IsCollinearTo(second.CoordinateSystem.BasisZ))
                        continue;

                    // The offset between the origins must also lie along that axis, so the two
                    // connectors are on one line and not just parallel. For example, origins
                    // (0,0,0) and (2,0,0) with Z along X form the main pair. When two origins
                    // coincide, the zero offset fails this test.
                    if ((second.Origin - first.Origin).IsCollinearTo(first.CoordinateSystem.BasisZ))
                    {
                        mainConnectors = new List<Connector> { first, second };
                        // The branch is the one connector whose Id matches neither main connector.
                        branchConnector = connectors.First(c => c.Id != first.Id && c.Id != second.Id);
                        return true;
                    }
                }
            }

            // No pair lies on a shared axis, so the fitting cannot be split.
            return false;
        }

        /// <summary>
        /// Проверяет, является ли family symbol врезкой
        /// </summary>
        public static bool IsTapSymbol(this FamilySymbol familySymbol)
        {
            return TapPartTypes.Contains(GetSymbolPartType(familySymbol));
        }

        /// <summary>
        /// Проверяет, является ли family symbol тройником
        /// </summary>
        public static bool IsTeeSymbol(this FamilySymbol familySymbol)
        {
            return GetSymbolPartType(familySymbol) == PartType.Tee;
        }

        private static PartType GetSymbolPartType(FamilySymbol familySymbol)
        {
            // Reads only the family-level parameter. Anything that is not an integer gives
            // `Undefined`.
            var partTypeParam = familySymbol.Family.get_Parameter(FamilyPartTypeParameter);
            return partTypeParam is { StorageType: StorageType.Integer } ? (PartType)partTypeParam.AsInteger() : PartType.Undefined;
        }

        /// <summary>
        /// Returns end connectors of a fitting
        /// </summary>
        public static List<Connector> GetEndConnectors(this FamilyInstance familyInstance)
        {
            // Returns null when the instance has no MEP model. When only the connector manager is
            // missing, the result is an empty list.
            return familyInstance.MEPModel?.ConnectorManager.GetEndConnectors();
        }

        /// <summary>
        /// Возвращает конечные коннекторы MEP-кривой
        /// </summary>
        public static List<Connector> GetEndConnectors(this MEPCurve mepCurve) => mepCurve.ConnectorManager.GetEndConnectors();

        private static List<Connector> GetEndConnectors(this ConnectorManager connectorManager)
        {
            // `ConnectorType` is a bit mask, so the End bit is tested instead of comparing for
            // equality.
            return connectorManager == null
                ? new List<Connector>()
                : connectorManager.Connectors.OfType<Connector>()
                    .Where(c => (c.ConnectorType & ConnectorType.End) == ConnectorType.End)
                    .ToList();
        }

        private static JunctionKind GetJunctionKindByConnectors(this FamilyInstance familyInstance)
        {
            // Takes all connectors, not just end ones, so that links made through any of them are
            // checked.
            var connectors = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToList();
            // A curve-type connector is found where a fitting sits along a duct or pipe rather
            // than at its end. Any such link marks the instance as a tap.
            var hasConnectedTapConnector = connectors.SelectMany(c => c.AllRefs.OfType<Connector>())
                .Any(c => (c.ConnectorType & ConnectorType.Curve) == ConnectorType.Curve);

            if (hasConnectedTapConnector)
                return JunctionKind.Tap;

            // Only end connectors take part in the tee test. The tee is accepted only when exactly
            // three of them split into a main pair and a branch.
            var endConnectors = connectors.Where(c => (c.ConnectorType & ConnectorType.End) == ConnectorType.End).ToList();
            return TrySplitConnectors(endConnectors, out _, out _)
                ? JunctionKind.Tee
                : JunctionKind.Unknown;
        }
    }
}
