/*
 * Writes values into the floors, ceilings, walls and baseboards linked to rooms, either by copying
 * a room parameter into an element parameter or by writing a fixed configured value.
 * UpdateParameters is the entry point: for each condition it picks the matching rooms, reads the
 * element ids kept in each room's extensible storage, and filters them by the configured types.
 * For each element it runs CopyParameterValues and then SetParameterValues inside that element's
 * own transaction, all within one transaction group. Per-rule problems are caught and collected in
 * the shared ResultService, which is shown once the group has been assimilated. Element-id targets
 * go through CopyKeyByName, which resolves a key schedule row by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using renreRa.Enums;
using renreRa.Models;
using renreRa.Services;
using Element = Autodesk.Revit.DB.Element;
using View = Autodesk.Revit.DB.View;

namespace renreRa.Helpers
{
    /// <summary>
    /// Copy parameter values helper
    /// </summary>
    public static class CopyParameterValueHelper
    {
        /// <summary>
        /// Copy parameter values
        /// </summary>
        /// <param name="room">Room instance</param>
        /// <param name="element">Element to change parameters values</param>
        /// <param name="parameterCopyRules">Parameter copy rules items</param>
        /// <param name="resultService">Result service</param>
        public static void CopyParameterValues(
            Room room,
            Element element, 
            IEnumerable<ParameterCopyRule> parameterCopyRules,
            ResultService resultService)
        {
            // Only rules whose Valid flag is true are applied. Each rule is handled on its own, so
            // a failure on one rule is reported and the loop continues with the next.
            foreach (var rule in parameterCopyRules.Where(r => r.Valid))
            {
                // The source is read from the room by the rule's From name. A null result means
                // the room has no parameter of that name.
                var fromParameter = room.LookupParameter(rule.From);
                if (fromParameter == null)
                {
                    // The missing source parameter is reported against the room's id. The message
                    // is msg9 formatted with the parameter name.
                    resultService.Add(
                        string.Format(Language.GetItem("msg9"), rule.From), 
                        room.Id.ToString(), 
                        ResultItemType.Error);
                    continue;
                }

                // The target is looked up on the finishing element by the rule's To name, and a
                // missing one is reported against the element's id.
                var toParameter = element.LookupParameter(rule.To);
                if (toParameter == null)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("msg9"), rule.To),
                        element.Id.ToString(),
                        ResultItemType.Error);
                    continue;
                }

                try
                {
                    // Element-id targets are checked before the source type, so every key-style
                    // target goes through the key schedule lookup whatever the source holds.
                    // CopyKeyByName reports its own errors, so continue skips the generic setted
                    // check below.
                    if (toParameter.StorageType == StorageType.ElementId)
                    {
                        // copy key param by name
                        CopyKeyByName(room, element, fromParameter, toParameter, rule, resultService);
                        continue;
                    }

                    // setted stays false for any storage pair not handled below, for example a
                    // source or target with StorageType.None, and that pair ends in the not-copied
                    // error.
                    var setted = false;
                    switch (fromParameter.StorageType)
                    {
                        case StorageType.String:
                            {
                                switch (toParameter.StorageType)
                                {
                                    case StorageType.String:
                                        setted = toParameter.Set(fromParameter.AsString());
                                        break;
                                    case StorageType.Integer:
                                        // The text is parsed with int.TryParse under the current
                                        // culture. For example "12" gives 12, while "12.5" or an
                                        // empty string fails, leaves setted false and is reported.
                                        if (int.TryParse(fromParameter.AsString(), out var intValueString))
                                            setted = toParameter.Set(intValueString);
                                        break;
                                    case StorageType.Double:
                                        // The number is formatted with the current culture and
                                        // passed to SetValueString, so Revit reads it in the
                                        // display units shown in its UI rather than in internal
                                        // units.
                                        if (fromParameter.TryGetNumericValue(out double doubleValueString))
                                            setted = toParameter.SetValueString(doubleValueString.ToString(CultureInfo.CurrentCulture));
                                        break;
                                }

                                break;
                            }

                        case StorageType.Integer:
                            {
                                switch (toParameter.StorageType)
                                {
                                    case StorageType.Integer:
                                        // An integer source is written as it is into an integer
                                        // target.
                                        setted = toParameter.Set(fromParameter.AsInteger());
                                        break;
                                    case StorageType.Double:
                                        // The integer is cast to double and set in Revit internal
                                        // units, so 3 becomes 3.0 internal units, not 3 display
                                        // units.
                                        setted = toParameter.Set((double)fromParameter.AsInteger());
                                        break;
                                    case StorageType.String:
                                        // An integer target is turned into plain decimal text, so
                                        // 3 becomes "3".
                                        setted = toParameter.Set(fromParameter.AsInteger().ToString());
                                        break;
                                }

                                break;
                            }

                        // If the numeric value cannot be read, continue moves to the next rule
                        // without adding any error message, unlike the other failure paths.
                        case StorageType.Double:
                            {
                                // ReSharper disable once UseNegatedPatternMatching
                                if (!fromParameter.TryGetNumericValue(out var doubleValue))
                                    continue;
                                switch (toParameter.StorageType)
                                {
                                    case StorageType.Integer:
                                        // The cast truncates toward zero on the internal-unit
                                        // value, so 2.9 becomes 2 and -2.9 becomes -2.
                                        setted = toParameter.Set((int)doubleValue);
                                        break;
                                    case StorageType.Double:
                                        // A double-to-double copy keeps the internal-unit value
                                        // unchanged.
                                        setted = toParameter.Set(doubleValue);
                                        break;
                                }

                                // A string target gets AsValueString, the formatted text as Revit
                                // displays it (with units), rather than the raw internal number.
                                if (toParameter.StorageType == StorageType.String)
                                    setted = toParameter.Set(fromParameter.AsValueString());
                                break;
                            }

                        case StorageType.ElementId:
                            {
                                // An element-id source can only go to a string target. It writes
                                // the referenced element's name, or an empty string when the id
                                // does not resolve.
                                if (toParameter.StorageType == StorageType.String)
                                    setted =
                                        toParameter.Set(
                                            GetElementName(room.Document, fromParameter.AsElementId()));
                                break;
                            }
                    }

                    // This covers both a Set call that returned false and an unhandled storage
                    // pair.
                    if (!setted)
                        AddNotCopiedError(rule, resultService);
                }
                catch (Exception ex)
                {
                    // The exception message follows the msg10 text. No element id is attached to
                    // this result.
                    resultService.Add($"{string.Format(Language.GetItem("msg10"), rule.From, rule.To)}: {ex.Message}", ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Set parameter values
        /// </summary>
        /// <param name="element">Element for parameters writing</param>
        /// <param name="parameterValueRules">Parameter value rule items</param>
        /// <param name="resultService">Result service</param>
        public static void SetParameterValues(
            Element element, 
            IEnumerable<ParameterValueRule> parameterValueRules, 
            ResultService resultService)
        {
            // Only valid value rules are applied, each on its own, with errors recorded instead of
            // stopping the loop.
            foreach (var rule in parameterValueRules.Where(r => r.Valid))
            {
                // A missing target parameter is reported against the element's id, and the rule is
                // skipped.
                var parameter = element.LookupParameter(rule.ParameterName);
                if (parameter == null)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("msg9"), rule.ParameterName), 
                        element.Id.ToString(), 
                        ResultItemType.Error);
                    continue;
                }

                // A null value becomes an empty string. A string parameter is then cleared, while
                // an integer or double parameter fails to parse and is reported.
                var value = rule.Value ?? string.Empty;
                try
                {
                    // Short-circuit chain in which only the branch matching the parameter's
                    // storage type can pass, and within it the parse must succeed before Set runs.
                    // Integers use the invariant culture, so "42" becomes 42, while "42.0" fails.
                    // Parameters stored as ElementId or None fall through to false.
                    var isOk =
                        parameter.StorageType == StorageType.String &&
                        parameter.Set(value) ||
                        parameter.StorageType == StorageType.Integer &&
                        int.TryParse(
                            value,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out var intValue) &&
                        parameter.Set(intValue) ||
                        parameter.StorageType == StorageType.Double &&
                        value.TryToDouble(out var doubleValue) &&
                        // Convert to internal units if need
                        parameter.Set(doubleValue.ToInternal(parameter));
                    // isOk is false both when parsing fails and when Set returns false. Both cases
                    // produce the same msg39 message without a reason.
                    if (!isOk)
                        AddNotSetError(element, rule, resultService);
                }
                catch (Exception exception)
                {
                    // An exception adds its message as the reason after the base text.
                    AddNotSetError(element, rule, resultService, exception.Message);
                }
            }
        }

        /// <summary>
        /// Update parameters
        /// </summary>
        /// <param name="allRooms">All project rooms</param>
        /// <param name="configurationItem">Selected configuration item</param>
        /// <param name="resultService">Result service</param>
        public static void UpdateParameters(IList<Room> allRooms, ConfigurationItem configurationItem, ResultService resultService)
        {
            SafeExecute.Execute(() =>
            {
                // The document comes from the active UI document. Type lookups and element ids are
                // resolved against it, while room values are read through each room's own
                // Document.
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                // One DataCache instance is created per run and shared by the type lookups of
                // every condition.
                var dataCache = new DataCache();
                // The group holds all per-element transactions. Assimilate below merges them into
                // one undo entry named after the plugin. A started group that is disposed without
                // finishing is rolled back by Revit.
                using (var tg = new TransactionGroup(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
                {
                    // The group must be started before any inner transaction is started.
                    tg.Start();
                    foreach (var conditionItem in configurationItem.Conditions)
                    {
                        // A condition with no copy rules and no value rules for all four
                        // categories is skipped before its room filter runs. It therefore never
                        // produces the "no rooms" message.
                        if (!conditionItem.FloorTypeParameterCopyRules.Any() &&
                            !conditionItem.CeilingTypeParameterCopyRules.Any() &&
                            !conditionItem.WallTypeParameterCopyRules.Any() &&
                            !conditionItem.BaseboardTypeParameterCopyRules.Any() &&
                            !conditionItem.FloorTypeParameterValueRules.Any() &&
                            !conditionItem.CeilingTypeParameterValueRules.Any() &&
                            !conditionItem.WallTypeParameterValueRules.Any() &&
                            !conditionItem.BaseboardTypeParameterValueRules.Any())
                            continue;

                        var floorCopyParameterRules = conditionItem.FloorTypeParameterCopyRules;
                        var ceilingCopyParameterRules = conditionItem.CeilingTypeParameterCopyRules;
                        var wallCopyParameterRules = conditionItem.WallTypeParameterCopyRules;
                        var baseboardCopyParameterRules = conditionItem.BaseboardTypeParameterCopyRules;

                        var floorSetParameterRules = conditionItem.FloorTypeParameterValueRules;
                        var ceilingSetParameterRules = conditionItem.CeilingTypeParameterValueRules;
                        var wallSetParameterRules = conditionItem.WallTypeParameterValueRules;
                        var baseboardSetParameterRules = conditionItem.BaseboardTypeParameterValueRules;

                        // With no equality parameters every room is used as passed in. Otherwise a
                        // new list holds only the rooms the filter matches.
                        var rooms = conditionItem.RoomFilter.EqualityParameters.Any()
                            ? allRooms.Where(r => conditionItem.RoomFilter.IsMatch(r)).ToList()
                            : allRooms;
                        // When no room matches, an item of type None is added and the whole
                        // condition is skipped.
                        if (!rooms.Any())
                        {
                            resultService.Add(
                                string.Format(
                                    string.Format(
                                        Language.GetItem("msg2"), 
                                        conditionItem.RoomFilter.EqualityParametersString), 
                                    ResultItemType.Deffect), 
                                ResultItemType.None);
                            continue;
                        }

                        // Type names are resolved to type ids through the cache. GetTypeIds drops
                        // names that resolve to null, so an unknown type name simply matches no
                        // element.
                        var floorTypeIds = GetTypeIds(
                            conditionItem.FloorTypeItems.Select(
                                f => dataCache.GetFloorType(doc, f.FloorTypeName)));
                        var ceilingTypeItems = GetTypeIds(
                            conditionItem.CeilingTypeItems.Select(
                                c => dataCache.GetCeilingType(doc, c.CeilingTypeName)));
                        // Wall types come from every part of every wall base item, flattened into
                        // one id list.
                        var wallTypeItems = GetTypeIds(
                            conditionItem.WallTypeBaseItems.SelectMany(w => w.AllParts).Select(
                                p => dataCache.GetWallType(doc, p.FinishingTypeNameItem)));
                        // The baseboard type id is kept only when the baseboard section is
                        // visible. A null id here makes the automatic baseboard loop skip every
                        // element.
                        var baseboardTypeItem = conditionItem.BaseboardGroupBoxVisible
                            ? dataCache.GetWallType(doc, conditionItem.SelectedBaseboard.BaseboardTypeName)?.Id
                            : null;

                        foreach (var room in rooms)
                        {
                            // Automatic floors are gathered from three storage kinds (Floor,
                            // FloorUnderWalls and FloorAboveWalls) and concatenated into one
                            // sequence.
                            var floorElements =
                                ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Floor)
                                    .Concat(
                                        ExtensibleStorageService.GetElementIdsInExtStorage(
                                            room,
                                            BuildingElementType.FloorUnderWalls))
                                    .Concat(
                                        ExtensibleStorageService.GetElementIdsInExtStorage(
                                            room,
                                            BuildingElementType.FloorAboveWalls));

                            // Manual elements are read into separate lists because they bypass the
                            // type filter applied to automatic elements below.
                            var floorElementsManual =
                                ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.FloorManual);

                            var ceilingElements =
                                ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Ceiling);

                            var ceilingElementsManual =
                                ExtensibleStorageService.GetElementIdsInExtStorage(
                                    room,
                                    BuildingElementType.CeilingManual);

                            var wallElements =
                                ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Wall);

                            var wallElementsManual =
                                ExtensibleStorageService.GetElementIdsInExtStorage(
                                    room,
                                    BuildingElementType.WallManual);

                            var baseboardElements =
                                ExtensibleStorageService.GetElementIdsInExtStorage(
                                    room,
                                    BuildingElementType.Baseboard);

                            var baseboardElementsManual =
                                ExtensibleStorageService.GetElementIdsInExtStorage(
                                    room,
                                    BuildingElementType.BaseboardManual);

                            // A category is processed only when its group box flag is on.
                            // Automatic elements must resolve to the expected class and have a
                            // type in the condition's list, and ids that no longer resolve fail
                            // the is-check and are skipped.
                            if (conditionItem.FloorGroupBoxVisible)
                            {
                                foreach (var elementId in floorElements)
                                {
                                    if (!(doc.GetElement(elementId) is Floor floor) ||
                                        !floorTypeIds.Contains(floor.GetTypeId()))
                                        continue;
                                    // Each element gets its own transaction, with copy rules run
                                    // before value rules. A value rule writing the same parameter
                                    // as a copy rule therefore wins. The transaction commits even
                                    // when some rules reported errors.
                                    using (var t = new Transaction(doc, "Update parameters floor"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, floor, floorCopyParameterRules, resultService);
                                        SetParameterValues(floor, floorSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }

                                // Manual floors only need to resolve to a Floor. Their type is not
                                // compared with the condition's floor types.
                                foreach (var elementId in floorElementsManual)
                                {
                                    if (!(doc.GetElement(elementId) is Floor floor))
                                        continue;
                                    using (var t = new Transaction(doc, "Update parameters floor"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, floor, floorCopyParameterRules, resultService);
                                        SetParameterValues(floor, floorSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }
                            }

                            // Ceilings follow the same automatic and manual pattern, with their
                            // type checked against the ceiling type ids.
                            if (conditionItem.CeilingGroupBoxVisible)
                            {
                                foreach (var elementId in ceilingElements)
                                {
                                    if (!(doc.GetElement(elementId) is Ceiling ceiling) ||
                                        !ceilingTypeItems.Contains(ceiling.GetTypeId()))
                                        continue;
                                    using (var t = new Transaction(doc, "Update parameters ceiling"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, ceiling, ceilingCopyParameterRules, resultService);
                                        SetParameterValues(ceiling, ceilingSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }

                                foreach (var elementId in ceilingElementsManual)
                                {
                                    if (!(doc.GetElement(elementId) is Ceiling ceiling))
                                        continue;
                                    using (var t = new Transaction(doc, "Update parameters ceiling"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, ceiling, ceilingCopyParameterRules, resultService);
                                        SetParameterValues(ceiling, ceilingSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }
                            }

                            // Walls follow the same pattern, with their type checked against the
                            // ids from every wall finishing part.
                            if (conditionItem.WallGroupBoxVisible)
                            {
                                foreach (var elementId in wallElements)
                                {
                                    if (!(doc.GetElement(elementId) is Wall wall) ||
                                        !wallTypeItems.Contains(wall.GetTypeId()))
                                        continue;
                                    using (var t = new Transaction(doc, "Update parameters wall"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, wall, wallCopyParameterRules, resultService);
                                        SetParameterValues(wall, wallSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }

                                foreach (var elementId in wallElementsManual)
                                {
                                    if (!(doc.GetElement(elementId) is Wall wall))
                                        continue;
                                    using (var t = new Transaction(doc, "Update parameters wall"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, wall, wallCopyParameterRules, resultService);
                                        SetParameterValues(wall, wallSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }
                            }

                            // Baseboards are stored as Wall elements, so the class check is Wall
                            // and the type comparison is against the single baseboard type id.
                            if (conditionItem.BaseboardGroupBoxVisible)
                            {
                                foreach (var elementId in baseboardElements)
                                {
                                    // The null check comes first, so a missing baseboard type
                                    // skips the element before any id comparison.
                                    if (!(doc.GetElement(elementId) is Wall wall) ||
                                        baseboardTypeItem == null ||
                                        wall.GetTypeId() != baseboardTypeItem)
                                        continue;

                                    using (var t = new Transaction(doc, "Update parameters baseboards"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, wall, baseboardCopyParameterRules, resultService);
                                        SetParameterValues(wall, baseboardSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }

                                // Manual baseboards are accepted whenever the id resolves to a
                                // Wall, whatever its type.
                                foreach (var elementId in baseboardElementsManual)
                                {
                                    if (!(doc.GetElement(elementId) is Wall wall))
                                        continue;

                                    using (var t = new Transaction(doc, "Update parameters baseboards"))
                                    {
                                        t.Start();
                                        CopyParameterValues(room, wall, baseboardCopyParameterRules, resultService);
                                        SetParameterValues(wall, baseboardSetParameterRules, resultService);
                                        t.Commit();
                                    }
                                }
                            }
                        }
                    }

                    // Assimilate is reached only after every condition has been processed. All
                    // committed element transactions then become one undo step.
                    tg.Assimilate();
                }

                // The collected results are shown after the group has finished, with the Revit
                // window as owner.
                resultService.Show(ModPlus.GetRevitWindowHandle());
            });
        }

        /// <summary>
        /// Writes a key schedule row into an element-id target. It first finds the key schedule for
        /// the element's category keyed by the target's name, then takes a key name from the
        /// source: the referenced element's name for an ElementId source, or the text itself for a
        /// String source. For example, the source text "Type A" selects the schedule row named
        /// "Type A" and writes that row's id. An empty key name writes InvalidElementId. Any other
        /// source storage type, or a missing schedule, gives the not-copied error.
        /// </summary>
        private static void CopyKeyByName(
            Room room,
            Element element,
            Parameter fromParameter,
            Parameter toParameter,
            ParameterCopyRule parameterCopyRule,
            ResultService resultService)
        {
            var scheduleKeyElement = FindKeySchedule(element, toParameter.Definition.Name);
            if (scheduleKeyElement == null ||
                fromParameter.StorageType != StorageType.ElementId && 
                fromParameter.StorageType != StorageType.String)
            {
                AddNotCopiedError(parameterCopyRule, resultService);
                return;
            }

            var keyName = fromParameter.StorageType == StorageType.ElementId
                ? GetElementName(room.Document, fromParameter.AsElementId())
                : fromParameter.AsString();
            var id = ElementId.InvalidElementId;
            if (!string.IsNullOrEmpty(keyName))
            {
                // The collector is scoped to the schedule view's id, so only that schedule's
                // elements are searched. The first one whose Name equals the key exactly
                // (case-sensitive) is used.
                var keyElement = new FilteredElementCollector(element.Document, scheduleKeyElement.Id)
                    .FirstOrDefault(e => e.Name == keyName);
                if (keyElement == null)
                {
                    // An unknown key is reported with msg38, naming the key and the schedule. The
                    // method then returns without writing anything.
                    resultService.Add(
                        string.Format(Language.GetItem("msg38"), keyName, scheduleKeyElement.Name),
                        element.Id.ToString(),
                        ResultItemType.Error);
                    return;
                }

                id = keyElement.Id;
            }

            // A false result from Set is reported as a not-copied error for the rule.
            if (!toParameter.Set(id))
                AddNotCopiedError(parameterCopyRule, resultService);
        }

        /// <summary>
        /// Returns the first non-template key schedule whose category matches the element's
        /// category and whose key parameter name equals the target parameter's name. If several
        /// match, collector order decides which one is used, and null is returned when none
        /// matches.
        /// </summary>
        private static ViewSchedule FindKeySchedule(Element element, string keyParameterName) => 
            new FilteredElementCollector(element.Document).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .FirstOrDefault(s => 
                !s.IsTemplate && 
                s.Definition.IsKeySchedule &&
                s.Definition.CategoryId == element.Category.Id &&
                s.KeyScheduleParameterName == keyParameterName);

        /// <summary>
        /// Yields an empty string when the id does not resolve to an element, for example
        /// InvalidElementId. Callers then write empty text or treat the key as empty.
        /// </summary>
        private static string GetElementName(Document doc, ElementId id) => 
            doc.GetElement(id)?.Name ?? string.Empty;

        /// <summary>
        /// Null types from failed name lookups are removed, duplicates are kept, and the list is
        /// only used for Contains checks.
        /// </summary>
        private static List<ElementId> GetTypeIds(IEnumerable<ElementType> types) =>
            types.Where(t => t != null)
                .Select(t => t.Id)
                .ToList();

        /// <summary>
        /// Builds the msg10 text with the rule's From and To names followed by msg11. Unlike the
        /// missing-parameter messages, it carries no element id.
        /// </summary>
        private static void AddNotCopiedError(ParameterCopyRule parameterCopyRule, ResultService resultService) =>
            resultService.Add(
                string.Format(Language.GetItem("msg10"), parameterCopyRule.From, parameterCopyRule.To) +
                ": " + Language.GetItem("msg11"), ResultItemType.Error);

        /// <summary>
        /// Reports a value rule that could not be written, using msg39 formatted with the rule's
        /// value and parameter name. The reason, when given, follows after a colon, and the item is
        /// tagged with the element's id.
        /// </summary>
        private static void AddNotSetError(
            Element element, 
            ParameterValueRule parameterValueRule, 
            ResultService resultService,
            string reason = null)
        {
            var baseResult = string.Format(Language.GetItem("msg39"), parameterValueRule.Value, parameterValueRule.ParameterName);
            resultService.Add(
                reason == null ? baseResult : $"{baseResult}: {reason}", 
                element.Id.ToString(), 
                ResultItemType.Error);
        }
    }
}
