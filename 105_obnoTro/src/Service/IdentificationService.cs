/*
 * Locates the Revit elements that a clash report refers to, in the host document and in every
 * loaded link, and records on each clash object where they were found. The constructor fixes a
 * factor from report units to feet and caches the loaded link instances. GetPointInternalUnits
 * uses that factor to turn a report point into internal units, which FindElementsInDocument
 * expects in ClashResult.PointInternalUnits. For each clash object the search collects candidates
 * by numeric element id or by IFC GUID, adds elements remembered from an earlier run, and keeps
 * only those whose bounding box contains the clash point. Matches are written back as link-aware
 * ids, display data and references that the next run can reuse.
 */
namespace obnoTro.Service;

/// <summary>
/// Сервис поиска элементов в модели
/// </summary>
public class IdentificationService
{
    private readonly Document _doc;

    /// <summary>
    /// Slack in feet added to every side of a bounding box before the clash point is tested against
    /// it.
    /// </summary>
    private readonly double _tolerance = 0.1;
    /// <summary>
    /// Total transform of the active project location, taken once at construction; the clash point
    /// is passed through it before any box test.
    /// </summary>
    private readonly Transform _totalTransform;
    /// <summary>
    /// Link instances whose linked document was loaded at the last UpdateLinks call; searches and
    /// remembered references only see documents in this list.
    /// </summary>
    private List<RevitLinkInstance>? _links;
    /// <summary>
    /// Feet per report unit, so a report length times this factor gives Revit internal length.
    /// </summary>
    public double UnitMultiplicator;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="IdentificationService"/>
    /// </summary>
    /// <param name="doc">Документ Ревит</param>
    /// <param name="units">Единицы, в которых сделан отчет</param>
    /// <exception cref="Exception">Не поддерживаемые единицы измерения</exception>
    public IdentificationService(Document doc, string units)
    {
        _doc = doc;
        // Unsupported unit strings throw here, before any search can run. Example: with "mm", 1000
        // gives 1000 × 0.00328… ≈ 3.281 ft; with "in", 12 gives 1 ft.
        UnitMultiplicator = units switch
        {
            "km" => 3280.839895013123,
            "m" => 3.2808398950131235,
            "cm" => 0.03280839895013123,
            "mm" => 0.0032808398950131233,
            "um" => 0.0000032808398950131235,
            "mi" => 5280,
            "yrd" => 3,
            "ft" => 1,
            "in" => 0.08333333333333333,
            "mil" => 0.00008333333333333333,
            "ui" => 0.00000008333333333333333,
            _ => throw new Exception("unexpected units")
        };

        _totalTransform = _doc.ActiveProjectLocation.GetTotalTransform();
        // Links must be listed before the first search; call UpdateLinks again after links are
        // loaded or unloaded, since the list is not refreshed by itself.
        UpdateLinks();
    }

    /// <summary>
    /// Обновление списка связей
    /// </summary>
    public void UpdateLinks()
    {
        // Unloaded links return no linked document and are left out of the cached list.
        _links = new FilteredElementCollector(_doc)
            .OfCategory(BuiltInCategory.OST_RvtLinks)
            .WhereElementIsNotElementType()
            .OfType<RevitLinkInstance>()
            .Where(l => l.GetLinkDocument() != null)
            .ToList();
    }

