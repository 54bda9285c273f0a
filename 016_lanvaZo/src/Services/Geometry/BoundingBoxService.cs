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
        // The element's own link transform takes the box into host coordinates, and the inverse
        // transform of the searched link takes it from there into that link's coordinates; the
        // result only stays axis-aligned when no link is rotated.
        Transform transform = element.LinkTransform;
        if (revitLinkInstance is not null)
            transform = revitLinkInstance.GetTotalTransform().Inverse.Multiply(transform ?? Transform.Identity);

        XYZ min = transform is null ? bb.Min : transform.OfPoint(bb.Min);
        XYZ max = transform is null ? bb.Max : transform.OfPoint(bb.Max);

        Line line = GeometryUtils.GetExtended(Line.CreateBound(min, max), extraSize);
        return new Outline(line.GetEndPoint(0), line.GetEndPoint(1));
    }
}
