using System.Collections.Generic;

namespace syriRix.Models
{
    /// <summary>
    /// MEP element (curve or family instance) whose connectors are looked up by position
    /// </summary>
    internal interface IMEPElement
    {
        /// <summary>
        /// Connectors that are not connected to anything
        /// </summary>
        IEnumerable<ConnectorWrapper> GetUnusedConnectors();

        /// <summary>
        /// Connected end connectors outside the electrical domain
        /// </summary>
        IEnumerable<ConnectorWrapper> GetUsedConnectors();
    }
}
