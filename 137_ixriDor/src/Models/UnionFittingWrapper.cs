/*
 * Merges two MEP curves that meet at a joint into one continuous curve, either across a union
 * fitting or across a bare joint given by two curve wrappers and a point. Both constructors fix a
 * midpoint that later decides which curve ends where. UnionMepCurvs resolves the two curves, picks
 * one to stretch and one to delete, and does the deletions, the stretch and the reconnection
 * inside one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using RenbeRia;
using RenbeRia.Utils;

namespace ixriDor.Models;

public class UnionFittingWrapper
{
    private readonly ElementId _id;
    /// <summary>
    /// True only for the constructor without a fitting; then there is no fitting element to delete.
    /// </summary>
    private readonly bool _isEmpty;
    private readonly FamilyInstance _familyInstance;
    private readonly XYZ _midlePoint;
    private readonly MepCurveWrapper _mepCurve1;
    private readonly MepCurveWrapper _mepCurve2;

    /// <summary>
    /// Taken from the active UI document when the object is constructed, so a document must be open
    /// at that point.
    /// </summary>
    private readonly Document _doc = ModPlus.UiApplication.ActiveUIDocument.Document;

    public UnionFittingWrapper(FamilyInstance fi)
    {
        _id = fi.Id;
        _familyInstance = fi;
        _midlePoint = GetMidlePoint(fi);
    }

    public UnionFittingWrapper(MepCurveWrapper mepCurve1, MepCurveWrapper mepCurve2, XYZ connectPoint)
    {
        _isEmpty = true;
        _mepCurve1 = mepCurve1;
        _mepCurve2 = mepCurve2;
        _midlePoint = connectPoint;
    }

    public void UnionMepCurvs()
    {
        MepCurveWrapper mepCurve1 = null;
        MepCurveWrapper mepCurve2 = null;

        // A stored wrapper may point to an element that has since been deleted. In that case a
        // replacement is found through the curve still connected at the nearest connector to the
        // midpoint. If either curve can't be resolved, nothing is changed.
        if (_isEmpty)
        {
            if (_mepCurve1.MepCurve.IsValidObject)
            {
                mepCurve1 = _mepCurve1;
            }
            else
            {
                Connector connectorForMepCurve1 =
                    _mepCurve2.MepCurve.GetNearestConnector(_midlePoint).AllRefs.OfType<Connector>().FirstOrDefault(
                        c => c.Owner.Id != _mepCurve2.Id);
                if (connectorForMepCurve1 != null)
                {
                    mepCurve1 = new MepCurveWrapper((MEPCurve)connectorForMepCurve1.Owner);
                }
            }

            if (_mepCurve2.MepCurve.IsValidObject)
            {
                mepCurve2 = _mepCurve2;
            }
            else
            {
                Connector connectorForMepCurve2 =
                    _mepCurve1.MepCurve.GetNearestConnector(_midlePoint).AllRefs.OfType<Connector>().FirstOrDefault(
                        c => c.Owner.Id != _mepCurve1.Id);
                if (connectorForMepCurve2 != null)
                {
                    mepCurve2 = new MepCurveWrapper((MEPCurve)connectorForMepCurve2.Owner);
                }
            }

            if (mepCurve1 == null || mepCurve2 == null)
            {
                return;
            }
        }
        else
        {
            var mepCurves = GetMepCurvs();
            // Exactly two rigid curves must be attached to the fitting; otherwise the call does
            // nothing.
            if (mepCurves.Count != 2)
            {
                return;
            }

            mepCurve1 = mepCurves[0];
            mepCurve2 = mepCurves[1];
        }

        XYZ endPoint;

        MepCurveWrapper extendCurve;
        MepCurveWrapper secondCurve;
        bool assignProperties = true;

        // For curves in the same direction, the one whose start is farther from the midpoint ends
        // at the joint. That curve is stretched to the other curve's end point.
        if (mepCurve1.Direction.IsAlmostEqualTo(mepCurve2.Direction))
        {
            if (mepCurve1.StartPoint.DistanceTo(_midlePoint) >
                mepCurve1.EndPoint.DistanceTo(_midlePoint))
            {
                endPoint = mepCurve2.EndPoint;
                extendCurve = mepCurve1;
                secondCurve = mepCurve2;
            }
            else
            {
                endPoint = mepCurve1.EndPoint;
                extendCurve = mepCurve2;
                secondCurve = mepCurve1;
            }
        }
        else
        {
            // Otherwise the overall span between the furthest points sets the direction. The curve
            // already running along that direction is the one extended. It goes to the far point
            // it doesn't already end at, and that choice also sets the flag passed to
            // StretchToPoint.
            var furthestPoints = mepCurve1.Curve.GetFurthestPoints(mepCurve2.Curve);
            var line = (furthestPoints.Item2 - furthestPoints.Item1).Normalize();

            (secondCurve, extendCurve) = mepCurve1.Direction.IsAlmostEqualTo(line)
                ? (mepCurve2, mepCurve1)
                : (mepCurve1, mepCurve2);

            if (!extendCurve.EndPoint.IsAlmostEqualTo(furthestPoints.Item2))
            {
                endPoint = furthestPoints.Item2;
                assignProperties = true;
            }
            else
            {
                endPoint = furthestPoints.Item1;
                assignProperties = false;
            }
        }

        // The deleted curve's far connector is the one farther from the midpoint. Any End
        // connector of another element attached there is captured before the transaction, because
        // the curve's connectors are gone once it is deleted.
        var opositeConnector = secondCurve.FirstConnector.Origin.DistanceTo(_midlePoint) >
                              secondCurve.SecondConnector.Origin.DistanceTo(_midlePoint)
            ? secondCurve.FirstConnector
            : secondCurve.SecondConnector;

        var optionalConnector = opositeConnector.AllRefs.OfType<Connector>().FirstOrDefault(c =>
            c.Owner.Id != opositeConnector.Owner.Id && c.ConnectorType == ConnectorType.End);

        using (Transaction t = new Transaction(_doc, "Union"))
        {
            t.Start();

            if (!_isEmpty)
            {
                _doc.Delete(_id);
            }

            // The curve may already be gone, for example when it was removed by deleting the
            // fitting.
            if (_doc.GetElement(secondCurve.Id) != null)
                _doc.Delete(secondCurve.Id);
            
            extendCurve.StretchToPoint(endPoint, assignProperties);

            // Restores the link the deleted curve had at its far end, if that connector is still
            // free.
            if (optionalConnector != null && !optionalConnector.IsConnected)
                extendCurve.SecondConnector.ConnectTo(optionalConnector);
            
            t.Commit();
        }
    }

    /// <summary>
    /// Averages the first and last connectors' origins; for example, origins (0,0,0) and (0.2,0,0)
    /// give (0.1,0,0).
    /// </summary>
    private XYZ GetMidlePoint(FamilyInstance fi)
    {
        var connectors = fi.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToList();
        return (connectors.First().Origin + connectors.Last().Origin) / 2;
    }

    private IList<MepCurveWrapper> GetMepCurvs()
    {
        var mepCurves = new List<MepCurveWrapper>();
        foreach (Connector c in _familyInstance.MEPModel.ConnectorManager.Connectors)
        {
            foreach (Connector connectedConnector in c.AllRefs)
            {
                // Flexible curves and insulation or lining elements are left out, so only rigid
                // pipes and ducts count toward the required pair.
                if (connectedConnector.Owner is MEPCurve { } mepCurve and not
                    (FlexDuct or FlexPipe or InsulationLiningBase))
                {
                    mepCurves.Add(new MepCurveWrapper(mepCurve));
                }
            }
        }

        return mepCurves;
    }
}
