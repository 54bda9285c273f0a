/*
 * Wraps an MEP family instance, gathering its non-electrical connectors once, at construction,
 * into the unused and used lists that the IMEPElement methods return as they are. Unlike
 * MepCurveWrapper, later connection changes are not seen until a new wrapper is created.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using RenbeRia.Utils;

namespace syriRix.Models
{
    internal class MepFamilyWrapper : IMEPElement
    {
        public MepFamilyWrapper(FamilyInstance familyInstance)
        {
            Element = familyInstance;
            Id = familyInstance.Id;
            FamilyInstance = familyInstance;
            UnusedConnectors = new List<ConnectorWrapper>();
            UsedConnectors = new List<ConnectorWrapper>();
            // Every unused non-electrical connector is included, whatever its connector type.
            foreach (var connector in familyInstance.MEPModel.ConnectorManager.UnusedConnectors.OfType<Connector>()
                .Where(c => c.Domain != Domain.DomainElectrical))
            {
                UnusedConnectors.Add(new ConnectorWrapper(connector));
            }

            // Only end connectors that are connected are counted as used, so the two lists can
            // differ in more than their connection state.
            foreach (var connector in familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                .Where(c => c.ConnectorType == ConnectorType.End && c.Domain != Domain.DomainElectrical && c.IsConnected))
            {
                UsedConnectors.Add(new ConnectorWrapper(connector));
            }
        }

        public Element Element { get; }

        public ElementId Id { get; }

        public FamilyInstance FamilyInstance { get; }

        public List<ConnectorWrapper> UnusedConnectors { get; }

        public List<ConnectorWrapper> UsedConnectors { get; }

        public IEnumerable<ConnectorWrapper> GetUnusedConnectors() => UnusedConnectors;

        public IEnumerable<ConnectorWrapper> GetUsedConnectors() => UsedConnectors;
    }
}
