/*
 * Writes two language XML files into the languages directory, then switches the current language
 * between them and a code that has no file. At each switch it checks item, common-item and
 * plug-in-name lookups, including what comes back for a missing key, a missing plug-in node or a
 * missing file. The language is reset to the default in finally, so that tests sharing the
 * collection see the default language.
 */
namespace LanleTro.Tests.ApiLibrary
{
    using System.IO;
    using ModPlusAPI;
    using Xunit;

    [Collection(ApiLibraryCollection.Name)]
    public class LanguageTests
    {
        [Fact]
        public void ItemIsFoundByKeyForTheCurrentLanguage()
        {
            // The xx-XX file gives mpTest both LocalName and LocalName2, so the plain name and the
            // name of command 2 can be told apart below.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "xx-XX.xml"),
                "<ModPlus><mpTest><h1>first</h1><LocalName>Test plug-in</LocalName><LocalName2>Second command</LocalName2></mpTest>" +
                "<Common><accept>accept-xx</accept></Common></ModPlus>");
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "yy-YY.xml"),
                "<ModPlus><mpTest><h1>other</h1></mpTest></ModPlus>");
            try
            {
                Language.SetCurrentLanguage("xx-XX");
                Assert.Equal("first", Language.GetItem("mpTest", "h1"));
                Assert.Equal("accept-xx", Language.GetCommonItem("accept"));
                Assert.Equal("Test plug-in", Language.GetPluginLocalName(new TestPlugin("mpTest")));
                Assert.Equal("Second command", Language.GetPluginLocalName("mpTest", 2));

                // a missing key or node falls back: empty item, the plug-in's own name
                Assert.Equal(string.Empty, Language.GetItem("mpTest", "h2"));
                Assert.Equal("mpOther", Language.GetPluginLocalName("mpOther"));

                Language.SetCurrentLanguage("yy-YY");
                Assert.Equal("other", Language.GetItem("mpTest", "h1"));

                // No zz-ZZ file is written, so the lookup gives an empty string; it does not fall
                // back to the xx-XX or yy-YY text loaded before.
                Language.SetCurrentLanguage("zz-ZZ");
                Assert.Equal(string.Empty, Language.GetItem("mpTest", "h1"));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }
    }
}
