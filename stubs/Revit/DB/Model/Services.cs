// Stand-in of the Revit API for running the add-ins here: external services and their servers, file headers,
// the IFC helpers the add-ins call, and a few element kinds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId
    {
        public ExternalServiceId(Guid guid) => Guid = guid;

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is ExternalServiceId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IExternalServer
    {
        Guid GetServerId();

        string GetName();

        string GetDescription();

        string GetVendorId();

        ExternalServiceId GetServiceId();
    }

    public abstract class ExternalService
    {
        private protected readonly List<IExternalServer> Servers = new List<IExternalServer>();

        internal ExternalService(ExternalServiceId id) => ServiceId = id;

        public ExternalServiceId ServiceId { get; }

        public IList<Guid> GetRegisteredServerIds() => Servers.Select(s => s.GetServerId()).ToList();

        public IExternalServer GetServer(Guid serverId) => Servers.FirstOrDefault(s => s.GetServerId() == serverId);

        public void AddServer(IExternalServer server) => Servers.Add(server);

        public void RemoveServer(Guid serverId) => Servers.RemoveAll(s => s.GetServerId() == serverId);
    }

    public class MultiServerService : ExternalService
    {
        private List<Guid> _activeServerIds = new List<Guid>();

        internal MultiServerService(ExternalServiceId id) : base(id)
        {
        }

        public IList<Guid> GetActiveServerIds() => _activeServerIds.Where(id => GetServer(id) != null).ToList();

        public void SetActiveServers(IList<Guid> serverIds) => _activeServerIds = serverIds.ToList();
    }

    /// <summary>The services, each made when first asked for; servers are added to them.</summary>
    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<Guid, ExternalService> Services = new Dictionary<Guid, ExternalService>();

        public static ExternalService GetService(ExternalServiceId serviceId)
        {
            if (!Services.TryGetValue(serviceId.Guid, out var service))
                Services[serviceId.Guid] = service = new MultiServerService(serviceId);
            return service;
        }
    }
}

namespace Autodesk.Revit.DB.ExternalService
{
    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId PipeFittingAndAccessoryPressureDropService { get; } = new ExternalServiceId(new Guid("e1f0d8a3-0000-4000-8000-000000000001"));

            public static ExternalServiceId DuctFittingAndAccessoryPressureDropService { get; } = new ExternalServiceId(new Guid("e1f0d8a3-0000-4000-8000-000000000002"));

            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("e1f0d8a3-0000-4000-8000-000000000003"));
        }
    }
}

namespace Autodesk.Revit.DB.IFC
{
    public static class ExporterIFCUtils
    {
        /// <summary>The area inside the first loop less the others (in plan).</summary>
        public static double ComputeAreaOfCurveLoops(IList<CurveLoop> curveLoops) =>
            curveLoops.Select((l, i) => Math.Abs(SpatialElement.SignedArea(l)) * (i == 0 ? 1 : -1)).Sum();

        /// <summary>
        /// forceClosed is ignored in this stub, so each loop is built from the boundary segments as
        /// they are, where Revit closes a loop with gaps when it is true.
        /// </summary>
        public static IList<CurveLoop> GetRoomBoundaryAsCurveLoopArray(SpatialElement spatialElement, SpatialElementBoundaryOptions options, bool forceClosed) =>
            spatialElement.GetBoundarySegments(options).Select(l => CurveLoop.Create(l.Select(s => s.GetCurve()).ToList())).ToList();
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>What a model file's header tells; the one that reads models fills it through its reader.</summary>
    public class BasicFileInfo : IDisposable
    {
        public static Func<string, BasicFileInfo> Reader { get; set; }

        public bool IsWorkshared { get; set; }

        public string CentralPath { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// With no Reader set this always throws, where Revit reads the header from the file
        /// itself.
        /// </summary>
        public static BasicFileInfo Extract(string file) =>
            Reader?.Invoke(file) ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The file \"{file}\" can't be read.");

        public void Dispose()
        {
        }
    }

    public abstract class BaseArray : Element
    {
        internal List<ElementId> Members = new List<ElementId>();

        /// <summary>The family parameter that drives the number of members (family documents).</summary>
        public FamilyParameter Label { get; set; }
    }

    public class CurtainSystem : HostObject
    {
        internal List<CurtainGrid> Grids = new List<CurtainGrid>();

        public CurtainGridSet CurtainGrids => Grids.Count == 0 ? null : new CurtainGridSet(Grids);
    }

    public class WorksetDefaultVisibilitySettings : Element
    {
        internal Dictionary<int, bool> Visibility = new Dictionary<int, bool>();

        public void SetWorksetVisibility(WorksetId worksetId, bool visible) => Visibility[worksetId.IntegerValue] = visible;
    }

    public class FaceWall : HostObject
    {
    }
}
