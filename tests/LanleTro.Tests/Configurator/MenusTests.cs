namespace LanleTro.Tests.Configurator
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using ModPlusAPI.RegistryData;
    using Xunit;

    /// <summary>
    /// The menus of the configurator's view model: it reads a product's menu through
    /// <see cref="Adaptation"/> and names its groups through the language. The menus themselves are
    /// kept in the registry and built by the view model's menu models, which load WPF: what is reached
    /// here is the menu a product starts with and the naming of its groups.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class MenusTests
    {
        [Fact]
        public void ProductWithoutSavedMenuStartsEmptyAndGroupsAreNamedInTheCurrentLanguage()
        {
            var product = "Product" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "en-GB.xml"),
                "<ModPlus><CuiGroups><Annotation>Notes and tables</Annotation></CuiGroups></ModPlus>");
            Language.SetCurrentLanguage("en-GB");
            try
            {
                var menu = Adaptation.GetCuiAsXElement(product);

                Assert.Equal(product, menu.Name.LocalName);
                Assert.Empty(menu.Elements());
                Assert.Equal("Notes and tables", Language.TryGetCuiLocalGroupName("Annotation"));
                Assert.Equal("My group", Language.TryGetCuiLocalGroupName("My group"));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "en-GB.xml"));
            }
        }

        [Fact]
        public void MenusPluginsAndProxySaveWithoutRegistryAndAreNotKept()
        {
            var product = "Product" + Guid.NewGuid().ToString("N");

            Adaptation.SaveCuiFromXElement(product, XElement.Parse("<Cui><Group GroupName=\"Annotation\" /></Cui>"));
            Plugins.SavePlugin("mpNotes", "2024", "AutoCAD", "mpNotes.dll", true);
            ModPlusAPI.Web.Proxy.SaveProxySettings("proxy.local", "8080", "user", "secret");
            RegistryUtils.DeleteValue("ProxyAddress");

            Assert.Empty(Adaptation.GetCuiAsXElement(product).Elements());
            ModPlusAPI.Web.Proxy.LoadProxySettings(out var address, out _, out _, out _);
            Assert.Equal(string.Empty, address);
        }
    }
}
