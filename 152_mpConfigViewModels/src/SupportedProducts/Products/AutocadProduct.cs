/*
 * Finds AutoCAD installations by year and adds or removes the ModPlus launcher for each one in a
 * single shared PackageContents.xml inside the LanleTro.bundle folder. Each connected version owns
 * one Components element, matched by a Description attribute equal to ExternalVersion. Connect
 * replaces that element and leaves the other versions alone. Disconnect removes it and deletes the
 * whole bundle folder once no version remains. The connected state is read from the file, so
 * several AutocadProduct instances stay consistent through it.
 */
namespace SupportedProducts.Products
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// AutoCAD ("{папка программ}\Autodesk\AutoCAD {год}\acad.exe"). Подключение - пакет приложения
    /// LanleTro.bundle в папке ApplicationPlugins, которую AutoCAD читает при запуске: в нем элемент
    /// Components на каждую подключенную версию, загружающий модуль этой версии только в своем выпуске
    /// AutoCAD
    /// </summary>
    public class AutocadProduct : SupportedProduct
    {
        /// <summary>
        /// Выпуск AutoCAD (номер серии) по году версии; версии без выпуска в этом списке не
        /// поддерживаются
        /// </summary>
        private static readonly Dictionary<string, string> Series = new Dictionary<string, string>
        {
            { "2019", "R23.0" },
            { "2020", "R23.1" },
            { "2021", "R24.0" },
            { "2022", "R24.1" },
            { "2023", "R24.2" },
            { "2024", "R24.3" },
            { "2025", "R25.0" },
            { "2026", "R25.1" }
        };

        /// <summary>
        /// Private, so instances come only from FindInstalled, which drops every year that is not a
        /// key of Series.
        /// </summary>
        private AutocadProduct(string year, string installDirectory)
            : base(year, installDirectory)
        {
        }

        /// <inheritdoc />
        public override string ProductName => "AutoCAD";

        private static string BundleDirectory =>
            Path.Combine(SupportProductInteraction.ApplicationDataDirectory, "Autodesk", "ApplicationPlugins", "LanleTro.bundle");

        private static string PackageContentsFile => Path.Combine(BundleDirectory, "PackageContents.xml");

        /// <summary>
        /// Установленные версии AutoCAD
        /// </summary>
        internal static IEnumerable<AutocadProduct> FindInstalled() =>
            FindYearInstallations("Autodesk", "AutoCAD", "acad.exe")
                .Where(i => Series.ContainsKey(i.Year))
                .Select(i => new AutocadProduct(i.Year, i.Directory));

        /// <inheritdoc />
        protected override bool ReadIsConnected() => GetComponents(LoadPackage()) != null;

        /// <inheritdoc />
        protected override void Connect()
        {
            // Resolved before the package is read or built, so if this throws, PackageContents.xml
            // has not been changed.
            var launcherFile = GetExistingLauncherFile();
            // When no file exists yet, a fresh ApplicationPackage root is built. Otherwise the
            // existing root is kept, and so are the other versions' Components.
            var package = LoadPackage() ?? new XElement(
                "ApplicationPackage",
                new XAttribute("SchemaVersion", "1.0"),
                new XAttribute("Name", "LanleTro"),
                new XAttribute("Author", "vendor.example"),
                new XAttribute("ProductType", "Application"));
            // Removing this version's old element first keeps at most one Components element per
            // version when Connect runs again.
            GetComponents(package)?.Remove();
            // For 2024 this gives R24.3, which is written as both SeriesMin and SeriesMax, so the
            // entry loads only in that one release.
            var series = Series[ExternalVersion];
            package.Add(new XElement(
                "Components",
                new XAttribute("Description", ExternalVersion),
                new XElement(
                    "RuntimeRequirements",
                    new XAttribute("OS", "Win64"),
                    new XAttribute("Platform", "AutoCAD*"),
                    new XAttribute("SeriesMin", series),
                    new XAttribute("SeriesMax", series)),
                new XElement(
                    "ComponentEntry",
                    new XAttribute("AppName", "LanleTro"),
                    new XAttribute("ModuleName", launcherFile),
                    new XAttribute("LoadOnAutoCADStartup", "True"))));
            // The folder must exist before Save. If it already exists, this does nothing.
            Directory.CreateDirectory(BundleDirectory);
            package.Save(PackageContentsFile);
        }

        /// <inheritdoc />
        protected override void Disconnect()
        {
            var package = LoadPackage();
            GetComponents(package)?.Remove();
            // With no file there is nothing to remove. A null package also made the line above a
            // no-op.
            if (package == null)
                return;

            // the bundle goes when no version is left in it
            if (package.Elements("Components").Any())
                package.Save(PackageContentsFile);
            else
                Directory.Delete(BundleDirectory, true);
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing; callers treat null as not
        /// connected.
        /// </summary>
        private static XElement LoadPackage() => File.Exists(PackageContentsFile) ? XElement.Load(PackageContentsFile) : null;

        /// <summary>
        /// Matches on the Description attribute written by Connect. An element without that
        /// attribute casts to null and never matches.
        /// </summary>
        private XElement GetComponents(XElement package) =>
            package?.Elements("Components").FirstOrDefault(c => (string)c.Attribute("Description") == ExternalVersion);
    }
}
