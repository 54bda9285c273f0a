/*
 * Acts on clash results in the document it was given: it selects the clashing elements in the UI,
 * fits a section box around them with a fixed isometric orientation, and temporarily isolates
 * them. Entries with a valid host id are resolved in this document, and the others are read from a
 * linked document through their link instance. LocaliseOnView and IsolateOnView each open and
 * commit their own transaction. IsolateOnView reuses the box fitting when a section box is active.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using obnoTro.Model;

namespace obnoTro.Service;

public class ViewProcessingService
{
    private readonly Document _doc;

    public ViewProcessingService(Document doc) => _doc = doc;

    public void SelectClashElements(ClashObject clashObject)
    {
        if (!clashObject.LinkElementIds.Any())
            return;
        
        // если активный документ не тот, в котором искали
        UIDocument? uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
        // Documents are compared by hash code; if another document is active, this one is opened
        // by path and activated before selecting.
        if (uiDoc is not null && uiDoc.Document.GetHashCode() != _doc.GetHashCode())
            RenbeRia.ModPlus.UiApplication.OpenAndActivateDocument(_doc.PathName);

        // Только элементы связанных моделей
        if (clashObject.LinkElementIds.All(le => le.HostElementId == ElementId.InvalidElementId))
        {
            // Linked elements are selected as references built in the link document and converted
            // with CreateLinkReference, because their ids do not exist in this document.
            List<Reference> referenceList = new();
            foreach (var linkElementId in clashObject.LinkElementIds)
            {
                RevitLinkInstance linkInstance = (RevitLinkInstance)_doc.GetElement(linkElementId.LinkInstanceId);
                Element linkedElement = linkInstance.GetLinkDocument().GetElement(linkElementId.LinkedElementId);
                Reference linkedElementReference = new Reference(linkedElement);
                referenceList.Add(linkedElementReference.CreateLinkReference(linkInstance));
            }

            RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetReferences(referenceList);
            // Returning here keeps the link-only case out of the id selection below, which takes
            // host entries only; in a mixed set, the linked entries are left out of the selection.
            return;
        }

        // Только хост-элементы
        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
            clashObject.LinkElementIds
                .Where(le => le.HostElementId != ElementId.InvalidElementId)
                .Select(le => le.HostElementId)
                .ToList());
    }

    public void LocaliseOnView(ClashResult clashResult, View3D view3D)
    {
        using Transaction transaction = new(_doc, Language.GetItem("h6"));
        transaction.Start();

        // Локализация
        LocaliseOnViewInternal(clashResult, view3D);

        transaction.Commit();
    }

    private void LocaliseOnViewInternal(ClashResult clashResult, View3D view3D)
    {
        // Every entry of every clash object adds its corner points; with no entries the list is
        // empty, and the LINQ Min and Max in CreateIncludingBox throw.
        List<XYZ> allPoints = clashResult.ClashObjects
            .SelectMany(co => co.LinkElementIds)
            .SelectMany(GetCornersInGlobalCoordinates).ToList();
        var box = CreateIncludingBox(allPoints);

        view3D.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

        // The eye is at the origin, with up (1,1,2) and forward (1,1,-1); these are perpendicular
        // since 1+1-2 = 0, and the view looks down toward +X+Y.
        var sectionBoxOrientation = new ViewOrientation3D(
            new XYZ(0, 0, 0),
            new XYZ(1, 1, 2).Normalize(),
            new XYZ(1, 1, -1).Normalize());

        view3D.SetSectionBox(box);
        view3D.SetOrientation(sectionBoxOrientation);
    }
    
    /// <summary>
    ///  Создаёт охватывающую рамку секционного бокса
    /// </summary>
    private BoundingBoxXYZ CreateIncludingBox(List<XYZ> points)
    {
        // Builds an axis-aligned box from per-axis extremes; for points (0,5,1) and (3,2,4), Min
        // is (0,2,1) and Max is (3,5,4).
        return new BoundingBoxXYZ
        {
            Min = new XYZ(points.Min(p=>p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
            Max = new XYZ(points.Max(p=>p.X), points.Max(p => p.Y), points.Max(p => p.Z))
        };
    }

    public void IsolateOnView(ClashResult clashResult, View3D view3D, bool isIsolatedState)
    {
        using Transaction transaction = new Transaction(_doc, Language.GetItem("h7"));
        transaction.Start();
        // The temporary mode is always cleared, so a call with isIsolatedState true only ends the
        // isolation.
        view3D.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

        if (!isIsolatedState)
        {
            // Изоляция элементов
            if (view3D.IsSectionBoxActive)
            {
                // The section box is refitted only when the view already shows one.
                LocaliseOnViewInternal(clashResult, view3D);
            }

            _doc.Regenerate();
            view3D.IsolateElementsTemporary(
                clashResult.ClashObjects
                .SelectMany(co => co.LinkElementIds)
                .Select(GetHighLevelElementId).ToList());
        }

        transaction.Commit();
    }
    
    private ElementId GetHighLevelElementId(LinkElementId linkElementId)
    {
        if (linkElementId.HostElementId != ElementId.InvalidElementId)
        {
            // хост
            var e = _doc.GetElement(linkElementId.HostElementId);
            // Sub-elements map to their owner so that isolation keeps the whole element: a stairs
            // run or landing maps to its stairs, a mullion to its host, and a stacked wall member
            // to its stacked wall.
            return e switch
            {
                StairsRun stairsRun => stairsRun.GetStairs().Id,
                StairsLanding stairsLanding => stairsLanding.GetStairs().Id,
                Mullion mullion => mullion.Host.Id,
                Wall wall => wall.IsStackedWallMember ? wall.StackedWallOwnerId : wall.Id,
                _ => e.Id
            };
        }

        // связанный элемент
        // возвращаем Id связи, так как элемента будет нет
        return linkElementId.LinkInstanceId;
    }

    /// <summary>
    /// Возвращает угловые точки габаритов элемента в глобальных координатах
    /// </summary>
    private IEnumerable<XYZ> GetCornersInGlobalCoordinates(LinkElementId leid)
    {
        // из текущего документа
        if (leid.HostElementId != ElementId.InvalidElementId)
        {
            // Host elements give only the model bounding box Min and Max, used as they are in this
            // document's coordinates.
            var bb =_doc.GetElement(leid.HostElementId).get_BoundingBox(null);
            return new[] { bb.Min, bb.Max };
        }
        
        // из документа связи
        RevitLinkInstance linkInstance = (RevitLinkInstance)_doc.GetElement(leid.LinkInstanceId);
        // Four corners of the linked box are mapped by the link instance transform, so a moved or
        // rotated link yields points in host coordinates; ToList applies the transform once.
        Transform transform = linkInstance.GetTransform();
        var boundingBox = linkInstance.GetLinkDocument().GetElement(leid.LinkedElementId).get_BoundingBox(null);
        return new[]
        {
            boundingBox.Min, new XYZ(boundingBox.Max.X, boundingBox.Min.Y, boundingBox.Min.Z),
            new XYZ(boundingBox.Min.X, boundingBox.Max.Y, boundingBox.Min.Z), boundingBox.Max
        }.Select(p => transform.OfPoint(p)).ToList();
    }
}
