/*
 * Writes text from rooms into the finishing elements they store. TransferDataByRules inverts the
 * room-to-element lists in extensible storage into an element-to-rooms map for the given element
 * types. It then applies every valid rule to each element, reading the rule's source parameter
 * from all rooms of that element. Missing, read-only or non-text target parameters are reported as
 * errors against the element id, and that element is skipped for that rule.
 */
namespace renreRa.Services
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Models;

    /// <summary>Transfer data to elements from rooms: rules</summary>
    public partial class DataTransferService
    {
        /// <summary>
        /// Записывает в параметр "в" каждого элемента отделки значения параметра "из" всех помещений, которым элемент
        /// принадлежит: через запятую по порядку, а с генерацией диапазонов - сворачивая подряд идущие номера
        /// </summary>
        private static void TransferDataByRules(
            bool isVisible,
            string groupName,
            ObservableCollection<ParameterCopyRule> rules,
            Dictionary<ElementId, Room> rooms,
            BuildingElementType[] elementTypes,
            Document document,
            ResultService resultService)
        {
            // A hidden group transfers nothing.
            if (!isVisible)
                return;

            // элемент -> помещения, в которых он хранится
            var roomsByElement = new Dictionary<ElementId, List<Room>>();
            foreach (var room in rooms.Values)
            {
                // Distinct stops a room that lists an element under several types from being added
                // twice. An element listed by two rooms gets both, in the dictionary's room order.
                foreach (var elementId in elementTypes.SelectMany(room.GetElementIdsInExtStorage).Distinct())
                {
                    if (!roomsByElement.TryGetValue(elementId, out var elementRooms))
                        roomsByElement[elementId] = elementRooms = new List<Room>();
                    elementRooms.Add(room);
                }
            }

            foreach (var rule in rules.Where(r => r.Valid))
            {
                foreach (var pair in roomsByElement)
                {
                    // Elements deleted since the ids were stored are skipped silently.
                    var element = document.GetElement(pair.Key);
                    if (element == null)
                        continue;
                    var toParameter = element.LookupParameter(rule.To);
                    if (toParameter == null)
                    {
                        resultService.Add($"{groupName}: {string.Format(Language.GetItem("msg9"), rule.To)}", element.Id.ToString(), ResultItemType.Error);
                        continue;
                    }

                    // значения нескольких помещений записываются текстом
                    if (toParameter.IsReadOnly || toParameter.StorageType != StorageType.String)
                    {
                        resultService.Add(
                            $"{groupName}: {string.Format(Language.GetItem("msg10"), rule.From, rule.To)}: {Language.GetItem("msg11")}",
                            element.Id.ToString(),
                            ResultItemType.Error);
                        continue;
                    }

                    // Rooms without the source parameter are left out. The remaining values are
                    // joined with ", " in sorted order, or collapsed into ranges when
                    // GenerateRange is set, and the result is written as text.
                    var values = pair.Value
                        .Select(r => r.LookupParameter(rule.From))
                        .Where(p => p != null)
                        .Select(GetParameterValueAsString);
                    var value = rule.GenerateRange ? GenerateRangeValue(values) : string.Join(", ", GetSortedValues(values));
                    toParameter.Set(value);
                }
            }
        }
    }
}
