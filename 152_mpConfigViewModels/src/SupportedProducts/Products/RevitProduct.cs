namespace SupportedProducts.Products
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Revit ("{папка программ}\Autodesk\Revit {год}\Revit.exe"). Подключение - файл манифеста
    /// LanleTro.addin в папке надстроек этой версии Revit, указывающий на модуль ModPlus этой версии
    /// </summary>
    public class RevitProduct : SupportedProduct
    {
        /// <summary>
        /// Класс модуля ModPlus для Revit, реализующий IExternalApplication
        /// </summary>
        public const string LauncherClassName = "LanleTro.App";

        private const string AddInId = "5f0b2f4e-8c1d-4b6a-9e3f-2a7c4d9b1e60";

        private RevitProduct(string year, string installDirectory)
            : base(year, installDirectory)
        {
        }

        /// <inheritdoc />
        public override string ProductName => "Revit";

        /// <summary>
        /// Файл манифеста в папке надстроек этой версии Revit
        /// </summary>
        public string AddinFile => Path.Combine(
            SupportProductInteraction.ApplicationDataDirectory, "Autodesk", "Revit", "Addins", ExternalVersion, "LanleTro.addin");

        /// <summary>
        /// Установленные версии Revit
        /// </summary>
        internal static IEnumerable<RevitProduct> FindInstalled() =>
            FindYearInstallations("Autodesk", "Revit", "Revit.exe").Select(i => new RevitProduct(i.Year, i.Directory));

        /// <inheritdoc />
        protected override bool ReadIsConnected() => File.Exists(AddinFile);

        /// <inheritdoc />
        protected override void Connect()
        {
            var manifest = new XElement(
                "RevitAddIns",
                new XElement(
                    "AddIn",
                    new XAttribute("Type", "Application"),
                    new XElement("Name", "LanleTro"),
                    new XElement("Assembly", GetExistingLauncherFile()),
                    new XElement("AddInId", AddInId),
                    new XElement("FullClassName", LauncherClassName),
                    new XElement("VendorId", "LanleTro"),
                    new XElement("VendorDescription", "vendor.example")));
            Directory.CreateDirectory(Path.GetDirectoryName(AddinFile));
            manifest.Save(AddinFile);
        }

        /// <inheritdoc />
        protected override void Disconnect() => File.Delete(AddinFile);
    }
}
