namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Wrappers;

public class BoundingBoxService : IBoundingBoxService
{
    public Outline GetOutLine(Wrapper element, double extraSize, RevitLinkInstance? revitLinkInstance = null)
    {
        BoundingBoxXYZ bb = element.RevitElement.get_BoundingBox(null);

        //точки линий нужны в видимых координатах,
        //поэтому, если элемент в ссылке, переходим в видимые координаты
        Transform transform = revitLinkInstance?.GetTotalTransform();

        // Both corners go through the inverse link transform; the result only stays axis-aligned
        // when the link is not rotated.
        XYZ min = transform is null ? bb.Min : transform.Inverse.OfPoint(bb.Min);
        XYZ max = transform is null ? bb.Max : transform.Inverse.OfPoint(bb.Max);

        Line line = GeometryUtils.GetExtended(Line.CreateBound(min, max), extraSize);
        return new Outline(line.GetEndPoint(0), line.GetEndPoint(1));
    }
}
