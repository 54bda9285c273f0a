/*
 * Resets element types in an open Revit document to the values a fresh project holds. It also
 * moves elements, and ElementId parameters that point at chosen types, over to one default type.
 * GetDefaultElementTypeByGroup picks the document's default type for a key, then ResetToDefault
 * opens a temporary imperial project, finds the matching type there through
 * GetDefaultTypeFromTemplate and copies its name and writable parameters with
 * SetDefaultParameters. The two Reassign methods work only inside the document of the given
 * default type and return the ids they changed. Revit accepts all these writes only inside a
 * transaction, and none of these methods opens one.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using miveNix.Extensions;
using miveNix.WipeOptions;

namespace miveNix.Services
{
    public static class DefaultTypeManager
    {
        /// <summary>
        /// Get the element type corresponding to the given key and synchronize
        /// its parameters with the default values of a new Revit project.
        /// </summary>
        /// <param name="document">Revit environment document</param>
        /// <param name="elementTypeKey">Element type key</param>
        /// <returns>Synchronized element type or <c>null</c> if the operation could not be performed</returns>
        public static ElementType GetDefaultElementTypeByGroup(Document document, ElementTypeKey elementTypeKey)
        {
            // Null input yields null rather than an exception, so callers must check the result.
            if (document is null || elementTypeKey is null)
                return null;

            // A key flagged IsSpecial is looked up by SpecialTypeGroup and any other key by
            // ElementTypeGroup; GetDefaultTypeFromTemplate repeats the same choice so both
            // documents are queried alike.
            var type = elementTypeKey.IsSpecial
                ? document.GetDefaultElementType(elementTypeKey.SpecialTypeGroup)
                : document.GetDefaultElementType(elementTypeKey.ElementTypeGroup);

            // If the document has no default type for this group, nothing is changed and null is
            // returned.
            if (type is null)
                return null;

            // The type is returned even when the reset fails, because ResetToDefault absorbs every
            // exception; a non-null result does not prove the parameters were synchronized.
            ResetToDefault(type, elementTypeKey);
            return type;
        }

        /// <summary>
        /// Builds a reference project, reads the matching default type from it and copies that
        /// type's values onto elementType.
        /// </summary>
        private static void ResetToDefault(ElementType elementType, ElementTypeKey elementTypeKey)
        {
            if (elementType is null || elementTypeKey is null)
                return;

            Document doc = null;
            try
            {
                // The new project with imperial units is the source of default values; any
                // exception here or during the copy is absorbed by the catch below.
                doc = ModPlus.UiApplication.Application.NewProjectDocument(UnitSystem.Imperial);

                var defaultType = GetDefaultTypeFromTemplate(doc, elementTypeKey);
                if (defaultType is null)
                    return;
                SetDefaultParameters(elementType, defaultType);
            }
            catch
            {
                // A failure ends the reset without reporting it; parameters set before the failure
                // keep their new values.
                return;
            }
            finally
            {
                // The finally block also runs after the early return for a missing default type,
                // so the reference project is closed on every path without saving; IsValidObject
                // keeps Close from running on a released document.
                if (doc != null && doc.IsValidObject)
                    doc.Close(false);
            }
        }

        /// <summary>
        /// Same lookup as GetDefaultElementTypeByGroup, but against the reference project.
        /// </summary>
        private static ElementType GetDefaultTypeFromTemplate(Document defaultDocument, ElementTypeKey elementTypeKey)
        {
            if (defaultDocument is null || elementTypeKey is null)
                return null;
            
            return elementTypeKey.IsSpecial
                ? defaultDocument.GetDefaultElementType(elementTypeKey.SpecialTypeGroup)
                : defaultDocument.GetDefaultElementType(elementTypeKey.ElementTypeGroup);
        }
        
        /// <summary>
        /// Copy parameters from the default type to the target element type
        /// to synchronize them with the default Revit project values (readonly parameters are skipped)
        /// </summary>
        /// <param name="targetType">Target element type</param>
        /// <param name="defaultType">Element type from the default Revit project</param>
        private static void SetDefaultParameters(this ElementType targetType, ElementType defaultType)
        {
            if (targetType is null || defaultType is null)
                return;
            // The name is copied first; if setting it throws, no parameter is copied.
            targetType.Name = defaultType.Name;

            IList<Parameter> defaultParameters = defaultType.GetOrderedParameters();
            // Target parameters are indexed by Id so each default parameter finds its counterpart
            // in one lookup; ToDictionary throws if two target parameters share an Id.
            var targetParameters = targetType.GetOrderedParameters().ToDictionary(
                parameter => parameter.Id);

            foreach (var parameter in defaultParameters)
            {
                // Parameters that exist only on the reference type are skipped.
                if (!targetParameters.TryGetValue(parameter.Id, out var targetParameter))
                    continue;
                if (targetParameter.IsReadOnly)
                {
                    // Not changed readonly parameters
                    continue;
                }

                // The target's StorageType chooses the getter used on the reference parameter;
                // StorageType.None matches no case and leaves the parameter unchanged.
                switch (targetParameter.StorageType)
                {
                    case StorageType.String:
                        targetParameter.Set(parameter.AsString());
                        break;
                    case StorageType.Integer:
                        targetParameter.Set(parameter.AsInteger());
                        break;
                    case StorageType.Double:
                        targetParameter.Set(parameter.AsDouble());
                        break;
                    case StorageType.ElementId:
                        // Element ids belong to their own document, so the reference value is not
                        // read here: the target's current id goes through GetDefaultElementId in
                        // the target document and is replaced only when a valid id comes back.
                        var correctId = targetType.Document.GetDefaultElementId(targetParameter.AsElementId());
                        if (correctId != ElementId.InvalidElementId)
                            targetParameter.Set(correctId);
                        break;
                }
            }
        }

        /// <summary>
        /// Reassign element type of the categories types to the corresponding <paramref name="defaultType"/>
        /// </summary>
        /// <param name="typesToReassign">ElementTypeId for reassigning</param>
        /// <param name="defaultType">Default (standard) element type instance</param>
        /// <returns>Collection with ElementId of those elements which type was reassigned successfully</returns>
        public static ICollection<ElementId> ReassignElementsToDefaultType(
            HashSet<ElementId> typesToReassign, ElementType defaultType)
        {
            // The result lists changed instances, not types, and is empty for null or empty input.
            var changed = new List<ElementId>();
            if (typesToReassign is null || typesToReassign.Count == 0 || defaultType is null)
                return changed;
            var doc = defaultType.Document;
            if (doc is null)
                return changed;

            // All non-type elements are scanned; elements already on the default type are
            // excluded, so the result holds only real changes.
            var collector = new FilteredElementCollector(doc);
            var instancesList =
                collector
                    .WhereElementIsNotElementType()
                    .Where(element => element.GetTypeId() != defaultType.Id && typesToReassign.Contains(element.GetTypeId())).ToList();
            if (instancesList.Count == 0)
                return changed;
            foreach (var element in instancesList)
            {
                try
                {
                    // If ChangeTypeId throws, that element is skipped and stays on its old type.
                    element.ChangeTypeId(defaultType.Id);
                }
                catch
                {
                    continue;
                }

                // The type is read back after the change, so an element is listed only if it is
                // still valid and now uses the default type.
                if (element.IsValidObject && element.GetTypeId() == defaultType.Id)
                    changed.Add(element.Id);
            }

            return changed;
        }

        /// <summary>
        /// Reassign <see cref="ElementId"/> parameters to correct value for
        /// elements and types in a <see cref="Document"/> of <paramref name="defaultType"/>
        /// </summary>
        /// <param name="typesToReassign">ElementTypeIds for reassigning</param>
        /// <param name="defaultType">Default (standard) element type instance</param>
        /// <returns>Collection of unique ElementIds of reassign parameters</returns>
        public static ICollection<ElementId> ReassignParametersToDefaultValue(
            ISet<ElementId> typesToReassign, ElementType defaultType)
        {
            // Holds parameter ids, not element ids, so a parameter changed on several types is
            // listed once.
            var reassignedIds = new HashSet<ElementId>();

            if (typesToReassign is null || typesToReassign.Count == 0 || defaultType is null)
            {
                return reassignedIds;
            }

            var doc = defaultType.Document;
            if (doc is null)
            {
                return reassignedIds;
            }

            var collector = new FilteredElementCollector(doc);
            // Only element types are scanned; instances are not visited.
            var typesList = collector.WhereElementIsElementType().ToList();
            if (typesList.Count == 0)
                return reassignedIds;

            foreach (var t in typesList)
            {
                // A type in which no parameter held one of the listed ids is skipped.
                var success = TryReassignElementIdParameters(t, typesToReassign, defaultType.Id, reassignedIds);
                if (!success)
                    continue;

                // On the second pass the matching parameters already hold defaultType.Id, so they
                // are set again only if that id is itself in typesToReassign.
                TryReassignElementIdParameters(t, typesToReassign, defaultType.Id, reassignedIds);
            }

            return reassignedIds;
        }

        /// <summary>
        /// Points every writable ElementId parameter of element whose value is in typesToReplace at
        /// replacementId and records each changed parameter's Id in reassignedParameterIds. Returns
        /// true if at least one Set succeeded.
        /// </summary>
        private static bool TryReassignElementIdParameters(
            Element element, ISet<ElementId> typesToReplace, ElementId replacementId,
            HashSet<ElementId> reassignedParameterIds)
        {
            bool hasModified = false;

            foreach (Parameter eltParam in element.Parameters)
            {
                // Null, read-only, non-id, empty and invalid-id parameters are filtered out before
                // the set lookup.
                if (eltParam is null)
                    continue;
                if (eltParam.IsReadOnly)
                    continue;
                if (eltParam.StorageType != StorageType.ElementId)
                    continue;
                if (!eltParam.HasValue)
                    continue;

                var paramId = eltParam.AsElementId();
                if (paramId == ElementId.InvalidElementId)
                    continue;

                if (!typesToReplace.Contains(paramId))
                    continue;
                // A Set that throws is ignored so the remaining parameters are still processed;
                // only a Set that returns true counts as a change.
                try
                {
                    if (eltParam.Set(replacementId))
                    {
                        hasModified = true;
                        reassignedParameterIds.Add(eltParam.Id);
                    }
                }
                catch
                {
                }
            }

            return hasModified;
        }
    }
}
