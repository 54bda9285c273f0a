/*
 * Looks up the Guid of a loss method by its name among the servers registered with Revit's pipe or
 * duct fitting pressure drop external service. GetServerGuid uses the parameter to pick which of
 * the two services to search. On first use for that kind, GetLossMethods builds a cached list of
 * Guid and name pairs, calling GetServerById to get each server's name. ClearCache drops both
 * lists so that the next lookup reads the registry again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using fenlaLor.Utils;

namespace belviRex.Services
{
    /// <summary>
    /// Service for loss methods
    /// </summary>
    internal static class LossMethodsService
    {
        // list of coefficients
        private static List<LossCoef> _pipeLossCoefs;
        /// <summary>
        /// Each list stays null until the first lookup of its kind, then is reused until
        /// ClearCache, so servers registered in between are not seen.
        /// </summary>
        private static List<LossCoef> _ductLossCoefs;

        /// <summary>Clear cache variables</summary>
        public static void ClearCache()
        {
            // Setting both lists back to null makes the next GetServerGuid call rebuild the list
            // from the external service registry.
            _pipeLossCoefs = null;
            _ductLossCoefs = null;
        }

        /// <summary>
        /// Is loss method parameter
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns></returns>
        public static bool IsLossMethodParameter(Parameter parameter)
        {
            return
                ParameterUtils.Is(parameter, BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM) ||
                ParameterUtils.Is(parameter, BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM);
        }

        /// <summary>
        /// Get external Guid
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="lossMethodName">Loss method name</param>
        /// <returns></returns>
        public static string GetServerGuid(Parameter parameter, string lossMethodName)
        {
            List<LossCoef> lossCoefs = null;
            // If the parameter is neither the pipe nor the duct loss method parameter, lossCoefs
            // stays null and the method returns null.
            if (ParameterUtils.Is(parameter, BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM))
            {
                if (_pipeLossCoefs == null)
                    _pipeLossCoefs = GetLossMethods(ExternalServices.BuiltInExternalServices.PipeFittingAndAccessoryPressureDropService);
                lossCoefs = _pipeLossCoefs;
            }
            else if (ParameterUtils.Is(parameter, BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM))
            {
                if (_ductLossCoefs == null)
                    _ductLossCoefs = GetLossMethods(ExternalServices.BuiltInExternalServices.DuctFittingAndAccessoryPressureDropService);
                lossCoefs = _ductLossCoefs;
            }

            if (lossCoefs != null)
            {
                // The name match ignores case and takes the first match in registry order, so
                // "abc" finds a server named "ABC".
                var lossCoef = lossCoefs.FirstOrDefault(l =>
                    l.Name.Equals(lossMethodName, StringComparison.OrdinalIgnoreCase));
                // Guid.ToString gives the default hyphenated form of 32 hex digits.
                if (lossCoef != null)
                    return lossCoef.Id.ToString();
            }

            return null;
        }

        /// <summary>
        /// Get loss methods
        /// </summary>
        /// <param name="serviceId">Service Id</param>
        /// <returns></returns>
        private static List<LossCoef> GetLossMethods(ExternalServiceId serviceId)
        {
            List<LossCoef> lossCoefsCollection = new List<LossCoef>();

            // If the service is not a MultiServerService, the empty list is returned and cached,
            // so every later lookup of that kind returns null until ClearCache.
            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService)
            {
                var serverIds = multiServerService.GetRegisteredServerIds();
                foreach (var serverId in serverIds)
                {
                    var externalServer = GetServerById(serverId, serviceId);
                    var lossCoef = new LossCoef
                    {
                        Id = serverId,
                        Name = externalServer.GetName()
                    };
                    lossCoefsCollection.Add(lossCoef);
                }
            }

            return lossCoefsCollection;
        }

        /// <summary>
        /// Get server by id
        /// </summary>
        /// <param name="serverGuid">Server Id</param>
        /// <param name="serviceId">Service Id</param>
        /// <returns></returns>
        private static IExternalServer GetServerById(Guid serverGuid, ExternalServiceId serviceId)
        {
            // A Guid.Empty id, a service that is not multi-server or an unknown server id all give
            // null.
            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService && serverGuid != Guid.Empty)
            {
                var externalServer = multiServerService.GetServer(serverGuid);
                if (externalServer != null)
                    return externalServer;
            }

            return null;
        }

        /// <summary>
        /// Pairs a registered server's Guid with the display name that lookups compare against.
        /// </summary>
        private class LossCoef
        {
            public Guid Id;
            public string Name;
        }
    }
}
