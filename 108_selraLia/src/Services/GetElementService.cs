/*
 * Collects the Revit elements and levels that the level-changing code works on. GetElements picks
 * a collector for the requested scope, drops element types and a fixed set of reference and view
 * categories, and then applies the caller's filter. The scope can be the whole project, the active
 * view, or the current selection, falling back to an interactive pick. The level methods return
 * either real levels from the model or pseudo-levels, which carry InvalidElementId and are told
 * apart only by their LevelType. The document and UI document are captured once in the
 * constructor, so an instance stays bound to whichever document was active when it was created.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using selraLia.Enums;
using selraLia.Models;

namespace selraLia.Services
{
    /// <summary>
    /// Сервис для получения данных из Revit
    /// </summary>
    public class GetElementService
    {
        private readonly Document _doc;
        private readonly Autodesk.Revit.UI.UIDocument _uiDoc;
        /// <summary>
        /// Excluding filter built once per instance and reused by every GetElements call.
        /// </summary>
        private readonly ElementMulticategoryFilter _excludeFilter;

        public GetElementService()
        {
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            // The trailing true inverts the multicategory filter, so it passes every element whose
            // category is not in this list.
            _excludeFilter =
                new ElementMulticategoryFilter(new List<BuiltInCategory>
                {
                    BuiltInCategory.INVALID,
                    BuiltInCategory.OST_Levels,
                    BuiltInCategory.OST_InternalOrigin,
                    BuiltInCategory.OST_ProjectBasePoint,
                    BuiltInCategory.OST_SharedBasePoint,
                    BuiltInCategory.OST_Viewers,
                    BuiltInCategory.OST_Viewports,
                    BuiltInCategory.OST_ElevationMarks
                }, true);
        }

        /// <summary>
        /// Получает список элементов Revit согласно области действия
        /// и применяет исключающие фильтры
        /// </summary>
        /// <param name="scopeType">Область действия</param>
        /// <param name="filter">Фильтр элементов</param>
        /// <returns>Список подходящих элементов</returns>
        public List<Element> GetElements(ScopeType scopeType, RenbeRia.Utils.ElementApplyFilter filter)
        {
            // The collector is narrowed in order: scope, then instances only, then category
            // exclusion, and finally the per-element predicate.
            var collector = GetFilteredElementCollector(scopeType);
            return collector
                .WhereElementIsNotElementType()
                .WherePasses(_excludeFilter)
                .Where(i =>
                {
                    // Slanted columns are always dropped here, before the user filter is
                    // consulted, so no setting can ever select them.
                    if (i is FamilyInstance fi && fi.IsSlantedColumn)
                        return false;
                    // An empty filter accepts every element that got through the earlier steps.
                    return filter.IsEmpty() || filter.IsMatch(i);
                })
                .ToList();
        }

        /// <summary>
        /// Получает список уровней в модели
        /// </summary>
        /// <returns>Список уровней</returns>
        public List<LevelModel> GetLevelsInModel()
        {
            // Every level in the document is collected regardless of view and wrapped as a
            // Model-type LevelModel keyed by its Id.
            return new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Level))
                .OfType<Level>()
                .Select(i => new LevelModel
                {
                    Name = i.Name,
                    LevelId = i.Id,
                    LevelType = LevelType.Model
                })
                .ToList();
        }

        /// <summary>
        /// Получает идентификаторы видимых уровней
        /// </summary>
        /// <returns>Множество идентификаторов видимых уровней</returns>
        public HashSet<ElementId> GetVisibleLevelIds()
        {
            // Scoping the collector to the active view's Id limits the result to levels that view
            // collects, which the strategies later receive as VisibleLevelIds.
            var levelIds = new FilteredElementCollector(_doc, _doc.ActiveView.Id)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Level));

            return new HashSet<ElementId>(levelIds.Select(l => l.Id));
        }

        /// <summary>
        /// Создание условного уровня "<ближайший уровень>"
        /// </summary>
        public LevelModel GetClosestLevelModel()
        {
            // The pseudo-level is built with InvalidElementId, so code that consumes it has to
            // branch on LevelType rather than look up the id; its display name comes from a
            // localized string.
            return new LevelModel
            {
                Name = Language.GetItem("t6"),
                LevelType = LevelType.Closest,
                LevelId = ElementId.InvalidElementId
            };
        }

        /// <summary>
        /// Создание условного уровня "<ближайший уровень снизу>"
        /// </summary>
        public LevelModel GetClosestBelowLevelModel()
        {
            return new LevelModel
            {
                Name = Language.GetItem("t15"),
                LevelType = LevelType.ClosestBelow,
                LevelId = ElementId.InvalidElementId
            };
        }

        /// <summary>
        /// Создание условного уровня "<ближайший уровень сверху>"
        /// </summary>
        public LevelModel GetClosestAboveLevelModel()
        {
            return new LevelModel
            {
                Name = Language.GetItem("t16"),
                LevelType = LevelType.ClosestAbove,
                LevelId = ElementId.InvalidElementId
            };
        }

        /// <summary>
        /// Создание условного уровня "<фейк>"
        /// </summary>
        public LevelModel GetFakeLevelModel()
        {
            return new LevelModel
            {
                Name = Language.GetItem("y1"),
                LevelType = LevelType.Fake,
                LevelId = ElementId.InvalidElementId
            };
        }

        /// <summary>
        /// Создание условного уровня "<отключить привязку>"
        /// </summary>
        public LevelModel GetNoBindLevelModel()
        {
            return new LevelModel
            {
                Name = Language.GetItem("y2"),
                LevelType = LevelType.NoBind,
                LevelId = ElementId.InvalidElementId
            };
        }

        /// <summary>
        /// Получает FilteredElementCollector с учетом области настройки
        /// </summary>
        /// <param name="scopeType">Область действия</param>
        /// <returns>FilteredElementCollector</returns>
        private FilteredElementCollector GetFilteredElementCollector(ScopeType scopeType)
        {
            // Any scope value not listed here falls through to the whole-project collector.
            switch (scopeType)
            {
                case ScopeType.InProject:
                    return new FilteredElementCollector(_doc);
                case ScopeType.InActiveView:
                    return new FilteredElementCollector(_doc, _doc.ActiveView.Id);
                case ScopeType.SelectedElement:
                    // An existing selection takes precedence, and in that case the user is not
                    // prompted to pick.
                    var selectedElements = _uiDoc.Selection.GetElementIds()
                        .Select(e => _doc.GetElement(e).Id).ToList();
                    if (selectedElements.Count != 0)
                    {
                        return new FilteredElementCollector(_doc, selectedElements);
                    }

                    try
                    {
                        // PickObjects blocks until the user finishes picking in the UI.
                        var pickedElements = _uiDoc.Selection
                            .PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element)
                            .Select(r => r.ElementId).ToList();
                        if (pickedElements.Count > 0)
                        {
                            return new FilteredElementCollector(_doc, pickedElements);
                        }

                        // A one-item list holding only InvalidElementId is used to mean "nothing
                        // picked" instead of an empty id list.
                        return new FilteredElementCollector(_doc, new List<ElementId>
                        {
                            ElementId.InvalidElementId
                        });
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        // If the user cancels the pick, Revit raises OperationCanceledException,
                        // which is handled the same way as an empty pick.
                        return new FilteredElementCollector(_doc, new List<ElementId>
                        {
                            ElementId.InvalidElementId
                        });
                    }
                default:
                    return new FilteredElementCollector(_doc);
            }
        }
    }
}
