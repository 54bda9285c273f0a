/*
 * Merges rebars of one bar type whose geometry intersects into new rebars and deletes the
 * originals. Items are collected with AddItems; Union initializes each item's natural geometry and
 * then runs InternalUnion. InternalUnion groups items, repeatedly combines each group's members,
 * rebuilds rebars from the combined parallel lines with the original type, host, normal and
 * parameters, and finally deletes every grouped original. The work list is consumed, since grouped
 * entries are replaced with null, and items that meet no other item of their type are neither
 * rebuilt nor deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using Reinforcement.Common.Models;

namespace Reinforcement.Common.Utils
{
    /// <summary>
    /// Объединитель арматуры
    /// </summary>
    public class UnionRebarService
    {
        /// <summary>
        /// This is the shared work list; consumed entries are set to null rather than removed, so
        /// indexes stay stable inside the nested loops.
        /// </summary>
        private readonly List<UnionRebarItem> _unionRebarItems;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="UnionRebarService"/>
        /// </summary>
        public UnionRebarService()
        {
            _unionRebarItems = new List<UnionRebarItem>();
        }

        /// <summary>
        /// Добавление элементов для объединения
        /// </summary>
        public void AddItems(IEnumerable<UnionRebarItem> items)
        {
            // Items are appended without de-duplication, and nothing runs until Union.
            _unionRebarItems.AddRange(items);
        }

        /// <summary>
        /// Объединение
        /// </summary>
        public void Union(ResultService resultService)
        {
            // With no items, nothing is initialized, created or deleted.
            if (!_unionRebarItems.Any())
                return;
            try
            {
                // Natural geometry must exist before any intersection test or combination.
                foreach (var unionRebarItem in _unionRebarItems)
                    unionRebarItem.InitializeNaturalGeometry();
                InternalUnion(resultService);
            }
            catch (Exception exception)
            {
                // Any failure is reported as one error and the final delete is skipped, so the
                // originals remain, as do any bars already created.
                resultService.Add("Union service: " + exception.Message, ResultItemType.Error);
            }
        }

        private void InternalUnion(ResultService resultService)
        {
            var unionIntersectedItems = new List<List<UnionRebarItem>>();

            // In the seed pass, the first item j of the same bar type that intersects item i
            // starts a group; both are nulled and the search for i stops.
            for (var i = 0; i < _unionRebarItems.Count; i++)
            {
                if (_unionRebarItems[i] == null)
                    continue;
                var list = new List<UnionRebarItem>();
                for (var j = 0; j < _unionRebarItems.Count; j++)
                {
                    if (_unionRebarItems[j] == null)
                        continue;
                    if (i == j)
                        continue;
                    if (_unionRebarItems[i].RebarBarTypeId == _unionRebarItems[j].RebarBarTypeId 
                        && _unionRebarItems[i].HasIntersectionTo(_unionRebarItems[j]))
                    {
                        list.Add(_unionRebarItems[i]);
                        list.Add(_unionRebarItems[j]);
                        _unionRebarItems[i] = null;
                        _unionRebarItems[j] = null;
                        break;
                    }
                }

                if (list.Any())
                {
                    // This pass checks each item's bar type and its intersection with the group, so
                    // a group holds items of one type only. Items are taken in one
                    // sweep, so an item that only touches a later addition is missed.
                    for (var j = 0; j < _unionRebarItems.Count; j++)
                    {
                        if (_unionRebarItems[j] == null)
                            continue;
                        if (list[0].RebarBarTypeId == _unionRebarItems[j].RebarBarTypeId
                            && HasIntersection(list, _unionRebarItems[j]))
                        {
                            list.Add(_unionRebarItems[j]);
                            _unionRebarItems[j] = null;
                        }
                    }

                    // Only groups of at least two items are stored; an item that never found a
                    // partner stays in the work list untouched.
                    unionIntersectedItems.Add(list);
                }
            }

            // Ids of every grouped original are collected before combining, because combining may
            // null entries in the group.
            var idsForDelete = new List<Autodesk.Revit.DB.ElementId>();
            foreach (var unionItems in unionIntersectedItems)
            {
                idsForDelete.AddRange(unionItems.Select(gd => gd.Rebar.Id));
                var flag = true;
                var loopCounter = 0; // Ограничитель, если бесконечный цикл
                // Passes repeat while any pair still intersects; after CombineWith, either item
                // left with empty natural geometry is nulled so that later pairs skip it.
                while (flag)
                {
                    flag = false;
                    for (var j = 0; j < unionItems.Count; j++)
                    {
                        if (unionItems[j] == null)
                            continue;
                        var item1 = unionItems[j];
                        for (var k = 0; k < unionItems.Count; k++)
                        {
                            if (j == k)
                                continue;
                            if (unionItems[k] == null)
                                continue;
                            var item2 = unionItems[k];
                            if (item1.HasIntersectionTo(item2))
                            {
                                flag = true;
                                item1.CombineWith(item2);
                                if (item1.NaturalGeometry.Count == 0)
                                    unionItems[j] = null;
                                if (item2.NaturalGeometry.Count == 0)
                                    unionItems[k] = null;
                            }
                        }
                    }

                    loopCounter++;
                    // After 1000 passes the loop stops, and whatever geometry the items hold at
                    // that point is rebuilt as is.
                    if (loopCounter > 1000)
                    {
                        break;
                    }
                }
            }

            foreach (var u in unionIntersectedItems)
            {
                foreach (var unionRebarItem in u)
                {
                    if (unionRebarItem == null)
                        continue;
                    if (unionRebarItem.NaturalGeometry.Count == 0)
                        continue;
                    // Lines are sorted by origin height, so Z values 3, 1, 2 become 1, 2, 3,
                    // before being turned into sketch data.
                    unionRebarItem.NaturalGeometry.Sort((l1, l2) => l1.Origin.Z.CompareTo(l2.Origin.Z));

                    // The host comes from the original rebar, which still exists because deletion
                    // happens last.
                    var host = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(unionRebarItem.Rebar.GetHostId());
                    // The original rebar's normal is passed, and each returned entry with a sketch
                    // becomes one new rebar.
                    var dataList = RebarSketchUtils.CreateReinforcementDataFromParallelLines(
                        unionRebarItem.NaturalGeometry,
                        unionRebarItem.Rebar.GetShapeDrivenAccessor().Normal,
                        host,
                        false);
                    if (dataList != null)
                    {
                        foreach (var rebarCreationData in dataList)
                        {
                            if (rebarCreationData.Sketch != null)
                            {
                                var rebarBarType = (RebarBarType)ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(unionRebarItem.Rebar.GetTypeId());
                                // New bars use the standard style and the original bar type, and
                                // carry no hooks.
                                var rebar = Rebar.CreateFromCurves(
                                    ModPlus.UiApplication.ActiveUIDocument.Document,
                                    RebarStyle.Standard,
                                    rebarBarType,
                                    null,
                                    null,
                                    rebarCreationData.HostElement,
                                    rebarCreationData.LayoutDirection,
                                    rebarCreationData.Sketch,
                                    Autodesk.Revit.DB.Structure.RebarHookOrientation.Right,
                                    Autodesk.Revit.DB.Structure.RebarHookOrientation.Left,
                                    true,
                                    true);
                                // A set is laid out only when the data holds more than one bar.
                                if (rebarCreationData.Count > 1)
                                {
                                    rebar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(rebarCreationData.Count, rebarCreationData.Step, true, true, true);
                                }

                                // Extension parameter names and values are paired by index.
                                for (var i = 0; i < unionRebarItem.ExtParameterNames.Count; i++)
                                {
                                    rebar.SetExtParameter(unionRebarItem.ExtParameterNames[i], unionRebarItem.ExtParameterValues[i]);
                                }

                                // Stored parameters are applied only when present, with the result
                                // service passed along for reporting.
                                unionRebarItem.RebarParameters?.ApplyToElement(rebar, resultService);
                            }
                        }
                    }
                }
            }

            // Originals are deleted in one call after all new bars exist, since the rebuild above
            // still reads their host, type and normal.
            ModPlus.UiApplication.ActiveUIDocument.Document.Delete(idsForDelete);
        }

        private static bool HasIntersection(IEnumerable<UnionRebarItem> unionRebarItems, UnionRebarItem unionRebarItem)
        {
            // Returns true when any group member intersects the candidate; an empty group gives
            // false.
            return unionRebarItems.Any(geometryData => geometryData.HasIntersectionTo(unionRebarItem));
        }
    }
}
