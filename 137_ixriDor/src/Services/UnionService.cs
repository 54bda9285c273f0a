using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using ixriDor.Models;
using ModPlusAPI;
using RenbeRia.Utils;

namespace ixriDor.Services;

/// <summary>
/// Сервис соединения линейных MEP-элементов: муфты на элементах и стыки элементов без муфт убираются, элементы
/// по обе стороны становятся одним
/// </summary>
public class UnionService
{
    /// <summary>
    /// The active document (the window that calls the service is modeless)
    /// </summary>
    private static Document Doc => RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

    /// <summary>
    /// Соединить элементы по муфтам и стыкам на них
    /// </summary>
    /// <param name="mepCurves">Элементы</param>
    public void Union(List<MepCurveWrapper> mepCurves)
    {
        var unions = new List<UnionFittingWrapper>();
        var fittings = new HashSet<ElementId>();
        var joints = new HashSet<(ElementId, ElementId)>();
        foreach (var mepCurve in mepCurves)
        {
            foreach (var connector in mepCurve.MepCurve.ConnectorManager.Connectors.OfType<Connector>().Where(c => c.ConnectorType == ConnectorType.End))
            {
                foreach (var other in connector.AllRefs.OfType<Connector>().Where(c => c.Owner.Id != mepCurve.Id))
                {
                    if (other.Owner is FamilyInstance { MEPModel: MechanicalFitting { PartType: PartType.Union } } fitting)
                    {
                        if (fittings.Add(fitting.Id))
                            unions.Add(new UnionFittingWrapper(fitting));
                    }
                    else if (other.Owner is MEPCurve otherCurve and not (FlexDuct or FlexPipe or InsulationLiningBase) &&
                             other.ConnectorType == ConnectorType.End &&
                             new MepCurveWrapper(otherCurve) is { } otherWrapper &&
                             otherWrapper.Direction.IsParallelTo(mepCurve.Direction) &&
                             !joints.Contains((otherCurve.Id, mepCurve.Id)) &&
                             joints.Add((mepCurve.Id, otherCurve.Id)))
                    {
                        // a joint of two runs on one axis without a fitting
                        unions.Add(new UnionFittingWrapper(mepCurve, otherWrapper, connector.Origin));
                    }
                }
            }
        }

        if (unions.Count == 0)
            return;

        using var transactionGroup = new TransactionGroup(Doc, Language.GetPluginLocalName(ModPlusConnector.Instance));
        transactionGroup.Start();
        unions.ForEach(u => u.UnionMepCurvs());
        transactionGroup.Assimilate();
    }
}
