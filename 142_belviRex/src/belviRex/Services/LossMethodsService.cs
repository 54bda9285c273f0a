/*
 * Maps a loss method name entered for a pipe or duct fitting "Loss Method" parameter to the id of
 * the matching pressure-drop server registered with Revit's external service registry.
 * GetServerGuid picks the pipe or duct list by built-in parameter. It fills that list on first use
 * from all registered servers of the matching service and compares names case-insensitively. Both
 * lists stay in static fields until ClearCache sets them to null.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExternalService;
    using ExternalServices = Autodesk.Revit.DB.ExternalService.ExternalServices;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Service for working with loss methods
    /// </summary>
    internal static class LossMethodsService
    {
        /// <summary>
        /// Null until the first lookup of that kind. A list that was read stays non-null even when
        /// empty, so it is not read again before ClearCache.
        /// </summary>
        private static List<LossCoef> _pipeLossCoefs;
        private static List<LossCoef> _ductLossCoefs;

        /// <summary>
        /// Cleans the cache (for different projects in the same session)
        /// </summary>
        public static void ClearCache()
        {
            _pipeLossCoefs = null;
            _ductLossCoefs = null;
        }

        /// <summary>
        /// Is it a parameter "Loss Method"
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns></returns>
        public static bool IsLossMethodParameter(Models.Wrappers.ParameterWrapper parameter)
        {
            return parameter.BuiltInParameter == BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM
                   || parameter.BuiltInParameter == BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM;
        }

        /// <summary>
        /// Gets Loss Method identifier
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="lossMethodName">Name of Loss Method to check</param>
        /// <returns></returns>
        public static string GetServerGuid(Models.Wrappers.ParameterWrapper parameter, string lossMethodName)
        {
            // Any other parameter leaves coefs null, so the result is null, as it is when no name
            // matches.
            List<LossCoef> coefs = null;
            if (parameter.BuiltInParameter == BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM)
            {
                if (_pipeLossCoefs == null)
                    _pipeLossCoefs = GetLossMethods(ExternalServices.BuiltInExternalServices.PipeFittingAndAccessoryPressureDropService);
                coefs = _pipeLossCoefs;
            }
            else if (parameter.BuiltInParameter == BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM)
            {
                if (_ductLossCoefs == null)
                    _ductLossCoefs = GetLossMethods(ExternalServices.BuiltInExternalServices.DuctFittingAndAccessoryPressureDropService);
                coefs = _ductLossCoefs;
            }

            if (coefs != null)
            {
                var resultCoefficient = coefs.FirstOrDefault(l =>
                    l.Name.Equals(lossMethodName, StringComparison.OrdinalIgnoreCase));
                if (resultCoefficient != null)
                    return resultCoefficient.Id.ToString();
            }

            return null;
        }

        /// <summary>
        /// Yields an empty list when the service is not a MultiServerService; otherwise one entry
        /// per registered server id, in the order the service returns them.
        /// </summary>
        private static List<LossCoef> GetLossMethods(ExternalServiceId serviceId)
        {
            var result = new List<LossCoef>();

            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService)
            {
                var registeredServerIDs = multiServerService.GetRegisteredServerIds();
                foreach (var serverGUID in registeredServerIDs)
                {
                    var server = GetServerById(serverGUID, serviceId);
                    var coef = new LossCoef
                    {
                        Id = serverGUID,
                        Name = server.GetName()
                    };
                    result.Add(coef);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks the service up again for each id; it gives null for Guid.Empty or for an id the
        /// service does not return a server for.
        /// </summary>
        private static IExternalServer GetServerById(Guid serverGUID, ExternalServiceId serviceId)
        {
            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService &&
                serverGUID != Guid.Empty)
            {
                var server = multiServerService.GetServer(serverGUID);
                if (server != null)
                    return server;
            }

            return default;
        }

        /// <summary>
        /// Pairs a server id with the name used for matching.
        /// </summary>
        private class LossCoef
        {
            public Guid Id;
            public string Name;
        }
    }
}
