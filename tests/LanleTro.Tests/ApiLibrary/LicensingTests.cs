/*
 * Checks that licensing refuses in two cases, using the shared ApiLibraryFixture, whose
 * WebServices records every request made. First, a plug-in with no purchase is neither bought nor
 * in a test period. Second, a license server with a fresh random Guid is unknown to the web
 * services, both through LsmApiClient directly and through WebLicenseServerClient.Instance. The
 * license server client is driven through the global Variables settings and reports its answer by
 * the OnIsLicenseIssuedChanged event.
 */
namespace LanleTro.Tests.ApiLibrary
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.LicenseServer;
    using ModPlusAPI.Web;
    using Xunit;

    [Collection(ApiLibraryCollection.Name)]
    public class LicensingTests
    {
        private readonly ApiLibraryFixture _fixture;

        public LicensingTests(ApiLibraryFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void RegistrationRefusesPluginThatIsNotBought()
        {
            var plugin = new TestPlugin("mpNotBought");

            Assert.False(Registration.IsFunctionBought(plugin));
            Assert.False(Registration.TestPeriodIsOn(plugin, out var daysLeft));
            // The out value is asserted as well as the result, so a refusal must also report zero
            // days left.
            Assert.Equal(0, daysLeft);
        }

        [Fact]
        public async Task WebLicenseServerStandInRefuses()
        {
            var serverGuid = Guid.NewGuid();
            using (var client = await LsmApiClient.CreateClientAsync())
            {
                var status = await client.GetLicenseServerStatus(serverGuid.ToString(), "user@test", "Revit", "Detected by Request", "user");
                // The Guid was just made, so the web services cannot know this server and must
                // answer that it does not exist.
                Assert.False(status.ServerExists);
                Assert.False(await client.IsLicenseIssued(serverGuid.ToString(), "user@test", "Revit", "Detected by Request", "user"));
            }

            // These globals are what the license server client reads, so they must be set before
            // ReloadLicenseServerData and Start.
            Variables.IsWebLicenseServerEnable = true;
            Variables.WebLicenseServerGuid = serverGuid;
            Variables.WebLicenseServerUserEmail = "user@test";
            var answered = new TaskCompletionSource<bool>();
            // TrySetResult keeps the first answer only; a later event does not throw.
            void OnChanged(object sender, bool isIssued) => answered.TrySetResult(isIssued);
            var licenseServer = WebLicenseServerClient.Instance;
            licenseServer.OnIsLicenseIssuedChanged += OnChanged;
            try
            {
                licenseServer.ReloadLicenseServerData();
                licenseServer.Start(SupportedProduct.Revit);
                // WhenAny returns the 20-second delay if the event never fires, and Assert.Same
                // then fails instead of the test hanging.
                var finished = await Task.WhenAny(answered.Task, Task.Delay(TimeSpan.FromSeconds(20)));

                Assert.Same(answered.Task, finished);
                Assert.False(await answered.Task);
                Assert.False(Registration.IsFunctionBought(new TestPlugin("mpServed")));
                // The recorded request proves that the refusal came from an IsLicenseIssued call
                // carrying this Guid and the Revit product, not from a default value.
                Assert.Contains(_fixture.WebServices.Requests, r => r.Contains("IsLicenseIssued") && r.Contains(serverGuid.ToString()) && r.Contains("Revit"));
            }
            finally
            {
                licenseServer.OnIsLicenseIssuedChanged -= OnChanged;
                licenseServer.Stop();
                Variables.IsWebLicenseServerEnable = false;
            }
        }
    }
}
