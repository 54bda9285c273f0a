/*
 * Gathers the Revit elements the plugin works with: view templates, sheets, elevation and section
 * view family types, rooms in the active view, and elements the user picks in the host model or in
 * loaded links. Each picked or collected element is returned as a tuple with the RevitLinkInstance
 * it came from, or null for host elements, and lists are wrapped in a CSharpFunctionalExtensions
 * Result. Picking methods turn a user cancel or any exception into a failed Result instead of
 * throwing. SetDependentFloors uses GetDependentFloor and GeometryService to find the floors above
 * and below each wrapped element, writing them back onto the wrappers.
 */
namespace lanvaZo.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Wrappers;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using CSharpFunctionalExtensions;
    using lanvaZo.Helpers;
    using Abstractions;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using Models;

    public class ElementSelectionService
    {
        private UIDocument _uiDocument;
        private readonly Document _doc;
        /// <summary>
        /// Built from the same UIDocument. It supplies the outlines, solid edges and floor matching
        /// used when dependent floors are found.
        /// </summary>
        private readonly GeometryService _geometryService;

        public ElementSelectionService(UIDocument uiDocument)
        {
            _uiDocument = uiDocument;
            _doc = _uiDocument.Document;
            _geometryService = new GeometryService(_uiDocument);
        }

        /// <summary>
        /// Шаблоны вида
        /// </summary>
        public Result<List<RevitElementModel>> GetTemplateModels()
        {
            // Templates are View instances, so the non-type filter keeps them. IsTemplate then
            // leaves only templates, ordered by name with OrdinalStringComparer.
            return new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.IsTemplate)
                .OrderBy(v => v.Name, new OrdinalStringComparer())
                .Select(v => new RevitElementModel { Name = v.Name, Id = v.Id })
                .ToList();
        }

        /// <summary>
        /// Листы ревита
        /// </summary>
        public Result<List<RevitElementModel>> GetSheetModels()
        {
            // Sheets are listed in collector order, not sorted. Each is named "number-name", e.g.
            // a sheet numbered A101 called Plan becomes "A101-Plan".
            return new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Select(v => new RevitElementModel { Name = v.SheetNumber + "-" + v.Name, Id = v.Id })
                .ToList();
        }

        /// <summary>
        /// Семейста видов -> фасады
        /// </summary>
        public Result<List<RevitElementModel>> GetElevationFamilyTypes()
        {
            // Only element types whose view family is Elevation are kept, sorted by name. The
            // section method below differs only in the family it filters on.
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType()
                .OfClass(typeof(ViewFamilyType))
                .OfType<ViewFamilyType>()
                .Where(vft => vft.ViewFamily == ViewFamily.Elevation)
                .OrderBy(vft => vft.Name, new OrdinalStringComparer())
                .Select(vft => new RevitElementModel { Name = vft.Name, Id = vft.Id })
                .ToList();
        }

        /// <summary>
        /// Семейста видов -> разрезы
        /// </summary>
        public Result<List<RevitElementModel>> GetSectionFamilyTypes()
        {
            return new FilteredElementCollector(_doc)
                .WhereElementIsElementType()
                .OfClass(typeof(ViewFamilyType))
                .OfType<ViewFamilyType>()
                .Where(vft => vft.ViewFamily == ViewFamily.Section)
                .OrderBy(vft => vft.Name, new OrdinalStringComparer())
                .Select(vft => new RevitElementModel { Name = vft.Name, Id = vft.Id })
                .ToList();
        }

        /// <summary>
        /// Помещения из текущего вида
        /// </summary>
        public Result<List<Tuple<Element, RevitLinkInstance>>> GetRoomsFromActiveView(ElementApplyFilter elementApplyFilter)
        {
            // Only spatial elements visible in the active graphical view are collected. An element
            // is kept if SelectionRoomFilter accepts it and it either matches elementApplyFilter
            // or that filter is empty.
            var selectionRoomFilter = new SelectionRoomFilter();
            return new FilteredElementCollector(_doc, _uiDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .OfClass(typeof(SpatialElement))
                .Where(selectionRoomFilter.IsAllowableElement)
                .Where(el => elementApplyFilter.IsMatch(el) || elementApplyFilter.IsEmpty())
                .Select(i => new Tuple<Element, RevitLinkInstance>(i, null))
                .ToList();
        }

        /// <summary>
        /// Выбор элемента
        /// </summary>
        /// <param name="selectionFilter">Фильтр выбора</param>
        /// <param name="selectMany">Определяет, можно ли выбирать множество объектов</param>
        /// <returns>Список элементов</returns>
        public Result<List<Tuple<Element, RevitLinkInstance>>> SelectElements(IFilter selectionFilter, bool selectMany = false)
        {
            // The picked references belong to the host document, so elements are resolved through
            // _doc and the link slot of each tuple is null.
            try
            {
                if (selectMany)
                {
                    return _uiDocument.Selection
                        .PickObjects(ObjectType.Element, selectionFilter, Language.GetItem("m1"))
                        .Select(i => new Tuple<Element, RevitLinkInstance>(_doc.GetElement(i.ElementId), null))
                        .ToList();
                }

                var el = _uiDocument.Selection.PickObject(ObjectType.Element, selectionFilter, Language.GetItem("m1"));
                return new List<Tuple<Element, RevitLinkInstance>>
                {
                    new Tuple<Element, RevitLinkInstance>(_doc.GetElement(el.ElementId), null)
                };
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // A user cancel gives a failure with the "e2" message. Any other exception gives
                // "e6" followed by the full exception text.
                return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>(Language.GetItem("e2"));
            }
            catch (Exception ex)
            {
                return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>($"{Language.GetItem("e6")}{ex}");
            }
        }

        /// <summary>
        /// Выбор элемента связанного файла
        /// </summary>
        /// <param name="selectionFilter">Фильтр выбора</param>
        /// <param name="selectMany">Определяет, можно ли выбирать множество объектов</param>
        /// <returns>Элемент связанного файла</returns>
        public Result<List<Tuple<Element, RevitLinkInstance>>> SelectLinkedElement(IFilter selectionFilter, bool selectMany = false)
        {
            try
            {
                // Only link instances whose linked document is loaded are collected, once, before
                // picking. Each picked reference is then matched against this list by its link
                // instance id.
                var minDl = new FilteredElementCollector(_doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .Where(i => i.GetLinkDocument() is not null)
                    .ToList(); // На случай, если будет выбрано множество элементов - тогда это будет более производительно  - собрать все документы заранее //отбрасываем заведомо пустые
                if (selectMany)
                {
                    // The linked-element pick is not given the filter, so selectionFilter is
                    // checked on each resolved element after picking.
                    var refs = _uiDocument.Selection.PickObjects(ObjectType.LinkedElement, Language.GetItem("m1"));
                    var selection = new List<Tuple<Element, RevitLinkInstance>>();
                    foreach (var reference in refs)
                    {
                        // For a linked reference, ElementId is the link instance and
                        // LinkedElementId is the element inside that link's document.
                        var minDlDoc = minDl.FirstOrDefault(linkFile => linkFile.Id.Equals(reference.ElementId));
                        var element = minDlDoc?.GetLinkDocument().GetElement(reference.LinkedElementId);

                        // A single rejected element fails the whole multi-selection with the "e8"
                        // message, and nothing picked before it is returned.
                        if (!selectionFilter.IsAllowableElement(element))
                            return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>(Language.GetItem("e8"));

                        //Dictionary не применяем, т.к.важен порядок и возможность одинаковых объектов
                        selection.Add(new Tuple<Element, RevitLinkInstance>(element, minDlDoc));
                    }

                    return selection;
                }

                // The single-pick path uses the same resolve-then-filter steps as the loop above.
                var referenceObj = _uiDocument.Selection.PickObject(ObjectType.LinkedElement, Language.GetItem("m1"));
                var minDlFirst = minDl.FirstOrDefault(linkFile => linkFile.Id.Equals(referenceObj.ElementId));
                var el = minDlFirst?.GetLinkDocument().GetElement(referenceObj.LinkedElementId);
                if (!selectionFilter.IsAllowableElement(el))
                    return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>(Language.GetItem("e8"));

                return new List<Tuple<Element, RevitLinkInstance>>
                {
                    new Tuple<Element, RevitLinkInstance>(el,  minDlFirst)
                };
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>(Language.GetItem("e2"));
            }
            catch (Exception ex)
            {
                return CSharpFunctionalExtensions.Result.Failure<List<Tuple<Element, RevitLinkInstance>>>($"{Language.GetItem("e6")}{ex}");
            }
        }

        /// <summary>
        /// Определить связанные перекрытия
        /// </summary>
        /// <param name="wrappers">Обертки стен</param>
        public void SetDependentFloors(List<Wrapper> wrappers)
        {
            foreach (var wallWrapper in wrappers)
            {
                // Materializes the lazy floor sequence once, because it is searched twice below
                // for the top and bottom floors.
                var depFloor = GetDependentFloor(wallWrapper).ToList();

                // выбираем плоскости перекрытий, которые повторяют зависимости плоскостей сегментов стен
                var line = _geometryService.GetLinesFromSolid(wallWrapper.ElementSolid)
                    .Where(l => l.IsParallelTo(XYZ.BasisZ, 1e-9))
                    .OrderBy(l => l.ApproximateLength)
                    .LastOrDefault();

                // Fallback when no vertical edge exists: a line from the lowest to the highest
                // solid vertex by Z. If the solid is null, line stays null and is passed on as is.
                if (line is null && wallWrapper.ElementSolid is not null)
                {
                    //на случай если не удалось получить нормальную линию для сравнения - выберем крайние точки solida тогда результат будет похож на bbox
                    var points = wallWrapper.ElementSolid.GetAllPoint().OrderBy(p => p.Z).ToList();
                    if (points.Any())
                        line = Line.CreateBound(points.First(), points.Last());
                }

                // The boolean picks the direction: true fills TopFloor and false fills BotFloor,
                // both chosen from the same candidate list and line.
                wallWrapper.TopFloor = _geometryService.FindClosedFloor(depFloor, line, true);
                wallWrapper.BotFloor = _geometryService.FindClosedFloor(depFloor, line, false);
            }
        }

        /// <summary>
        /// Получение зависимых перекрытий для выбранного элемента
        /// </summary>
        /// <param name="wallWrapper">Обертка выбранного элемента</param>
        /// <returns>Список оберток перекрытий</returns>
        private IEnumerable<FloorWrapper> GetDependentFloor(Wrapper wallWrapper)
        {
            // сформируем outline из bbox выбранного элемента
            var outLine = _geometryService.GetOutLine(wallWrapper, PluginSettings.ExtraSizeForOutLine);
            // The outline is the element's bounding box grown by
            // PluginSettings.ExtraSizeForOutLine. Only floors whose bounding boxes intersect it
            // are kept.
            var boundingBoxFilter = new BoundingBoxIntersectsFilter(outLine);

            // перекрытия которые находятся в основном проекте
            foreach (var floorWrapper in new FilteredElementCollector(_doc)
                         .WhereElementIsNotElementType()
                         .OfClass(typeof(Floor))
                         .WherePasses(boundingBoxFilter)
                         .OfType<Floor>()
                         .Select(f => WrapperFactory.CreateWrapper(f)).OfType<FloorWrapper>())
            {
                yield return floorWrapper;
            }

            // перекрытия которые находятся в связанных файлах
            foreach (var revitLinkInstance in new FilteredElementCollector(_doc)
                         .WhereElementIsNotElementType()
                         .OfClass(typeof(RevitLinkInstance))
                         .OfType<RevitLinkInstance>())
            {
                var type = _doc.GetElement(revitLinkInstance.GetTypeId());
                // Skips instances whose type is not a RevitLinkType and links that are locally
                // unloaded.
                if (type is not RevitLinkType { LocallyUnloaded: false })
                    continue;
                // The outline is recomputed with the link instance passed in, and an empty outline
                // means that link is skipped.
                outLine = _geometryService.GetOutLine(wallWrapper, PluginSettings.ExtraSizeForOutLine, revitLinkInstance);
                if (outLine.IsEmpty)
                    continue;
                var linkDoc = revitLinkInstance.GetLinkDocument();
                if (linkDoc is null)
                    continue;
                // Linked floors are wrapped together with their link instance, so callers know
                // which link each floor came from.
                foreach (var floorWrapper in new FilteredElementCollector(linkDoc)
                             .OfClass(typeof(Floor))
                             .WherePasses(new BoundingBoxIntersectsFilter(outLine))
                             .OfType<Floor>()
                             .Select(i => WrapperFactory.CreateWrapper(i, revitLinkInstance))
                             .OfType<FloorWrapper>())
                {
                    yield return floorWrapper;
                }
            }
        }
    }
}