    /// <summary>
    /// Выполнение поиска
    /// </summary>
    /// <param name="clashResult">Конфликт</param>
    public void FindElementsInDocument(ClashResult clashResult)
    {
        // Each clash object is handled from scratch: earlier ids and the found-in text are reset,
        // while FoundElementRefs from a previous run is kept and read below.
        foreach (var clashObject in clashResult.ClashObjects)
        {
            clashObject.LinkElementIds.Clear();
            clashObject.FoundIn = null;
            var nameAttributeValue = clashObject.ObjectAttribute?.Value;
            // With no name attribute there is nothing to look up, so the object is marked with the
            // h12 text and its element data are left as they are.
            if (nameAttributeValue is null)
            {
                clashObject.FoundIn = Language.GetItem("h12");
                continue;
            }

            var candidateElements = new List<(RevitLinkInstance? Link, Element Element)>();
            // A value that parses as a whole number is taken as an element id and looked up in the
            // host and in each cached link, since the same id may exist in several documents.
            if (long.TryParse(nameAttributeValue, out var res))
            {
                candidateElements.Add((null, _doc.GetElement(new ElementId(res))));
                _links.ForEach(l =>
                {
                    var linkDoc = l.GetLinkDocument();
                    if (linkDoc != null)
                        candidateElements.Add((l, linkDoc.GetElement(new ElementId(res))));
                });
            }
            else
            {
                // Otherwise the value is matched exactly against the IFC GUID parameter; only the
                // first matching element per document is taken.
                ElementFilter ifcGuidFilter = new ElementParameterFilter(new FilterStringRule(new ParameterValueProvider(new ElementId(BuiltInParameter.IFC_GUID)), new FilterStringEquals(), nameAttributeValue));
                candidateElements.Add((null, new FilteredElementCollector(_doc).WherePasses(ifcGuidFilter).FirstOrDefault()));
                _links.Where(l => l.GetLinkDocument() != null).ToList().ForEach(l => candidateElements.Add((l, new FilteredElementCollector(l.GetLinkDocument()).WherePasses(ifcGuidFilter).FirstOrDefault())));
            }

            // Documents without a match add null elements, which are dropped here before the box
            // tests.
            candidateElements.RemoveAll(ce => ce.Element == null);
            // Elements found in an earlier run are added back unless the same element in the same
            // document is already a candidate, so they are tested again even when the id or GUID
            // lookup misses them.
            foreach (var remembered in GetRememberedElements(clashObject))
            {
                if (candidateElements.Any(ce => IsSameCandidate(ce, remembered)))
                    continue;

                candidateElements.Add(remembered);
            }

            // Stays null until the first match; each match appends the h14 text for the host or
            // the link name, comma-separated, so null afterwards means nothing was found.
            string foundInCollector = null;
            var foundElementRefs = new List<FoundElementRef>();
            candidateElements.ForEach(candidateElement =>
            {
                // Without a clash point no candidate can match, so the object ends up reported as
                // not found.
                if (clashResult.PointInternalUnits == null)
                    return;

                // The point goes through the project location transform, then into a link's own
                // coordinates by the inverse of that link's total transform, because
                // get_BoundingBox(null) gives boxes in the element's own document.
                XYZ collisionPoint = _totalTransform.OfPoint(clashResult.PointInternalUnits);

                Transform transform =
                    candidateElement.Link != null ? candidateElement.Link.GetTotalTransform().Inverse : Transform.Identity;

                // A type element has no location of its own, so every placed instance of that type
                // in the same document is tested instead.
                if (candidateElement.Element is FamilySymbol familySymbol)
                {
                    var fis = candidateElement.Link == null
                        ? GetFamilyInstances(familySymbol)
                        : GetFamilyInstances(familySymbol, familySymbol.Document);
                    foreach (var fi in fis.Where(fi =>
                                 IsPointInBoundingBox(fi.get_BoundingBox(null), transform.OfPoint(collisionPoint), _tolerance)))
                    {
                        // Host matches store a plain id; link matches store the link instance id
                        // together with the element id. AddElementData overwrites, so the last
                        // match decides the displayed type, id and category.
                        if (candidateElement.Link == null)
                        {
                            clashObject.LinkElementIds.Add(new LinkElementId(fi.Id));
                            AddElementData(clashObject, fi);
                            RememberElement(foundElementRefs, null, fi);
                            foundInCollector +=
                                (foundInCollector != null ? ", " : string.Empty) +
                                Language.GetItem("h14");
                        }
                        else if (candidateElement.Link != null)
                        {
                            clashObject.LinkElementIds.Add(new LinkElementId(candidateElement.Link.Id,
                                fi.Id));
                            AddElementData(clashObject, fi);
                            RememberElement(foundElementRefs, candidateElement.Link, fi);
                            foundInCollector +=
                                (foundInCollector != null ? ", " : string.Empty) +
                                candidateElement.Link.Name;
                        }
                    }
                }
                else
                {
                    // Any other element is tested by its own bounding box, with the same host and
                    // link handling as above.
                    if (IsPointInBoundingBox(candidateElement.Element.get_BoundingBox(null), transform.OfPoint(collisionPoint), _tolerance))
                    {
                        if (candidateElement.Link == null)
                        {
                            clashObject.LinkElementIds.Add(new LinkElementId(candidateElement.Element.Id));
                            AddElementData(clashObject, candidateElement.Element);
                            RememberElement(foundElementRefs, null, candidateElement.Element);
                            foundInCollector +=
                                (foundInCollector != null ? ", " : string.Empty) +
                                Language.GetItem("h14");
                        }
                        else if (candidateElement.Link != null)
                        {
                            clashObject.LinkElementIds.Add(new LinkElementId(candidateElement.Link.Id,
                                candidateElement.Element.Id));
                            AddElementData(clashObject, candidateElement.Element);
                            RememberElement(foundElementRefs, candidateElement.Link, candidateElement.Element);
                            foundInCollector +=
                                (foundInCollector != null ? ", " : string.Empty) +
                                candidateElement.Link.Name;
                        }
                    }
                }
            });

            // No match clears the displayed type and category and marks the object with the h12
            // text.
            if (foundInCollector == null)
            {
                AddElementData(clashObject, null);
                clashObject.FoundIn = Language.GetItem("h12");
            }
            else
            {
                // Duplicate references, such as one element hit twice, are collapsed by document
                // path and unique id, keeping the first.
                clashObject.FoundElementRefs = foundElementRefs
                    .GroupBy(r => (r.DocumentPath ?? string.Empty, r.UniqueId ?? string.Empty))
                    .Select(g => g.First())
                    .ToList();
                clashObject.FoundIn = Language.GetItem("h13") + " " + foundInCollector;
            }
        }
    }

