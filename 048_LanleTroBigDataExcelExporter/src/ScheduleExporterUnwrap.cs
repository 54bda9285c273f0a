using System;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Security;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Public entry point; forwards every call to an exporter living in its own application domain.
    /// </summary>
    [Serializable]
    public class ScheduleExporterUnwrap : MarshalByRefObject, IExtension
    {
        private IExtension _exporter;

        /// <summary>
        /// Each instance creates a new domain and never unloads it, so every construction adds one
        /// domain to the process.
        /// </summary>
        public ScheduleExporterUnwrap()
        {
#if NETFRAMEWORK
            Assembly assembly = typeof(ScheduleExporter).Assembly;
            Evidence evidence = new Evidence();
            // MyComputer zone evidence gives the new domain local-machine permissions.
            evidence.AddHostEvidence(new Zone(SecurityZone.MyComputer));
            AppDomainSetup setup = new AppDomainSetup()
            {
                ApplicationName = AppDomain.CurrentDomain.FriendlyName + "_Evidence",
                ApplicationBase = Path.GetDirectoryName(assembly.Location)
            };

            AppDomain tempDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName + "_Evidence", evidence, setup);
            // Returns a proxy; arguments passed through it are serialized into the other domain.
            _exporter = (IExtension)tempDomain
                .CreateInstanceFromAndUnwrap(assembly.Location, typeof(ScheduleExporter).FullName);
#else
            // .NET has one application domain only: the exporter runs in this one.
            _exporter = new ScheduleExporter();
#endif
        }

        public void Run(ScheduleExportInfo schedule)
        {
            _exporter.Run(schedule);
        }

        public void Run(ScheduleExportInfo[] scheduleWrappers, string path)
        {
            _exporter.Run(scheduleWrappers, path);
        }
    }
}
