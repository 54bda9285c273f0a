namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using lanvaZo.Wrappers;

/// <summary>
/// Solid and face queries used to find wall faces and build profile curves.
/// </summary>
public interface ISolidGeometryService
{
    IList<Line> GetLinesFromSolid(Solid solid);

    /// <summary>
    /// Выборка ближайшей грани стены к точке
    /// </summary>
    /// <param name="locationPoint">
    /// Точка для определения ближайшей грани
    /// </param>
    /// <param name="wall">
    /// Элемент стены
    /// </param>
    /// <returns>
    /// Грань стены
    /// </returns>
    Face? GetClosedWallFaceByPoint(XYZ locationPoint, WallWrapper wall);

    /// <summary>
    /// Формирование кривой из точек солида
    /// </summary>
    Curve? GetWallCurveFromSolidPoints(WallWrapper wallWrapper, XYZ locationPoint);

    /// <summary>
    /// Выборка вертикальных граней солида формы
    /// </summary>
    List<Face> GetVerticalFaces(Solid solid);

    /// <summary>
    /// Формирование кривой из вертикальных точек
    /// </summary>
    Curve? GetCurveAtLevel(Face face, double z);
}
