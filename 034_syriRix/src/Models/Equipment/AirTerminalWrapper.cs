/*
 * Wraps a Revit air terminal and exposes its id, name and connectors. The set of unconnected
 * connectors is captured once, when the object is built, while `GetAllConnectors` reads the live
 * connector manager on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using syriRix.Abstractions;
using syriRix.Models.MepCurves;
using syriRix.Utils;

namespace syriRix.Models.Equipment
{
    internal class AirTerminalWrapper : IMEPElement
    {
        private readonly AirTerminal _terminal;

        public AirTerminalWrapper([NotNull] AirTerminal terminal)
        {
            _terminal = terminal;
            Id = _terminal.Id;
            Name = _terminal.Name;

            // ReSharper disable once PossibleMultipleEnumeration
            UnusedConnectors = GetAllConnectors().Where(c => c.IsConnected == false).ToArray();
        }

        public ElementId Id { get; }

        public string Name { get; }

        public IReadOnlyCollection<ConnectorWrapper> UnusedConnectors { get;  }

        public IReadOnlyCollection<ConnectorWrapper> GetAllConnectors() => _terminal.MEPModel.ConnectorManager.GetConnectors();
    }
}
