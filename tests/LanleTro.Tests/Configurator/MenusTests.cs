namespace LanleTro.Tests.Configurator
{
    using System;
    using System.IO;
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
    }
}
