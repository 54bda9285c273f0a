/*
 * Checks that three process-wide parts of the API library keep data across reloads and sessions,
 * all inside the fixture's temp data folder. Values written to the user config file read back
 * after the file changes on disk. Plugin settings keep their type when written under one culture
 * and read under another. A log with Forever lifetime appends to the same file from a second
 * logger. The class joins the API library collection because these settings and the data folder
 * are shared by the whole process.
 */
namespace LanleTro.Tests.ApiLibrary
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using Xunit;

    [Collection(ApiLibraryCollection.Name)]
    public class SettingsTests
    {
        [Fact]
        public void SettingSavedThroughUserConfigFileReadsBackAfterReload()
        {
            // The value keeps its trailing space, and the read-back below compares it exactly. The
            // last argument is true here and false on the next call, and both values come back.
            UserConfigFile.SetValue("mpTest", "Splitter", "; ", true);
            UserConfigFile.SetValue("mpTest", "Configuration_Plan 1", "A", false);
            UserConfigFile.SaveConfigFile();

            // another host program writing the file makes the library read it again
            var fileName = UserConfigFile.FullFileName;
            // The path prefix shows the config file lies under the fixture's data folder, so
            // changing its write time touches no real user file.
            Assert.StartsWith(Constants.CurrentDirectory, fileName);
            File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow.AddMinutes(-5));

            Assert.Equal("; ", UserConfigFile.GetValue("mpTest", "Splitter"));
            Assert.Equal("A", UserConfigFile.GetValue("mpTest", "Configuration_Plan 1"));
            // A key that was never written reads as an empty string, not null.
            Assert.Equal(string.Empty, UserConfigFile.GetValue("mpTest", "Missing"));
        }

        [Fact]
        public void PluginSettingsKeepTheirTypeWhateverTheCulture()
        {
            var utils = new UserConfigFileUtils(new TestPlugin("mpTyped"));
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // In ru-RU the decimal separator is a comma and in the invariant culture it is a
                // dot. So 1.5 reads back only if it is stored without depending on the culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                utils.SetValue(1.5, "Offset");
                utils.SetValue(SupportedProduct.Renga, "Product");
                utils.SetValue(true, "IsOn");

                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal(1.5, utils.GetValue(0.0, "Offset"));
                Assert.Equal(SupportedProduct.Renga, utils.GetValue(SupportedProduct.AutoCAD, "Product"));
                Assert.True(utils.GetValue(false, "IsOn"));
                // Both lines fall back to the default of 8: "Missing" has no value, and "Product"
                // holds an enum name that cannot be read as an int.
                Assert.Equal(8, utils.GetValue(8, "Missing"));
                Assert.Equal(8, utils.GetValue(8, "Product"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ForeverLogKeepsItsRecordsInTheNextSession()
        {
            // Two loggers with the same name and Forever lifetime act as two sessions. The second
            // file holding both lines shows that the first session's record is kept.
            var first = new ModPlusAPI.Services.LoggerService("mpTestForever", LogFileLifetime.Forever);
            first.LogInfo("first session");

            var second = new ModPlusAPI.Services.LoggerService("mpTestForever", LogFileLifetime.Forever);
            second.LogInfo("second session");

            var text = File.ReadAllText(second.LogFilePath);
            Assert.Contains("first session", text);
            Assert.Contains("second session", text);
        }
    }
}
