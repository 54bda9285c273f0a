/*
 * Checks that the licence server settings kept in Variables are written to the user config file,
 * read back, and overridden by an organization config file. After each change,
 * ReloadLicenseServerData is called so that WebLicenseServerClient.Instance picks up the new
 * values. The checks then ask the local server, on a port where nobody listens, and the web
 * service, whose requests the shared fixture records. Both tests put the settings back in finally,
 * because Variables and the client instance are shared by the whole collection.
 */
namespace LanleTro.Tests.Configurator
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using ModPlusAPI.LicenseServer;
    using Xunit;

    /// <summary>
    /// The licence server settings of the configurator's view model: its properties keep them in the
    /// API library's settings and its check commands ask the servers (the web one is the refusing
    /// stand-in here).
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class LicenceServerSettingsTests
    {
        /// <summary>
        /// Gives access to the web service requests recorded for the whole collection.
        /// </summary>
        private readonly ApiLibraryFixture _fixture;

        public LicenceServerSettingsTests(ApiLibraryFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SettingsAreSavedAndReadBackAndTheServersRefuse()
        {
            var serverGuid = Guid.NewGuid();
            // Port 0 lets the system pick a free port; the listener is stopped at once, so the
            // local server check finds nothing there.
            var port = FreePort();
            try
            {
                Variables.IsLocalLicenseServerEnable = true;
                Variables.LocalLicenseServerIpAddress = IPAddress.Loopback.ToString();
                Variables.LocalLicenseServerPort = port;
                Variables.IsWebLicenseServerEnable = true;
                Variables.WebLicenseServerGuid = serverGuid;
                Variables.WebLicenseServerUserEmail = "user@test";
                WebLicenseServerClient.Instance.ReloadLicenseServerData();

                Assert.Equal(
                    (IPAddress.Loopback.ToString(), (int?)port, serverGuid, "user@test"),
                    (Variables.LocalLicenseServerIpAddress, Variables.LocalLicenseServerPort, Variables.WebLicenseServerGuid, Variables.WebLicenseServerUserEmail));
                // The web server GUID reaches the user config file on disk, not only the in-memory
                // settings.
                Assert.Contains(serverGuid.ToString(), File.ReadAllText(UserConfigFile.FullFileName));

                Assert.False(ClientStarter.IsLicenseServerAvailable());
                Assert.False(await WebLicenseServerClient.Instance.CheckConnection());
                Assert.False(await WebLicenseServerClient.Instance.CheckIsValidForUser());
                // The status request carries the GUID that was set.
                Assert.Contains(_fixture.WebServices.Requests, r => r.Contains("GetLicenseServerStatus2") && r.Contains(serverGuid.ToString()));
            }
            finally
            {
                Variables.IsLocalLicenseServerEnable = false;
                Variables.IsWebLicenseServerEnable = false;
                Variables.WebLicenseServerGuid = Guid.Empty;
                WebLicenseServerClient.Instance.ReloadLicenseServerData();
            }
        }

        [Fact]
        public async Task SettingsOfTheOrganizationOverrideTheUsersAndAreChecked()
        {
            var organizationGuid = Guid.NewGuid();
            var organizationFile = Path.Combine(Constants.UserDataDirectory, "organization.xml");
            // The organization file sets the web server GUID and the user email as attributes of
            // its ModPlusAPI element.
            File.WriteAllText(organizationFile,
                $"<Config><Settings><ModPlusAPI WebLicenseServerGuid=\"{organizationGuid}\" WebLicenseServerUserEmail=\"org@test\" /></Settings></Config>");
            try
            {
                Variables.OrganizationConfigFilePath = organizationFile;
                // The user's own GUID differs and the web server is switched off, so the
                // organization file has to override both.
                Variables.WebLicenseServerGuid = Guid.NewGuid();
                Variables.IsWebLicenseServerEnable = false;
                WebLicenseServerClient.Instance.ReloadLicenseServerData();

                Assert.True(OrganizationConfigFile.IsWebLicenseServerSettingsSet);
                Assert.True(Variables.IsWebLicenseServerEnable);
                Assert.Equal((organizationGuid, "org@test"), (Variables.WebLicenseServerGuid, Variables.WebLicenseServerUserEmail));
                Assert.False(await WebLicenseServerClient.Instance.CheckConnection());
                // The check uses the organization's GUID, not the user's.
                Assert.Contains(_fixture.WebServices.Requests, r => r.Contains("GetLicenseServerStatus2") && r.Contains(organizationGuid.ToString()));
            }
            finally
            {
                Variables.OrganizationConfigFilePath = string.Empty;
                Variables.WebLicenseServerGuid = Guid.Empty;
                WebLicenseServerClient.Instance.ReloadLicenseServerData();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener's endpoint gives the port the system chose.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
