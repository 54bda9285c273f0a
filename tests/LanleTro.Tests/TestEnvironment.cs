namespace LanleTro.Tests
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using ModPlusAPI;
    using ModPlusAPI.Web;
    using Xunit;

    /// <summary>
    /// Before any test runs, the API library is pointed at a temp folder and at this machine, so that no
    /// test reaches the user's folders or an outside host; the collections run one after another, because
    /// the settings, the hosts' stand-ins and their application classes are process-wide.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// A port of this machine where nothing listens: web calls outside the API library's fixture fail at once.
        /// </summary>
        public const string NoServices = "http://127.0.0.1:9/";

        public static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "LanleTro.Tests.Data." + Environment.ProcessId);

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(DataDirectory);
            Environment.SetEnvironmentVariable(Constants.DirectoryVariable, DataDirectory);
            Environment.SetEnvironmentVariable(WebApiClient.ServicesAddressVariable, NoServices);
        }
    }
}
