/*
 * Builds fake host installations under a temp folder, points SupportProductInteraction's
 * process-wide directories at them, and drives ProductStorage and each product's IsConnected as
 * the configurator's window does. Connecting writes a loader file under the application data
 * folder that points at the module in Extensions. Disconnecting removes that file, and a fresh
 * ProductStorage reads the connection state back from these files. Failures go to the exception
 * actions, which collect them in a list so tests can assert that none were shown, or exactly which
 * ones.
 */
namespace LanleTro.Tests.Configurator
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Xml.Linq;
    using SupportedProducts;
    using Xunit;

    /// <summary>
    /// The host products of the configurator's view model: it lists them through <see cref="ProductStorage"/>
    /// and the window connects and disconnects each through its IsConnected. Made-up installations in
    /// a temp folder: program files, the user's application data and the ModPlus folder with its
    /// extensions and the Renga connector program of 023 beside them.
    /// </summary>
    [Collection(ConfiguratorCollection.Name)]
    public sealed class HostProductsTests : IDisposable
    {
        /// <summary>
        /// Every other folder lives under this one, so Dispose removes the whole installation with
        /// a single delete.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("configurator").FullName;
        private readonly string _programFiles;
        private readonly string _appData;
        private readonly string _extensions;
        /// <summary>
        /// Both exception actions add to this list, so its order is the order in which failures
        /// happened.
        /// </summary>
        private readonly List<Exception> _shown = new List<Exception>();

        public HostProductsTests()
        {
            _programFiles = Directory.CreateDirectory(Path.Combine(_root, "programs")).FullName;
            _appData = Directory.CreateDirectory(Path.Combine(_root, "appdata")).FullName;
            var modPlus = Directory.CreateDirectory(Path.Combine(_root, "ModPlus")).FullName;
            _extensions = Directory.CreateDirectory(Path.Combine(modPlus, "Extensions")).FullName;

            // the connector program as the installation has it: LanleTro.RengaConnector.exe beside Extensions
            var bin = AppContext.BaseDirectory;
            // Outside Windows the built connector has no extension, and it is copied under the
            // .exe name the installation uses either way.
            File.Copy(Path.Combine(bin, OperatingSystem.IsWindows() ? "LanleTro.RengaConnector.exe" : "LanleTro.RengaConnector"),
                Path.Combine(modPlus, "LanleTro.RengaConnector.exe"));
            // The connector's dll and runtime config are placed beside the copied program so that
            // it can start.
            foreach (var file in new[] { "LanleTro.RengaConnector.dll", "LanleTro.RengaConnector.runtimeconfig.json" })
                File.Copy(Path.Combine(bin, file), Path.Combine(modPlus, file));

            // These settings are static, so each test's constructor overwrites the previous test's
            // folders, and the collection keeps tests from running at the same time.
            SupportProductInteraction.ProgramFilesDirectory = _programFiles;
            SupportProductInteraction.ApplicationDataDirectory = _appData;
            SupportProductInteraction.ExtensionsDirectory = _extensions;
            SupportProductInteraction.MessageForRengaNoPermissionException = "no permission";
            SupportProductInteraction.ShowExceptionAction = _shown.Add;
            SupportProductInteraction.ShowExceptionActionWithoutLog = _shown.Add;
        }

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void InstalledProductsAreListedAndConnectedAndDisconnectedThroughTheirFiles()
        {
            Install("Autodesk", "AutoCAD 2024", "acad.exe");
            Install("Autodesk", "Revit 2025", "Revit.exe");
            MakeAssembly(Path.Combine(Directory.CreateDirectory(Path.Combine(_programFiles, "Renga")).FullName, "Renga.exe"), "8.4.1.0");
            // Empty module files are enough for these two hosts to connect; the third host needs
            // real assemblies, which AddRengaModule makes.
            File.WriteAllText(Path.Combine(_extensions, "LanleTro_AutoCAD_2024.dll"), string.Empty);
            File.WriteAllText(Path.Combine(_extensions, "LanleTro_Revit_2025.dll"), string.Empty);
            AddRengaModule("8.4");

            var storage = new ProductStorage();
            var autocad = Assert.Single(storage.Autocad);
            var revit = Assert.Single(storage.Revit);
            var renga = Assert.Single(storage.Renga);
            Assert.Equal(("2024", "2025", "8.4.1"), (autocad.ExternalVersion, revit.ExternalVersion, renga.ExternalVersion));
            // Nothing is connected until IsConnected is set, even though the module files are
            // present.
            Assert.False(autocad.IsConnected || revit.IsConnected || renga.IsConnected);

            autocad.IsConnected = true;
            revit.IsConnected = true;
            renga.IsConnected = true;

            Assert.Empty(_shown);
            // Each host gets its own kind of loader file: a bundle's PackageContents.xml, an
            // .addin file per release, and an .rndesc per version. Each one names the module's
            // full path.
            var bundle = XElement.Load(Path.Combine(_appData, "Autodesk", "ApplicationPlugins", "LanleTro.bundle", "PackageContents.xml"));
            Assert.Equal(Path.Combine(_extensions, "LanleTro_AutoCAD_2024.dll"),
                (string)bundle.Element("Components")?.Element("ComponentEntry")?.Attribute("ModuleName"));
            var addin = XElement.Load(Path.Combine(_appData, "Autodesk", "Revit", "Addins", "2025", "LanleTro.addin"));
            Assert.Equal(Path.Combine(_extensions, "LanleTro_Revit_2025.dll"), addin.Element("AddIn")?.Element("Assembly")?.Value);
            var rndesc = XElement.Load(Path.Combine(_appData, "Renga", "8.4", "Plugins", "LanleTro", "LanleTro.rndesc"));
            Assert.Equal(Path.Combine(_extensions, "LanleTro_Renga_8.4.dll"), rndesc.Element("PluginFilename")?.Value);

            // a new start of the configurator reads the same state
            storage = new ProductStorage();
            Assert.True(storage.Autocad[0].IsConnected && storage.Revit[0].IsConnected && storage.Renga[0].IsConnected);

            // RemoveAllAttachments disconnects every item of the list passed in, which here is the
            // only one.
            ProductHelpers.RemoveAllAttachments(storage.Renga);
            storage.Autocad[0].IsConnected = false;
            storage.Revit[0].IsConnected = false;

            Assert.Empty(_shown);
            // Disconnecting the last release removes the whole bundle folder, not just its entry.
            Assert.False(Directory.Exists(Path.Combine(_appData, "Autodesk", "ApplicationPlugins", "LanleTro.bundle")));
            Assert.False(File.Exists(Path.Combine(_appData, "Autodesk", "Revit", "Addins", "2025", "LanleTro.addin")));
            Assert.False(File.Exists(Path.Combine(_appData, "Renga", "8.4", "Plugins", "LanleTro", "LanleTro.rndesc")));
            Assert.False(new ProductStorage().Renga[0].IsConnected);
        }

        [Fact]
        public void EachAutoCadVersionLoadsOnlyInItsReleaseAndDisconnectingOneKeepsTheOther()
        {
            // Two releases of the bundle host share one PackageContents.xml.
            Install("Autodesk", "AutoCAD 2023", "acad.exe");
            Install("Autodesk", "AutoCAD 2025", "acad.exe");
            File.WriteAllText(Path.Combine(_extensions, "LanleTro_AutoCAD_2023.dll"), string.Empty);
            File.WriteAllText(Path.Combine(_extensions, "LanleTro_AutoCAD_2025.dll"), string.Empty);
            var autocads = new ProductStorage().Autocad;
            // The storage lists the older release first, and the final assertion relies on that.
            autocads.ForEach(a => a.IsConnected = true);

            autocads[0].IsConnected = false;

            // Disconnecting one release drops only its Components element, so exactly one, the
            // other release's, is left.
            var components = Assert.Single(XElement.Load(
                Path.Combine(_appData, "Autodesk", "ApplicationPlugins", "LanleTro.bundle", "PackageContents.xml")).Elements("Components"));
            var requirements = components.Element("RuntimeRequirements");
            // SeriesMin equal to SeriesMax limits the remaining entry to a single series, so its
            // module loads only in its own release.
            Assert.Equal(("R25.0", "R25.0"), ((string)requirements?.Attribute("SeriesMin"), (string)requirements?.Attribute("SeriesMax")));
            Assert.EndsWith("LanleTro_AutoCAD_2025.dll", (string)components.Element("ComponentEntry")?.Attribute("ModuleName"));
            Assert.Equal(new[] { false, true }, new ProductStorage().Autocad.Select(a => a.IsConnected));
        }

        [Fact]
        public void OnlyFullProductsOfKnownVersionsAreListed()
        {
            // None of these is listed: a light edition, a release the storage doesn't know, a
            // release folder without its executable, and a viewer edition.
            Install("Autodesk", "AutoCAD LT 2024", "acadlt.exe");
            Install("Autodesk", "AutoCAD 2018", "acad.exe");
            Directory.CreateDirectory(Path.Combine(_programFiles, "Autodesk", "Revit 2024"));
            Install("Autodesk", "Revit 2024 Viewer", "Revit.exe");

            Assert.True(new ProductStorage().IsEmpty());
        }

        [Fact]
        public void FailedConnectionIsShownAndLeavesTheProductDisconnected()
        {
            // The module offered is built for 8.4 while the installed program is 9.0.0, so
            // connecting fails with a message naming the installed version.
            MakeAssembly(Path.Combine(Directory.CreateDirectory(Path.Combine(_programFiles, "Renga")).FullName, "Renga.exe"), "9.0.0.0");
            AddRengaModule("8.4");
            // No module file is added for this release, so connecting it fails with
            // FileNotFoundException.
            Install("Autodesk", "Revit 2026", "Revit.exe");
            var storage = new ProductStorage();

            storage.Renga[0].IsConnected = true;
            storage.Revit[0].IsConnected = true;

            Assert.False(storage.Renga[0].IsConnected);
            Assert.False(storage.Revit[0].IsConnected);
            Assert.Collection(
                _shown,
                e => Assert.Contains("fits Renga 9.0.0", e.Message),
                e => Assert.IsType<FileNotFoundException>(e));
            // The failed connection leaves no release folder behind under Addins.
            Assert.False(Directory.Exists(Path.Combine(_appData, "Autodesk", "Revit", "Addins", "2026")));
        }

        /// <summary>
        /// Creates the folder under the fake program files and an empty file with the executable's
        /// name in it.
        /// </summary>
        private void Install(string vendor, string folder, string executable)
        {
            var directory = Directory.CreateDirectory(Path.Combine(_programFiles, vendor, folder)).FullName;
            File.WriteAllText(Path.Combine(directory, executable), string.Empty);
        }

        /// <summary>
        /// The Renga module of a version with its support libraries, as the connector expects them.
        /// </summary>
        private void AddRengaModule(string version)
        {
            MakeAssembly(Path.Combine(_extensions, $"LanleTro_Renga_{version}.dll"), version + ".0.0");
            var support = Directory.CreateDirectory(Path.Combine(_extensions, "Renga", version)).FullName;
            MakeAssembly(Path.Combine(support, "Renga.NET8.PluginUtility.dll"), "8.4.0.0");
            MakeAssembly(Path.Combine(support, "Interop.Renga.dll"), "8.4.0.0");
        }

        /// <summary>
        /// Writes a small assembly whose file version is <paramref name="fileVersion"/>.
        /// </summary>
        private static void MakeAssembly(string path, string fileVersion)
        {
            // The assembly version and the AssemblyFileVersion attribute both take fileVersion,
            // which must have two to four parts.
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(path)) { Version = Version.Parse(fileVersion) };
            var builder = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            builder.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
            // One public type is defined so that the saved module isn't empty, and Save writes the
            // assembly straight to path.
            builder.DefineDynamicModule(name.Name).DefineType("Marker", TypeAttributes.Public).CreateType();
            builder.Save(path);
        }
    }

    /// <summary>
    /// The configurator's host products are set up through process-wide settings, so their tests run
    /// one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ConfiguratorCollection
    {
        /// <summary>
        /// This name ties [Collection(ConfiguratorCollection.Name)] on a test class to this
        /// definition.
        /// </summary>
        public const string Name = "Configurator";
    }
}
