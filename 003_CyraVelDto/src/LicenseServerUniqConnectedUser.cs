using CyraVel.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraVel.Dto
{
    /// <summary>
    /// Уникальный подключившийся пользователь в определенный день
    /// </summary>
    public class LicenseServerUniqConnectedUser
    {
        /// <summary>
        /// List of IP addresses from which this user has connected
        /// </summary>
        public List<string> IpAddresses { get; set; } = new List<string>();

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Plugin
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// ФИО
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Группа
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Цвета подсвеивания
        /// </summary>
        public string UiColorStyle { get; set; } = string.Empty;

        /// <summary>
        /// Совпадение строки поиска
        /// </summary>
        /// <param name="searchString">Строка поиска</param>
        /// <returns>True - в случае совпадения</returns>
        public bool IsMatchSearchString(string searchString)
        {
            // Null fields are treated as empty strings, and the match is a case-insensitive
            // substring test. A null searchString makes IndexOf throw; an empty one matches
            // everything.
            if ((UserName ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (Email ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            // The IP list is checked only when the name and email did not match; a null list gives
            // false instead of throwing.
            return IpAddresses != null &&
                   IpAddresses.Any(ip => (ip ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// String view
        /// </summary>
        public override string ToString()
        {
            // A null IP list prints as empty, so ToString never throws on it; null Email or
            // UserName print as empty text.
            return $"{Email} | {string.Join(", ", IpAddresses ?? new List<string>())} | {UserName}";
        }
    }
}
