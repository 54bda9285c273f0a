/*
 * Finds tap fittings in the document and reports each end connector whose profile shape or size
 * differs from the connector it is joined to. CollectTaps gathers the family instances that
 * FittingUtils classifies as taps. Analyze then checks one tap and returns its mismatches, or an
 * empty list when the tap has no connector manager.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Enums;
using zenneTec.Models;
using zenneTec.Utils;

namespace zenneTec.Services
{
    public class TapSizeAnalyzeService : BaseService
    {
        public List<FamilyInstance> CollectTaps() =>
            new FilteredElementCollector(Document)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType()
                .OfType<FamilyInstance>()
                .Where(f => FittingUtils.GetJunctionKind(f) == JunctionKind.Tap)
                .ToList();

        public List<TapSizeMismatch> Analyze(FamilyInstance tap)
        {
            var result = new List<TapSizeMismatch>();
            if (tap.MEPModel?.ConnectorManager is null)
                return result;

            foreach (var connector in tap.MEPModel.ConnectorManager.Connectors.OfType<Connector>())
            {
                // ConnectorType is a flag set, so the mask keeps any connector whose type includes
                // End.
                if (!IsEndConnector(connector))
                    continue;

                var refConnector = connector.GetRefConnector();
                if (refConnector is null)
                    continue;

                // Because && short-circuits, sizes are read only when the shapes match. The joined
                // connector's values come from GetSizeValuesAlignedTo(connector) before
                // AreSizesEqual compares them.
                var consistent =
                    connector.Shape == refConnector.Shape &&
                    ConnectorUtils.AreSizesEqual(
                        connector.GetSizeValues().ToArray(),
                        refConnector.GetSizeValuesAlignedTo(connector));
                if (consistent)
                    continue;

                result.Add(new TapSizeMismatch(tap.Id, connector.Id, connector.Shape));
            }

            return result;
        }

        private static bool IsEndConnector(Connector connector) =>
            (connector.ConnectorType & ConnectorType.End) == ConnectorType.End;
    }
}
