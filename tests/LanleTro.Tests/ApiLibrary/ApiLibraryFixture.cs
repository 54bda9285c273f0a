namespace LanleTro.Tests.ApiLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using LanleTro.WebServices;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Web;
    using Xunit;

    /// <summary>
    /// Points the API library at a temp folder and at the web services stand-in on this machine.
    /// The settings are process-wide, so the tests that use them run in one collection.
    /// </summary>
    public sealed class ApiLibraryFixture : IDisposable
    {
        public ApiLibraryFixture()
        {
            Directory = Path.Combine(Path.GetTempPath(), "LanleTro.Tests." + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            Environment.SetEnvironmentVariable(Constants.DirectoryVariable, Directory);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebServices = new WebServicesStandIn($"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable(WebApiClient.ServicesAddressVariable, WebServices.Prefix);
        }

        public string Directory { get; }

        public WebServicesStandIn WebServices { get; }

        public void Dispose()
        {
            WebServices.Dispose();
            TestEnvironment.Initialize();
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
                // a log file may still be held by the licensing log
            }
        }
    }

    [CollectionDefinition(Name)]
    public class ApiLibraryCollection : ICollectionFixture<ApiLibraryFixture>
    {
        public const string Name = "API library";
    }

    /// <summary>
    /// A plug-in as the add-ins' connectors describe themselves.
    /// </summary>
    internal class TestPlugin : IModPlusPlugin
    {
        public TestPlugin(string name, SupportedProduct product = SupportedProduct.Revit)
        {
            Name = name;
            SupportedProduct = product;
        }

        public SupportedProduct SupportedProduct { get; }

        public string Name { get; }

        public string Price => "1";

        public string AvailProductExternalVersion => "2024";

        public string FullClassName => string.Empty;

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
    }
}
