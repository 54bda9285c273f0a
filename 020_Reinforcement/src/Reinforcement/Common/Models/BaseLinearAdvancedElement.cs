/*
 * Models a straight structural element through its location line, width and up direction, which
 * derived classes supply along with its solid, id and dependent solids. From these the base builds
 * a plane through the axis, two lines offset to the element's side faces, and a union of its own
 * solid with the dependent solids. The plane and the union solid are cached on first use and never
 * reset by the base. StillExists looks the id up in the active document.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Reinforcement.Common.Models.Intersections;

namespace Reinforcement.Common.Models;

public abstract class BaseLinearAdvancedElement : ModPlusAPI.Mvvm.ObservableObject, IAdvancedElement
{
    /// <summary>
    /// Null until GetUnionSolid first runs, then holds its result.
    /// </summary>
    protected Solid _unionSolid;
    /// <summary>
    /// Null until LocationPlane is first read.
    /// </summary>
    protected Plane _locationPlane;

    public abstract Line LocationLine { get; }

    public Plane LocationPlane
    {
        get
        {
            if (_locationPlane is not null) return _locationPlane;
            // The normal is Direction × UpDirection, so the plane holds both the axis and the up
            // direction; e.g. direction (1,0,0) and up (0,0,1) give normal (0,-1,0).
            _locationPlane = Plane.CreateByNormalAndOrigin(LocationLine.Direction.CrossProduct(UpDirection), LocationLine.Origin);
            return _locationPlane;
        }
    }

    public BaseIntersection AdvancedEnd0Intersection { get; protected set; }

    public BaseIntersection AdvancedEnd1Intersection { get; protected set; }

    public List<BaseIntersection> CrossIntersectionsWithThisWall { get; } = new List<BaseIntersection>();

    public List<Line> OffsetLocationLines
    {
        get
        {
            var startPoint = LocationLine.GetEndPoint(0);
            var endPoint = LocationLine.GetEndPoint(1);
            // Unit-length only when Direction and UpDirection are perpendicular unit vectors;
            // otherwise the offsets come out shorter than Width / 2.
            var xyz = LocationLine.Direction.CrossProduct(UpDirection);
            // A new pair is built on each read: the first line is shifted by +Width/2 along xyz,
            // the second by -Width/2; e.g. width 0.5, direction x, up z gives y = -0.25 and y =
            // +0.25.
            return new List<Line>
            {
                Line.CreateBound(
                    startPoint + (xyz * (Width / 2)), 
                    endPoint + (xyz * (Width / 2))),
                Line.CreateBound(
                    startPoint - (xyz * (Width / 2)), 
                    endPoint - (xyz * (Width / 2)))
            };
        }
    }

    public abstract double Width { get; }

    public abstract ElementId Id { get; }

    public abstract Element Element { get; }

    public Solid GetUnionSolid()
    {
        // Dependent solids are unioned in turn onto the element's own solid; later changes to them
        // are not seen until a derived class clears _unionSolid.
        if (_unionSolid is null)
        {
            var unionSolid = Solid;
            foreach (var advancedElement in GetDependedSolids())
            {
                unionSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                    unionSolid,
                    advancedElement,
                    BooleanOperationsType.Union);
            }

            _unionSolid = unionSolid;
        }

        return _unionSolid;
    }

    public abstract Solid Solid { get; }

    public bool StillExists()
    {
        // Returns false once the element has been deleted from the active document.
        return RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(Id) is not null;
    }

    public abstract XYZ UpDirection { get; }

    public abstract double GetDetailBindingInFt(RebarBarType rebarBarType);

    public abstract int GetIntersectionDetailsEndCover();

    protected abstract IEnumerable<Solid> GetDependedSolids();

    public abstract void ClearAnalysisCache();
}
