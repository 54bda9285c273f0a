/*
 * Builds the two backup entries, one for the configuration file and one for plugin settings. Each
 * is titled and described from the language section and given the email in a one-element array.
 */
using System.Collections.Generic;

namespace ModPlusAPI.UserInfo.Backup
{
    internal class BackupItemsFactory
    {
        /// <summary>
        /// Returns a new list on each call, with the configuration file entry first and the plugin
        /// settings entry second.
        /// </summary>
        public static ICollection<BackupItem> GetBackupItems(string email)
        {
            var result = new List<BackupItem>();

            var backupItem = new BackupItem(
                GetLangItem("bi1"), GetLangItem("bi1d"), BackupItemType.ConfigurationFile, new[] { email });
            result.Add(backupItem);

            backupItem = new BackupItem(
                GetLangItem("bi2"), GetLangItem("bi2d"), BackupItemType.PluginsSettings, new[] { email });
            result.Add(backupItem);

            return result;
        }

        /// <summary>
        /// Reads text from the "LanleTroAPI" language section, the same one the notifications view
        /// model uses.
        /// </summary>
        private static string GetLangItem(string key)
        {
            return Language.GetItem("LanleTroAPI", key);
        }
    }
}
