/*
 * Each test builds a temporary tree: a program folder with a copy of the connector and an
 * Extensions folder, a Renga folder and a settings folder. It then calls the connector's entry
 * point with string arguments and checks the exit code and the files left behind. Fake add-in
 * builds are written as tiny assemblies whose version the connector reads. Dispose deletes the
 * whole tree.
 */
namespace LanleTro.Tests.RengaConnector
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.Loader;
    using System.Xml.Linq;
    using Xunit;

    /// <summary>
    /// Runs the connector program of 023 from a copy beside a made-up Extensions folder, as the
    /// auto-update module starts it.
    /// </summary>
    public sealed class RengaConnectorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own temporary root, and every
        /// other path lies under it.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("connector").FullName;
        private readonly string _program;
        private readonly string _extensions;
        private readonly string _renga;
        private readonly string _settings;

        public RengaConnectorTests()
        {
            _program = Path.Combine(_root, "program");
            _extensions = Path.Combine(_program, "Extensions");
            _renga = Path.Combine(_root, "renga");
            _settings = Path.Combine(_root, "settings");
            Directory.CreateDirectory(_extensions);
            Directory.CreateDirectory(_renga);
            Directory.CreateDirectory(_settings);
            // The connector is loaded from this copy, beside the Extensions folder that holds the
            // made-up builds.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "LanleTro.RengaConnector.dll"), Path.Combine(_program, "LanleTro.RengaConnector.dll"));
        }

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void AttachPicksNewestBuildOfMajorAndWritesRndesc_DetachRemovesWhatAttachLeft()
        {
            // There are builds for majors 28 and 29. 28.1.7 is the newest 28 build, and only 28.1
            // has a support folder with its two libraries.
            MakeAssembly(Path.Combine(_extensions, "LanleTro_Renga_28.0.dll"), "28.0.5.0");
            MakeAssembly(Path.Combine(_extensions, "LanleTro_Renga_28.1.dll"), "28.1.7.0");
            MakeAssembly(Path.Combine(_extensions, "LanleTro_Renga_29.0.dll"), "29.0.0.0");
            var support = Directory.CreateDirectory(Path.Combine(_extensions, "Renga", "28.1")).FullName;
            MakeAssembly(Path.Combine(support, "Renga.NET8.PluginUtility.dll"), "8.4.0.0");
            MakeAssembly(Path.Combine(support, "Interop.Renga.dll"), "8.4.0.0");
            // A LanleTro folder under Renga's Plugins, which the attach run is expected to remove.
            Directory.CreateDirectory(Path.Combine(_renga, "Plugins", "LanleTro"));

            // The arguments are true (attach), the Renga folder, the settings folder and the
            // version. Version 28.3.0 has major 28, so 29.0 is never a candidate.
            Assert.Equal(0, Run("true", _renga, _settings, "28.3.0"));

            var rndesc = XElement.Load(Path.Combine(_settings, "LanleTro", "LanleTro.rndesc"));
            Assert.Equal("LanleTro", rndesc.Element("Name")?.Value);
            Assert.Equal("28.1", rndesc.Element("Version")?.Value);
            Assert.Equal("8.4", rndesc.Element("RequiredAPIVersion")?.Value);
            Assert.Equal(Path.Combine(_extensions, "LanleTro_Renga_28.1.dll"), rndesc.Element("PluginFilename")?.Value);
            Assert.Equal("net8", rndesc.Element("PluginType")?.Value);
            // The support libraries are copied from Extensions/Renga/28.1 into Extensions itself.
            Assert.True(File.Exists(Path.Combine(_extensions, "Renga.NET8.PluginUtility.dll")));
            Assert.True(File.Exists(Path.Combine(_extensions, "Interop.Renga.dll")));
            Assert.False(Directory.Exists(Path.Combine(_renga, "Plugins", "LanleTro")));

            // Detach takes no version argument.
            Assert.Equal(0, Run("false", _renga, _settings));

            Assert.False(Directory.Exists(Path.Combine(_settings, "LanleTro")));
            Assert.False(File.Exists(Path.Combine(_extensions, "Renga.NET8.PluginUtility.dll")));
            Assert.False(File.Exists(Path.Combine(_extensions, "Interop.Renga.dll")));
            // Detach removes the descriptor folder and the copied libraries but leaves the build
            // itself.
            Assert.True(File.Exists(Path.Combine(_extensions, "LanleTro_Renga_28.1.dll")));
        }

        [Fact]
        public void AttachReturnsMinusTwoWithoutBuildOfMajorAndMinusThreeWithoutSupportLibraries()
        {
            MakeAssembly(Path.Combine(_extensions, "LanleTro_Renga_28.4.dll"), "28.4.0.0");
            MakeAssembly(Path.Combine(_extensions, "LanleTro_Renga_27.9.dll"), "27.9.0.0");
            // At 28.3.0 the only 28 build, 28.4, is newer than the running version, and 27.9 has
            // another major, so no build fits and the code is -2. At 28.5.1 the same 28.4 build is
            // accepted.
            Assert.Equal(-2, Run("true", _renga, _settings, "28.3.0"));
            // A version that cannot be parsed also ends with -2.
            Assert.Equal(-2, Run("true", _renga, _settings, "not a version"));

            var support = Directory.CreateDirectory(Path.Combine(_extensions, "Renga", "28.4")).FullName;
            // The support folder holds only Renga.NET.PluginUtility, without Interop.Renga, so the
            // run stops with -3 and writes no descriptor.
            MakeAssembly(Path.Combine(support, "Renga.NET.PluginUtility.dll"), "8.1.0.0");
            Assert.Equal(-3, Run("true", _renga, _settings, "28.5.1"));
            Assert.False(File.Exists(Path.Combine(_settings, "LanleTro", "LanleTro.rndesc")));
        }

        /// <summary>
        /// Each call gets a new collectible context, so no static state of the connector carries
        /// over from one run to the next. The exit code is the int returned by the entry point,
        /// which receives args as its single string-array argument.
        /// </summary>
        private int Run(params string[] args)
        {
            var context = new AssemblyLoadContext(null, true);
            try
            {
                var assembly = context.LoadFromAssemblyPath(Path.Combine(_program, "LanleTro.RengaConnector.dll"));
                return (int)assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                context.Unload();
            }
        }

        /// <summary>
        /// Writes a small assembly whose file version is <paramref name="fileVersion"/>.
        /// </summary>
        private static void MakeAssembly(string path, string fileVersion)
        {
            // The name comes from the file name, and the assembly version and the file version
            // attribute are both set to the given value.
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(path)) { Version = Version.Parse(fileVersion) };
            var builder = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            builder.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
            builder.DefineDynamicModule(name.Name).DefineType("Marker", TypeAttributes.Public).CreateType();
            builder.Save(path);
        }
    }
}
