using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using ModPlusAPI.Windows;

namespace elraBex.Models;

/// <summary>
/// Rectangular profile
/// </summary>
public class RectangularProfile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RectangularProfile"/> class.
    /// </summary>
    public RectangularProfile()
    {
    }
        
    /// <summary>
    /// Initial rectangle
    /// </summary>
    public List<Line> Rectangle { get; private set; }

    /// <summary>
    /// Horizontal line
    /// </summary>
    public Line HorizontalLine { get; private set; }

    /// <summary>
    /// Vertical line
    /// </summary>
    public Line VerticalLine { get; private set; }

    /// <summary>
    /// Create rectangular profile
    /// </summary>
    /// <param name="beamGeometry">Beam geometry</param>
    /// <returns>Profile</returns>
    public static RectangularProfile CreateRectangularProfile(AdvancedBeamGeometry beamGeometry)
    {
        // plane for calculation
        Plane plane = Plane.CreateByOriginAndBasis(
            beamGeometry.LongitudinalCentroidLine.GetCenterPoint(),
            beamGeometry.FaceOrientation,
            beamGeometry.LongitudinalCentroidLine.Direction.CrossProduct(beamGeometry.FaceOrientation));

        // Every tessellated point of the profile is taken in plane coordinates (U along
        // FaceOrientation, V along axis × FaceOrientation) to get the bounding rectangle.
        List<double> uList = new List<double>();
        List<double> vList = new List<double>();

        // get min and max u and v
        foreach (Curve loop in beamGeometry.ProfileCurveLoop)
        {
            foreach (XYZ point in loop.Tessellate())
            {
                plane.Project(point, out UV uv, out double _);
                uList.Add(uv.U);
                vList.Add(uv.V);
            }
        }

        // Min and Max throw if the profile loop yields no points.
        double minU = uList.Min();
        double maxU = uList.Max();
        double minV = vList.Min();
        double maxV = vList.Max();

        // The corners go round the rectangle in order: Rectangle[0] runs along V at minU, and
        // Rectangle[1] runs along U at maxV.
        var uv1 = new UV(minU, minV);
        var uv2 = new UV(minU, maxV);
        var uv3 = new UV(maxU, maxV);
        var uv4 = new UV(maxU, minV);

        // create lines
        var point1 = plane.Origin + uv1.U * plane.XVec + uv1.V * plane.YVec;
        var point2 = plane.Origin + uv2.U * plane.XVec + uv2.V * plane.YVec;
        var point3 = plane.Origin + uv3.U * plane.XVec + uv3.V * plane.YVec;
        var point4 = plane.Origin + uv4.U * plane.XVec + uv4.V * plane.YVec;

        RectangularProfile profile = new RectangularProfile
        {
            Rectangle =
            [
                Line.CreateBound(point1, point2),
                Line.CreateBound(point2, point3),
                Line.CreateBound(point3, point4),
                Line.CreateBound(point4, point1)
            ]
        };

        // Hand × Face gives the direction taken as vertical in the section.
        XYZ handNormalVector = beamGeometry.HandOrientation.CrossProduct(beamGeometry.FaceOrientation);
        // The fallbacks Rectangle[0] and Rectangle[1] are a V edge and a U edge, so the two lines
        // stay perpendicular even when no edge matches the orientation vectors.
        profile.VerticalLine = profile.Rectangle.FirstOrDefault(l => l.IsParallelTo(handNormalVector, 1e-09))
            ?? profile.Rectangle[0]; // in case there is no vertical line
        profile.HorizontalLine = profile.Rectangle.FirstOrDefault(l => l.IsParallelTo(beamGeometry.HandOrientation, 1e-09))
            ?? profile.Rectangle[1]; // in case there is no horizontal line

        // горизонтальная прямая разворачивается, если оси профиля не образуют правую тройку
        // с направлением продольной оси
        if (Math.Abs(beamGeometry.LongitudinalCentroidLine.Direction.CrossProduct(profile.HorizontalLine.Direction)
                         .DotProduct(profile.VerticalLine.Direction) - 1) > 0.0001)
        {
            profile.HorizontalLine = profile.HorizontalLine.GetSwapped();
        }

        return profile;
    }
}
