using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using mideDor.Commands;
using ModPlusAPI;

namespace mideDor.Services.Impl.Printer.Settings
{
    /// <summary>
    /// Настройки BullZip.
    /// </summary>
    public class BullZipSettings
    {
        private const string SettingExePath = @"C:\Program Files\Bullzip\PDF Printer\API\EXE\config.exe";

        /// <summary>
        /// Получает путь к настройкам для Bull Zip.
        /// </summary>
        public static string ConfigExePath => SettingExePath;

        /// <summary>
        /// Очистить все настройки.
        /// </summary>
        public static void ClearAll()
        {
            Execute("/C");
        }

        /// <summary>
        /// Удалить значение из настроек.
        /// </summary>
        /// <param name="name">
        /// Имя.
        /// </param>
        public static void Remove(string name)
        {
            Execute("/R " + Quote(name));
        }

        /// <summary>
        /// Установить состояние настнойки.
        /// </summary>
        /// <param name="name">
        /// Имя.
        /// </param>
        /// <param name="value">
        /// Значение.
        /// </param>
        public static void SetValue(string name, string value)
        {
            Execute("/S " + Quote(name) + " " + Quote(value));
        }

        /// <summary>
        /// Escapes the value by command-line quoting rules. Backslashes before a quote are doubled
        /// and the quote is escaped; trailing backslashes are doubled so the closing quote stays
        /// intact. For example, a\ becomes "a\\". Null is quoted as an empty string.
        /// </summary>
        private static string Quote(string value)
        {
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        private static void Execute(string args)
        {
            if (!File.Exists(SettingExePath))
            {
                PrintCommand.Logger?.Error(
                    "[Bullzip] Не найдена конфигурационная утилита принтера: " +
                    "\"C:\\Program Files\\Bullzip\\PDF Printer\\API\\EXE\\config.exe\"",
                    null,
                    nameof(Execute));
                throw new ApplicationException(Language.GetItem("err2"));
            }

            PrintCommand.Logger?.Debug("[Bullzip] config.exe " + args, nameof(Execute));
            // Waits for config.exe to exit, so a setting is applied when this returns.
            using (var process = Process.Start(SettingExePath, args))
            {
                process?.WaitForExit();
            }
        }
    }
}
