/*
 * Renames legacy configuration files in the user data directory to their current names, and does
 * so once. The first file is moved as it is, while the second is rebuilt as XML under a new root.
 * Any exception ends the migration silently.
 */
using System.IO;
using System.Xml.Linq;
using ModPlusAPI;

namespace elveRa.Services
{
    internal static class ConfigurationMigrateService
    {
        public static void Migrate()
        {
            try
            {
                string sourceFile =
                    Path.Combine(Constants.UserDataDirectory, @"SectionAnnotationsDefaultConfiguration.xml");
                if (File.Exists(sourceFile))
                {
                    string targetFile =
                        Path.Combine(Constants.UserDataDirectory, @"elveRa_DynamicConfiguration.xml");
                    // If the target already exists, the source is not moved, and the delete below
                    // then discards it. After a move, the delete finds no file.
                    if (!File.Exists(targetFile)) File.Move(sourceFile, targetFile);

                    File.Delete(sourceFile);
                }

                sourceFile =
                    Path.Combine(Constants.UserDataDirectory, @"SectionAnnotationConfigurations.xml");
                string targetFile2 = Path.Combine(Constants.UserDataDirectory, @"elveRa.xml");
                // This step runs only when the new file is absent, so an existing one is never
                // overwritten.
                if (File.Exists(sourceFile) && !File.Exists(targetFile2))
                {
                    XElement root = new XElement("elveRa");
                    XElement newRoot = new XElement(@"StatesStorageItems");
                    XElement rootOld = XElement.Load(sourceFile);
                    XElement old = rootOld.Element(@"SectionAnnotationConfigurations");
                    if (old != null)
                    {
                        // For example, an old root whose SectionAnnotationConfigurations child
                        // holds two StatesStorageItem elements gives an elveRa root with those two
                        // items under StatesStorageItems. If that child is missing, the container
                        // is left empty.
                        foreach (XElement xElement in old.Elements("StatesStorageItem"))
                        {
                           newRoot.Add(xElement);
                        }
                    }

                    root.Add(newRoot);
                    root.Save(targetFile2);

                    // Удаляем старый файл
                    File.Delete(sourceFile);
                }
            }
            catch
            {
                // ignore
            }
        }
    }
}
