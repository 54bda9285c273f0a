namespace LanleTro.Tests.RengaPlugins
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The runner plays Renga: it starts the launcher that a .rndesc file names, and the launcher loads
    /// mrFindAndReplace from the ModPlus folder's Functions\Renga and puts its command into its menu.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public sealed class LauncherTests : IDisposable
    {
        private readonly string _settings = Directory.CreateTempSubdirectory("renga-settings").FullName;

        public LauncherTests(ApiLibraryFixture fixture)
        {
            var addIn = Directory.CreateDirectory(Path.Combine(fixture.Directory, "Functions", "Renga", "mrFindAndReplace")).FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "mrFindAndReplace.dll"), Path.Combine(addIn, "mrFindAndReplace.dll"), true);
        }

        public void Dispose() => Directory.Delete(_settings, true);

        [Fact]
        public void RunnerStartsTheLauncherOfTheRndescWhichPutsTheAddInIntoItsMenu()
        {
            var rndesc = Path.Combine(_settings, "LanleTro.rndesc");
            new XElement(
                "RengaPlugin",
                new XElement("Name", "LanleTro"),
                new XElement("PluginFilename", Path.Combine(AppContext.BaseDirectory, "LanleTro_Renga_9.0.dll")),
                new XElement("PluginType", "net8")).Save(rndesc);
            var model = Path.Combine(_settings, "model.json");
            File.WriteAllText(model, @"{ ""Objects"": [ { ""Type"": ""Wall"", ""Name"": ""Wall 1"" } ] }");

            var output = new StringWriter();
            var console = Console.Error;
            Console.SetError(output);
            int exitCode;
            try
            {
                // an action that no plug-in put into the UI: the runner lists those there are
                exitCode = RengaHost.Program.Main(new[] { rndesc, model, "no such action" });
            }
            finally
            {
                Console.SetError(console);
            }

            Assert.Equal(2, exitCode);
            Assert.Contains("Primary panel > ModPlus > mrFindAndReplace", output.ToString());
        }
    }
}
