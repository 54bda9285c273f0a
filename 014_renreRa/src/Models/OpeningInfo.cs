/*
 * Holds the data gathered for one wall opening and, from its solids, finds a plane through the
 * middle of a door leaf. The constructor copies host-wall values from the WallWrapper it is given
 * and starts the face and solid lists empty, so callers must fill Solids before asking for a
 * plane. GetDoorLeafPlane first has TryGetDoorLeafSolid score each solid by the extents of its
 * edge endpoints and keep the best one. It then has CreateDoorLeafPlane build a plane facing
 * outsideVector at that solid's mid-depth, and it returns null when no solid passes the filters.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace renreRa.Models;

public class OpeningInfo
{
    public OpeningInfo(
        ElementId elementId,
        XYZ perpendicularVector,
        WallWrapper wall,
        bool isWindow,
        bool hasTwoRooms,
        XYZ faceOrientation)
    {
        ElementId = elementId;
        PerpendicularVector = perpendicularVector;
        Wall = wall.Wall;
        WallWidth = wall.Width;
        // WallIds starts holding only the host wall's id; the set can grow later, while the other
        // wall fields keep the host wall's values.
        WallIds = new HashSet<ElementId> { wall.Id };
        WallName = wall.WallType.Name;
        IsWindow = isWindow;
        HasTwoRooms = hasTwoRooms;
        FaceOrientation = faceOrientation;
        // These lists have no setters but can be changed, so they start empty here and are filled
        // in place by code outside this class.
        BaseWallVerticalFaces = new List<PlanarFace>();
        BoundWallsVerticalFaces = new List<PlanarFace>();
        HorizontalFaces = new List<PlanarFace>();
        Solids = new List<Solid>();
        IsFromLink = wall.IsFromLink;
    }

    public ElementId ElementId { get; }

    
    public Wall Wall { get; }

    
    public XYZ PerpendicularVector { get; }

    
    public double WallWidth { get; set; }

    
    public double WallWidthInsideRoom { get; set; }

    
    public HashSet<ElementId> WallIds { get; }

    
    public string WallName { get; }

    
    public bool IsFromLink { get; }

    
    public List<PlanarFace> BaseWallVerticalFaces { get; }

    
    public List<PlanarFace> BoundWallsVerticalFaces { get; }

    
    public List<PlanarFace> HorizontalFaces { get; }

    
    public CurveLoop CurveLoop { get; set; }

    public List<Solid> Solids { get; }

    
    public bool HasTwoRooms { get; }

    
    public bool IsWindow { get; }

    
    public XYZ FaceOrientation { get; }

    
    public XYZ Center { get; init; }

    
    public Solid ExtendedOpeningSolid { get; set; }


    public Plane? GetDoorLeafPlane(XYZ outsideVector)
    {
        if (!TryGetDoorLeafSolid(outsideVector, out Solid? bestSolid))
            return null;

        return CreateDoorLeafPlane(bestSolid!, outsideVector);
    }

    private bool TryGetDoorLeafSolid(XYZ outsideVector, out Solid? bestSolid)
    {
        bestSolid = null;

        if (Solids == null || Solids.Count == 0)
            return false;

        if (PerpendicularVector == null)
            return false;

        // This gives the horizontal direction across the opening. For example, outsideVector
        // (0,1,0) crossed with Z gives (1,0,0). If outsideVector is nearly vertical the cross
        // product is close to zero, so BasisX is used instead.
        var alongOpening = outsideVector.CrossProduct(XYZ.BasisZ);
        alongOpening = alongOpening.GetLength() < 1e-4
            ? XYZ.BasisX
            : alongOpening.Normalize();

        // Starting at negative infinity means the first solid that passes every filter becomes the
        // best one.
        double maxScore = double.NegativeInfinity;

        foreach (var solid in Solids)
        {
            if (solid == null)
                continue;

            if (solid.Edges.IsEmpty || solid.HasVolume() == false)
                continue;

            bool hasPoints = false;

            double minPerp = double.PositiveInfinity;
            double maxPerp = double.NegativeInfinity;
            double minAlong = double.PositiveInfinity;
            double maxAlong = double.NegativeInfinity;
            double minZ = double.PositiveInfinity;
            double maxZ = double.NegativeInfinity;

            // The extents come only from edge endpoints, so for curved edges they approximate the
            // solid's box in the outside, across and vertical directions.
            void Track(XYZ pt)
            {
                hasPoints = true;

                var p = pt.DotProduct(outsideVector);
                if (p < minPerp) minPerp = p;
                if (p > maxPerp) maxPerp = p;

                var a = pt.DotProduct(alongOpening);
                if (a < minAlong) minAlong = a;
                if (a > maxAlong) maxAlong = a;

                var z = pt.Z;
                if (z < minZ) minZ = z;
                if (z > maxZ) maxZ = z;
            }

            foreach (Edge edge in solid.Edges)
            {
                var curve = edge.AsCurve();
                var p0 = curve.GetEndPoint(0);
                var p1 = curve.GetEndPoint(1);
                Track(p0);
                Track(p1);
            }

            if (!hasPoints)
                continue;

            var perp = maxPerp - minPerp;
            var along = maxAlong - minAlong;
            var height = maxZ - minZ;

            // Solids that are flat in depth, height or width are skipped, and so is a zero box
            // volume, because they would break the division below.
            if (perp < 1e-4 || height < 1e-4)
                continue;

            if (along < 1e-4)
                continue;

            var bboxVolume = perp * along * height;
            if (bboxVolume < 1e-4)
                continue;

            var solidVolume = solid.Volume;
            var fill = solidVolume / bboxVolume;
            // Fill compares the real volume with the box volume, so sparse or strongly skewed
            // solids that fill less than 12% of their box are dropped.
            if (fill < 0.12)
                continue;

            // The score favours tall, wide, thin and solid shapes. A leaf 7 high, 3 wide and 0.15
            // deep with fill 0.9 scores 7*3/0.15*0.9 = 126, while a jamb 7 high, 0.2 wide and 0.5
            // deep with fill 0.8 scores only 2.24.
            var score = height * along / perp * fill;

            // A strict comparison means that on a tie the earlier solid in Solids is kept.
            if (score > maxScore)
            {
                maxScore = score;
                bestSolid = solid;
            }
        }

        if (bestSolid == null)
            return false;

        return true;
    }

    private Plane? CreateDoorLeafPlane(Solid bestSolid, XYZ outsideVector)
    {
        if (bestSolid == null || outsideVector == null)
        {
            return null;
        }

        var minPerp = double.PositiveInfinity;
        var maxPerp = double.NegativeInfinity;
        var centerSum = XYZ.Zero;
        var count = 0;

        // Each edge adds both of its endpoints, so shared vertices are counted several times and
        // the centroid is weighted by edge count.
        void TrackPoint(XYZ pt)
        {
            centerSum += pt;
            count++;

            var p = pt.DotProduct(outsideVector);

            if (p < minPerp)
                minPerp = p;

            if (p > maxPerp)
                maxPerp = p;
        }

        foreach (Edge edge in bestSolid.Edges)
        {
            var curve = edge.AsCurve();
            var p0 = curve.GetEndPoint(0);
            var p1 = curve.GetEndPoint(1);

            TrackPoint(p0);
            TrackPoint(p1);
        }

        if (count == 0)
            return null;

        var midPerp = (minPerp + maxPerp) / 2.0;

        var centerPoint = centerSum / count;

        var currentPerp = centerPoint.DotProduct(outsideVector);

        // This moves the centroid along outsideVector to the middle of the depth range. For
        // example, with a range of 2.0 to 2.2 and the centroid at 2.05, it shifts by 0.05 to 2.1.
        // The shift lands exactly on mid-depth only when outsideVector has unit length.
        var centerOnPlane = centerPoint + outsideVector * (midPerp - currentPerp);

        return Plane.CreateByNormalAndOrigin(outsideVector, centerOnPlane);
    }
}
