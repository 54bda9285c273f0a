/*
 * Turns a curve into a sequence of lines by handing it and a sector count to a
 * CurveProcessorFactory that the service creates once and keeps.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using RenbeRia.Utils;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using lanvaZo.Extensions;
using lanvaZo.Strategies;
using System.Collections.Generic;
using Wrappers;

public class CurveGeometryService : ICurveGeometryService
{
    private readonly CurveProcessorFactory _curveProcessorFactory = new();

    /// <inheritdoc />
    public IEnumerable<Line> GetLines(Curve curve, int sectorCount)
    {
        return _curveProcessorFactory.ProcessCurve(curve, sectorCount);
    }
}
