/*
 * Loads and saves the whole preset list as one XML file in the user data directory, using
 * XmlSerializer for List<PreSet>. Errors in either direction are shown in an exception box instead
 * of being thrown. Loading returns a new empty list when the file is missing or cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprContextFilter.Models;

namespace mprContextFilter.Services
{
    /// <summary>
    /// Service for presets
    /// </summary>
    public static class PreSetService
    {
        private static readonly string PresetsFile;

        static PreSetService()
        {
            // Computed once, on first use of the class.
            PresetsFile = Path.Combine(Constants.UserDataDirectory, "ContextFilterPresets.xml");
        }

        /// <summary>
        /// Загрузить пресеты
        /// </summary>
        /// <returns>Преднастроеки</returns>
        public static List<PreSet> LoadPreSets()
        {
            try
            {
                if (File.Exists(PresetsFile))
                {
                    using (FileStream fileStream =
                           new FileStream(PresetsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<PreSet>));
                        return xmlSerializer.Deserialize(fileStream) as List<PreSet>;
                    }
                }
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }

            // Reached when the file does not exist or loading failed, so the first run starts with
            // no presets.
            return new List<PreSet>();
        }

        /// <summary>
        /// Сохранить пресеты
        /// </summary>
        /// <param name="preSets">Пресеты</param>
        public static void Save(List<PreSet> preSets)
        {
            try
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                using (FileStream fileStream =
                       new FileStream(PresetsFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // FileMode.Create truncates any existing file, so the list passed in replaces
                    // every previously saved preset.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<PreSet>));
                    xmlSerializer.Serialize(fileStream, preSets);
                }
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }
    }
}
