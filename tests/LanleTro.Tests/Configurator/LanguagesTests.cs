/*
 * Writes temporary language files into Constants.LanguagesDirectory, lists languages through
 * Language.GetLanguagesByFiles, and switches the current language as the view model would. Under
 * ModPlusAPI, each file holds the names of the languages in its own tongue, and under a plug-in's
 * element it holds that plug-in's LocalName. Display names are looked up in the current language's
 * file. The finally blocks reset the language and delete the files, so other tests in the
 * collection see none of them.
 */
namespace LanleTro.Tests.Configurator
{
    using System.IO;
    using System.Linq;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// The languages of the configurator's view model: the list comes from the language files, and
    /// switching the current language renames the languages and the plug-ins as the view model does
    /// (its window can't open here).
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class LanguagesTests
    {
        [Fact]
        public void LanguagesAreListedFromTheirFilesAndSwitchingRenamesLanguagesAndPlugins()
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "en-US.xml"),
                "<ModPlus><ModPlusAPI><en-US>English</en-US><ru-RU>Russian</ru-RU></ModPlusAPI>" +
                "<mpConfigTest><LocalName>Numbering</LocalName></mpConfigTest></ModPlus>");
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "ru-RU.xml"),
                "<ModPlus><ModPlusAPI><en-US>Английский</en-US><ru-RU>Русский</ru-RU></ModPlusAPI>" +
                "<mpConfigTest><LocalName>Нумерация</LocalName></mpConfigTest></ModPlus>");
            Language.SetCurrentLanguage("ru-RU");
            try
            {
                var languages = Language.GetLanguagesByFiles();
                var english = languages.Single(l => l.Name == "en-US");
                // The current language is found by comparing names with
                // Language.CurrentLanguageName, not assumed from the list order.
                var current = languages.First(l => l.Name.Equals(Language.CurrentLanguageName));
                Assert.Equal(("Русский", "Английский"), (current.DisplayName, english.DisplayName));
                // The plug-in's name comes from mpConfigTest/LocalName in the current language's
                // file.
                Assert.Equal("Нумерация", Language.GetPluginLocalName("mpConfigTest"));

                Language.SetCurrentLanguage(english.Name);
                // Through UpdateDisplayName, each item re-reads its name from the file of the new
                // current language.
                languages.ForEach(l => l.UpdateDisplayName());

                Assert.Equal("en-US", Language.CurrentLanguageName);
                Assert.Equal(("Russian", "English"), (current.DisplayName, english.DisplayName));
                Assert.Equal("Numbering", Language.GetPluginLocalName("mpConfigTest"));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "en-US.xml"));
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "ru-RU.xml"));
            }
        }

        [Fact]
        public void LanguageWithoutNameInTheCurrentFileShowsItsOwnName()
        {
            // The de-DE file names no language, while the fr-FR file names de-DE as allemand.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "de-DE.xml"), "<ModPlus><ModPlusAPI /></ModPlus>");
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "fr-FR.xml"), "<ModPlus><ModPlusAPI><de-DE>allemand</de-DE></ModPlusAPI></ModPlus>");
            Language.SetCurrentLanguage("fr-FR");
            try
            {
                var german = Language.GetLanguagesByFiles().Single(l => l.Name == "de-DE");
                Assert.Equal("allemand", german.DisplayName);

                Language.SetCurrentLanguage("de-DE");
                german.UpdateDisplayName();

                // The de-DE file has no de-DE entry, so the display name falls back to the
                // language's own code.
                Assert.Equal("de-DE", german.DisplayName);
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "de-DE.xml"));
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "fr-FR.xml"));
            }
        }
    }
}