    /// <summary>
    /// Maps a stored document path to an open document: null, empty or the host's path
    /// (case-insensitive) gives the host, a cached link's path gives that linked document, anything
    /// else null. Host references are stored with a null path, so they resolve to the host here.
    /// </summary>
    private Document? GetDocumentByPath(string? path)
    {
        if (string.IsNullOrEmpty(path) || string.Equals(path, _doc.PathName, StringComparison.OrdinalIgnoreCase))
            return _doc;

        foreach (var link in _links)
        {
            var linkDocument = link.GetLinkDocument();
            if (linkDocument != null && string.Equals(linkDocument.PathName, path, StringComparison.OrdinalIgnoreCase))
                return linkDocument;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds (link, element) pairs from stored references. A reference is skipped when its
    /// unique id is empty, its document is not open, the lookup throws or returns null, or no
    /// cached link instance shows that document; for a document linked more than once the first
    /// instance is used.
    /// </summary>
    private IEnumerable<(RevitLinkInstance? Link, Element Element)> GetRememberedElements(ClashObject clashObject)
    {
        if (clashObject.FoundElementRefs == null)
            yield break;

        foreach (var reference in clashObject.FoundElementRefs)
        {
            if (reference == null || string.IsNullOrEmpty(reference.UniqueId))
                continue;

            var document = GetDocumentByPath(reference.DocumentPath);
            if (document == null)
                continue;

            Element element;
            try
            {
                element = document.GetElement(reference.UniqueId);
            }
            catch
            {
                continue;
            }

            if (element == null)
                continue;

            RevitLinkInstance link = null;
            if (!ReferenceEquals(document, _doc))
            {
                link = _links.FirstOrDefault(l => ReferenceEquals(l.GetLinkDocument(), document));
                if (link == null)
                    continue;
            }

            yield return (link, element);
        }
    }

    /// <summary>
    /// Host elements get a null DocumentPath, which GetDocumentByPath later resolves back to the
    /// host; link elements get the linked document's path.
    /// </summary>
    private void RememberElement(List<FoundElementRef> refs, RevitLinkInstance? link, Element element)
    {
        if (element == null)
            return;

        refs.Add(new FoundElementRef
        {
            DocumentPath = link?.GetLinkDocument()?.PathName,
            UniqueId = element.UniqueId
        });
    }

    /// <summary>
    /// Two candidates match when the element ids are equal and both are in the host or both in the
    /// same linked document, so two instances of one link count as the same.
    /// </summary>
    private static bool IsSameCandidate((RevitLinkInstance Link, Element Element) first, (RevitLinkInstance Link, Element Element) second)
    {
        if (!Equals(first.Element?.Id, second.Element?.Id))
            return false;

        var firstDoc = first.Link?.GetLinkDocument();
        var secondDoc = second.Link?.GetLinkDocument();

        if (firstDoc == null || secondDoc == null)
            return firstDoc == null && secondDoc == null;

        return ReferenceEquals(firstDoc, secondDoc);
    }
    
    /// <summary>
    /// Copies name, id and category onto the clash object, or clears name and category when el is
    /// null, then refreshes the displayed info with whether something was found.
    /// </summary>
    private void AddElementData(ClashObject clashObject, Element el)
    {
        if (el != null)
        {
            clashObject.FoundElementType = el.Name;
            clashObject.FoundElementId = el.Id;
            clashObject.FoundElementCategory = el.Category?.Name;
        }
        else
        {
            clashObject.FoundElementType = null;
            clashObject.FoundElementCategory = null;
        }
        
        clashObject.FillDisplayedInfo(el != null);
    }

    /// <summary>
    /// Получить координату точки в единицах внутренних единиц ревит
    /// </summary>
    /// <param name="pos3f">Координата точки</param>
    public XYZ GetPointInternalUnits(Pos3f pos3f)
    {
        // Each coordinate is only scaled by UnitMultiplicator; no offset or rotation is applied
        // here.
        return new XYZ(
            (double)pos3f.X * UnitMultiplicator,
            (double)pos3f.Y * UnitMultiplicator, 
            (double)pos3f.Z * UnitMultiplicator);
    }

    /// <summary>
    /// Inclusive test with the box widened by expandDistance on every side. Example: Min.X 0, Max.X
    /// 10 and expandDistance 0.1 accept X 10.05 and reject 10.2; a missing box never matches.
    /// </summary>
    private static bool IsPointInBoundingBox(BoundingBoxXYZ bb, XYZ point, double expandDistance = 0)
    {
        if (bb == null)
            return false;

        return bb.Min.X - expandDistance <= point.X && point.X <= bb.Max.X + expandDistance &&
               bb.Min.Y - expandDistance <= point.Y && point.Y <= bb.Max.Y + expandDistance &&
               bb.Min.Z - expandDistance <= point.Z && point.Z <= bb.Max.Z + expandDistance;
    }

    /// <summary>
    /// Finds the type in the symbol's family whose name equals the symbol's name, then returns all
    /// host instances of that type within the symbol's category.
    /// </summary>
    private IList<Element> GetFamilyInstances(FamilySymbol familySymbol)
    {
        var familyTypeId = familySymbol.Family.GetFamilySymbolIds()
            .First(id => _doc.GetElement(id).Name == familySymbol.Name);

        return new FilteredElementCollector(_doc)
            .OfCategoryId(familySymbol.Category.Id)
            .WherePasses(new FamilyInstanceFilter(_doc, familyTypeId)).ToElements();
    }

    /// <summary>
    /// Same lookup as the host overload, run against the given document, which is used for symbols
    /// from a link.
    /// </summary>
    private IList<Element> GetFamilyInstances(FamilySymbol familySymbol, Document linkDoc)
    {
        var familyTypeId = familySymbol.Family.GetFamilySymbolIds()
            .First(id => linkDoc.GetElement(id).Name == familySymbol.Name);

        return new FilteredElementCollector(linkDoc)
            .OfCategoryId(familySymbol.Category.Id)
            .WherePasses(new FamilyInstanceFilter(linkDoc, familyTypeId)).ToElements();
    }
}
