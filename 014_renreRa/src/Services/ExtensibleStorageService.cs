/*
 * Keeps per-element data in extensible storage as named string values through GetExtParameter,
 * SetExtParameter and DeleteExtParameter. Lists of related element ids are stored as
 * comma-separated integers under the name of a BuildingElementType. Every list read passes through
 * FilterOwnElementIds, so add and remove write back only the ids that survive that filter. A
 * room's build history is stored as versioned JSON, with steps mapped to and from DTOs and
 * configurations converted by ConfigurationDtoItemFactory.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using RenbeRia.Utils;
using renreRa.Enums;
using renreRa.Factories;
using renreRa.Models;
using renreRa.Models.DTOs;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Element = Autodesk.Revit.DB.Element;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace renreRa.Services
{
    /// <summary>
    /// Extension of elements in Autodesk document
    /// </summary>
    public static class ExtensibleStorageService
    {
        /// <summary>
        /// An id already in the list is not added twice. The list written back is the filtered one,
        /// so ids marked as belonging to another room are dropped from this element's storage by
        /// this call.
        /// </summary>
        public static void AddElementIdInExtStorage(this Element element, BuildingElementType elementType, ElementId elementId)
        {
            var existingIds = GetElementIdsInExtStorage(element, elementType);
            if (!existingIds.Contains(elementId)) existingIds.Add(elementId);
            SetElementIdList(element, elementType, existingIds);
        }

        public static void SetElementIdInExtStorage(this Element element, string parameterName, ElementId elementId)
        {
            var existingId = GetElementIdInExtStorage(element, parameterName);

            // Writes only when nothing readable is stored or the stored id differs.
            if (existingId == null || existingId != elementId)
            {
                SetElementId(element, parameterName, elementId);
            }
        }

        public static void SetStringValueInExtStorage(this Element element, string parameterName, string value)
        {
            var existingValue = element.GetExtParameter(parameterName);

            // Skips the write only when a non-empty stored value equals the new one.
            if (string.IsNullOrEmpty(existingValue) || existingValue != value)
            {
                element.SetExtParameter(parameterName, value);
            }
        }

        public static void SetFinishingBuildHistoryInExtStorage(this Room room,
            string parameterName,
            IEnumerable<FinishingBuildStepItem> buildSteps)
        {
            // A null step list stores a history with no steps; the version is written as 1 because
            // the reader rejects versions below 1.
            var history = new FinishingBuildHistoryDto
            {
                SchemaVersion = 1,
                Steps = (buildSteps ?? Enumerable.Empty<FinishingBuildStepItem>()).Select(ToDto).ToArray()
            };

            var json = JsonConvert.SerializeObject(history);
            room.SetExtParameter(parameterName, json);
        }

        public static List<FinishingBuildStepItem> GetFinishingBuildHistoryFromExtStorage(this Room room,
            string parameterName)
        {
            var json = room.GetExtParameter(parameterName);
            if (string.IsNullOrEmpty(json)) return new List<FinishingBuildStepItem>();
            // Malformed JSON makes JsonConvert throw rather than return an empty list.
            var history = JsonConvert.DeserializeObject<FinishingBuildHistoryDto>(json);
            if (history?.Steps == null || history.SchemaVersion < 1) return new List<FinishingBuildStepItem>();
            // Steps without a configuration or with a blank StepId are skipped.
            return history.Steps
                .Where(step => step.Configuration != null && !string.IsNullOrWhiteSpace(step.StepId))
                .Select(CreateFromDto)
                .ToList();
        }
        
        /// <summary>
        /// Storage is rewritten only when the id is in the filtered list. Otherwise it is left as
        /// it was, including any ids the filter removed.
        /// </summary>
        public static void RemoveElementId(this Element element, BuildingElementType elementType, ElementId elementId)
        {
            var existingIds = GetElementIdsInExtStorage(element, elementType);

            if (existingIds.Contains(elementId))
            {
                existingIds.Remove(elementId);
                SetElementIdList(element, elementType, existingIds);
            }
        }

        public static List<ElementId> GetElementIdsInExtStorage(this Element element, BuildingElementType elementType)
        {
            var value = element.GetExtParameter(elementType.ToString());
            if (string.IsNullOrEmpty(value))
            {
                return new List<ElementId>();
            }

            // Empty tokens and tokens that do not parse as int are skipped silently, so "12,,x,15"
            // yields ids 12 and 15.
            var ids = value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var elementIds = new List<ElementId>();

            foreach (var id in ids)
            {
                if (int.TryParse(id, out int intValue))
                {
                    elementIds.Add(new ElementId(intValue));
                }
            }

            return FilterOwnElementIds(element, elementIds);
        }
        
        /// <summary>
        /// Removes the whole stored list for this element type.
        /// </summary>
        public static void DeleteElementIdsInExtStorage(this Element element, BuildingElementType elementType)
        {
            element.DeleteExtParameter(elementType.ToString());
        }

        private static void SetElementIdList(Element element, BuildingElementType elementType, List<ElementId> elementIds)
        {
            // Ids are written as their IntegerValue, joined by commas with no spaces, which is the
            // format GetElementIdsInExtStorage reads back.
            string idList = string.Join(",", elementIds.Select(id => id.IntegerValue));
            element.SetExtParameter(elementType.ToString(), idList);
        }

        private static void SetElementId(Element element, string parameterName, ElementId elementId)
        {
            string idString = elementId.IntegerValue.ToString();
            element.SetExtParameter(parameterName, idString);
        }
        
        /// <summary>
        /// Returns null when nothing is stored or the text is not an integer.
        /// </summary>
        private static ElementId GetElementIdInExtStorage(this Element element, string parameterName)
        {
            var value = element.GetExtParameter(parameterName);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (int.TryParse(value, out int intValue))
            {
                return new ElementId(intValue);
            }

            return null;
        }

        /// <summary>
        /// Keeps an id when its element is not found in the document, or when that element has no
        /// stored ModPlus_renreRa_ParentRoomId, or when the stored id equals this element's Id. For
        /// example, of ids 10 and 11, where only 11 records parent room 7, both survive for room 7
        /// but only 10 survives for room 8.
        /// </summary>
        private static List<ElementId> FilterOwnElementIds(Element room, List<ElementId> elementIds)
        {
            if (!elementIds.Any()) return elementIds;

            var document = room.Document;
            var filtered = new List<ElementId>(elementIds.Count);
            foreach (var elementId in elementIds)
            {
                var element = document.GetElement(elementId);
                if (element == null)
                {
                    filtered.Add(elementId);
                    continue;
                }

                var parentRoomId = element.GetElementIdInExtStorage("ModPlus_renreRa_ParentRoomId");
                if (parentRoomId == null || parentRoomId == room.Id)
                {
                    filtered.Add(elementId);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Copies the step fields and converts the configuration through
        /// ConfigurationDtoItemFactory.
        /// </summary>
        private static FinishingBuildStepDto ToDto(FinishingBuildStepItem buildStep)
        {
            return new FinishingBuildStepDto
            {
                StepId = buildStep.StepId,
                BuildRunTicks = buildStep.BuildRunTicks,
                BuildOrder = buildStep.BuildOrder,
                Configuration = ConfigurationDtoItemFactory.ToDto(buildStep.Configuration)
            };
        }

        /// <summary>
        /// Reverse of ToDto; the configuration is rebuilt with an empty string as the factory's
        /// second argument.
        /// </summary>
        private static FinishingBuildStepItem CreateFromDto(FinishingBuildStepDto buildStep)
        {
            return new FinishingBuildStepItem
            {
                StepId = buildStep.StepId,
                BuildRunTicks = buildStep.BuildRunTicks,
                BuildOrder = buildStep.BuildOrder,
                Configuration = ConfigurationDtoItemFactory.CreateFromDto(buildStep.Configuration, "")
            };
        }
    }
}
