/*
 * Lets the user rubber-band a segment from a picked start point and finds where it crosses drawing
 * boundaries, ordered from the segment start, for dimensioning by the shared DimensionService. The
 * base constructor prompts for the start point. Each drag sample then moves the segment end,
 * intersections are recomputed, and the preview draws the dimensions and the segment.
 * AcceptCurrentPoint makes the current end the start of the next segment.
 */
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.Services;
using solnoriaDimByLine.Utils;
using ModPlusAPI;

namespace solnoriaDimByLine.Jig;

/// <summary>
/// Выбор граничных линий для простановки размеров
/// </summary>
public class LineIntersectionJig : BaseDimensionJig
{
    /// <summary>
    /// Initialised before the base constructor runs; its last item is the start of the dragged
    /// segment.
    /// </summary>
    private List<Point3d> _points = [];

    private Point3d _currentPoint;
    private List<Point3d> _intersectionPoints;

    /// <summary>
    /// Выбор граничных линий для простановки размеров
    /// </summary>
    public LineIntersectionJig(DimensionService dimensionService, Configuration configuration)
        : base(dimensionService, configuration)
    {
        _points.Add(StartPoint);
        // The end starts offset by (50, 50, 0), so the first direction checked in
        // IsSignificantCursorChange is not a zero vector.
        _currentPoint = StartPoint.Add(new Vector3d(50, 50, 0));
        _intersectionPoints = [];
    }

    #region Public properties
    /// <summary>
    /// Точки, которые были пересечены
    /// </summary>
    public List<Point3d> IntersectionPoints => _intersectionPoints;
    #endregion

    #region Public methods
    /// <inheritdoc />
    protected override SamplerStatus SamplerCore(Point3d currentPoint)
    {
        _currentPoint = currentPoint;
        return SamplerStatus.OK;
    }

    /// <inheritdoc />
    protected override void InitializeStartGeometryCore()
    {
        var ed = Application.DocumentManager.MdiActiveDocument.Editor;
        var userInput = new PromptPointOptions($"\n{Language.GetItem("msg1")}")
        {
            AllowNone = true
        };
        var getPointResult = ed.GetPoint(userInput);
        if (getPointResult.Status != PromptStatus.OK)
        {
            // StartPoint stays at its default, and the handler ends the command on this flag.
            IsCanceledByUser = true;
        }
        else
        {
            StartPoint = getPointResult.Value;
            BasePoint = StartPoint;
        }
    }

    /// <summary>
    /// Принять текущую точку
    /// </summary>
    public void AcceptCurrentPoint()
    {
        _points = [_currentPoint];
        BasePoint = _currentPoint;
    }

    /// <inheritdoc />
    protected override void UpdateIntersections()
    {
        var segmentStart = _points.Last();
            
        // Sorting by distance from the segment start orders the points along the segment, e.g.
        // crossings at 3, 12 and 7 units come out 3, 7, 12.
        _intersectionPoints = EntityUtils.FindIntersections(new Line(segmentStart, _currentPoint), Configuration)
            .OrderBy(pt => segmentStart.DistanceTo(pt))
            .ToList();
    }

    /// <inheritdoc />
    protected override void DrawDimensionPreview(WorldDraw draw)
    {
        // DimLinePoint stays null until a location is chosen.
        DimensionService.UpdateAndDraw(draw, _intersectionPoints, Configuration.GroupDimensions, DimLinePoint);

        if (draw.Geometry == null) return;

        var segmentStart = _points.Last();
        using var geomLine = new Line(segmentStart, _currentPoint);
        draw.Geometry.Draw(geomLine);
    }

    /// <inheritdoc />
    protected override bool IsSignificantCursorChange(Point3d cursorPoint)
    {
        // Direction is measured from the first picked point, not from the last accepted one.
        var dirVector = StartPoint.GetVectorTo(_currentPoint);
        var dirVectorCursor = StartPoint.GetVectorTo(cursorPoint);
        // A cursor on the start point gives no direction and is ignored.
        if (dirVectorCursor.Length < Tolerance.Global.EqualPoint)
            return false;
            
        if (JigHelper.IsOrthoOrPolarEnabled())
            return true;

        var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
        var initialAngle = dirVector.AngleOnPlane(plane);
        var cursorAngle = dirVectorCursor.AngleOnPlane(plane);

        double delta = System.Math.Abs(cursorAngle - initialAngle) * 180 / System.Math.PI; // В градусах
        return delta >= 0.25 * System.Math.PI / 180 || _currentPoint.DistanceTo(cursorPoint) >= GetMinRedrawStep();
    }
    #endregion
}
