/*
 * Saves a UserConfiguration to an XML file chosen in a save dialog and loads one back from a file
 * chosen in an open dialog, using an XmlSerializer for UserConfiguration in both directions.
 * Cancelling the save dialog writes nothing. On import, a cancelled dialog or a file whose root
 * element is not UserConfiguration returns null.
 */
namespace mpNumbering.Helpers
{
    using System.IO;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Export and import of configurations to and from xml files
    /// </summary>
    public class ExportImportHelper
    {
        /// <summary>
        /// Export configuration to file
        /// </summary>
        /// <param name="configuration">Configuration for export</param>
        public static void ExportConfigurationToXmlFile(UserConfiguration configuration)
        {
            // create save file dialog
            SaveFileDialog openFileDialog = new SaveFileDialog
            {
                Filter = @"xml|*.xml", AddExtension = true, OverwritePrompt = true, 
                InitialDirectory = Constants.UserDataDirectory, 
                FileName = $"{configuration.ConfigurationName}.xml"
            };
            // check file open
            if (openFileDialog.ShowDialog() != true)
                return;
            // FileMode.Create truncates an existing file, which the dialog has already confirmed
            // through OverwritePrompt; FileShare.None blocks other access while writing.
            using (var fileStream = new FileStream(
                       openFileDialog.FileName,
                       FileMode.Create,
                       FileAccess.Write,
                       FileShare.None))
            {
                var formatter = new XmlSerializer(typeof(UserConfiguration));
                formatter.Serialize(fileStream, configuration);
            }
        }

        /// <summary>
        /// Import configuration from file
        /// </summary>
        public static UserConfiguration ImportConfigurationFromXmlFile()
        {
            // create open file dialog
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = @"xml|*.xml", Multiselect = false
            };
            if (openFileDialog.ShowDialog() != true)
                return null;
            // The whole file is parsed first, so malformed XML throws here and nothing catches it.
            var root = XElement.Load(openFileDialog.FileName);
            // UserConfiguration is the root element name XmlSerializer writes for this type, so
            // any other root shows a warning and returns null.
            if (root.Name != "UserConfiguration")
            {
                MessageBox.Show(Language.GetItem("msg1"), MessageBoxIcon.Warning);
                return null;
            }

            var formatter = new XmlSerializer(typeof(UserConfiguration));
            // The "as" cast returns null if the deserialized object is not a UserConfiguration.
            return formatter.Deserialize(root.CreateReader()) as UserConfiguration;
        }
    }
}
