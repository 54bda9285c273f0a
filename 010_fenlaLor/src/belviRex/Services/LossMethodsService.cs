/*
 * Maps a fitting loss method name to the GUID of the external server that provides it, for the
 * pipe or duct fitting loss method parameter. Server names are read from Revit's multi-server
 * pressure drop services on first need. They are cached per kind until ClearCache sets the lists
 * to null.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExternalService;
    using Autodesk.Revit.DB.ExternalService.ExternalServices;
    using fenlaLor.Utils;

    /// <summary>
    /// Loss methods service
    /// </summary>
    internal static class LossMethodsService
    {
        private static List<LossCoef> _pipeLossCoefs;
        private static List<LossCoef> _ductLossCoefs;
        public static void ClearCache()
        {
            _pipeLossCoefs = null;
            _ductLossCoefs = null;
        }
        /// <summary>
        /// Определяет относится ли параметр к параметрам метода расчета потерь напора
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public static bool IsLossMethodParameter(Parameter parameter)
        {
            return parameter.Is(BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM) ||
                   parameter.Is(BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM);
        }
        /// <summary>
        /// Picks the pipe or duct cache from the parameter and fills it on first call. It returns
        /// the first server whose name equals lossMethodName ignoring case, as Guid.ToString text.
        /// It returns null when the parameter is neither kind or no name matches. Example: a duct
        /// parameter given a registered duct server's name in other casing still yields that
        /// server's GUID.
        /// </summary>
        public static string GetServerGuid(Parameter parameter, string lossMethodName)
        {
            List<LossCoef> lossCoefs = null;
            if (parameter.Is(BuiltInParameter.RBS_PIPE_FITTING_LOSS_METHOD_SERVER_PARAM))
            {
                _pipeLossCoefs ??= GetLossMethods(BuiltInExternalServices.PipeFittingAndAccessoryPressureDropService);
                lossCoefs = _pipeLossCoefs;
            }
            else if (parameter.Is(BuiltInParameter.RBS_DUCT_FITTING_LOSS_METHOD_SERVER_PARAM))
            {
                _ductLossCoefs ??= GetLossMethods(BuiltInExternalServices.DuctFittingAndAccessoryPressureDropService);
                lossCoefs = _ductLossCoefs;
            }
            if (lossCoefs != null)
            {
                var lc = lossCoefs.FirstOrDefault(l => l.Name.Equals(lossMethodName, StringComparison.OrdinalIgnoreCase));
                if (lc != null) return lc.Id.ToString();
            }
            return null;
        }
        private static List<LossCoef> GetLossMethods(ExternalServiceId serviceId)
        {
            var list = new List<LossCoef>();
            // When the service is absent or is not a MultiServerService, the list stays empty.
            // That empty list is still cached, so later lookups return null without querying
            // again.
            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService service)
            {
                var ids = service.GetRegisteredServerIds();
                foreach (var id in ids)
                {
                    var server = GetServerById(id, serviceId);
                    var lossCoef = new LossCoef
                    {
                        Id = id,
                        Name = server.GetName()
                    };
                    list.Add(lossCoef);
                }
            }
            return list;
        }

        private static IExternalServer GetServerById(Guid serverGuid, ExternalServiceId serviceId)
        {
            // An empty GUID or a missing service yields null without asking the service.
            if (ExternalServiceRegistry.GetService(serviceId) is MultiServerService service &&
                serverGuid != Guid.Empty)
            {
                var server = service.GetServer(serverGuid);
                if (server is not null) return server;
            }

            return null;
        }

        /// <summary>
        /// Pairs a server GUID with its display name for the name lookup.
        /// </summary>
        private class LossCoef
        {
            public Guid Id;
            public string Name;
        }
    }
}
