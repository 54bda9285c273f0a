using System;
using System.Collections.Generic;
using System.Linq;
using CyraVel.Dto.Enums;

namespace CyraVel.Dto
{
    /// <summary>
    /// Пользователь, которому разрешена работа с сервером
    /// </summary>
    public class LicenseServerValidUser
    {
        /// <summary>
        /// Database id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Разрешено работать со всеми продуктами
        /// </summary>
        public bool CanWorkWithAll { get; set; }

        /// <summary>
        /// Продукт, с которым работает пользователь. Имеет значение только если <see cref="CanWorkWithAll"/> = <see langword="false" />
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Адрес Email пользователя
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Пользователь может запускать плагин на локальном сервере
        /// </summary>
        public bool IsValidForWork { get; set; }

        /// <summary>
        /// ФИО
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Индентификатор сервера
        /// </summary>
        public Guid ServerGuid { get; set; }

        /// <summary>
        /// Id группы
        /// </summary>
        public long UserGroupId { get; set; }

        /// <summary>
        /// Database id of color identifier
        /// </summary>
        public long ColorId { get; set; }

        /// <summary>
        /// Занять рабочее место
        /// </summary>
        public bool PlaceLocked { get; set; }

        /// <summary>
        /// Обновление данных из другого пользователя
        /// </summary>
        /// <param name="user">Пользоваетль, который используется в качестве источника данных</param>
        public void UpdateFrom(LicenseServerValidUser user)
        {
            // Every field is copied, Id included, so after the call this user matches the source
            // exactly.
            Id = user.Id;
            CanWorkWithAll = user.CanWorkWithAll;
            ProductFor = user.ProductFor;
            Email = user.Email;
            IsValidForWork = user.IsValidForWork;
            Name = user.Name;
            ServerGuid = user.ServerGuid;
            UserGroupId = user.UserGroupId;
            ColorId = user.ColorId;
            PlaceLocked = user.PlaceLocked;
        }

        /// <summary>
        /// Получение стилей отображения по его идентификатору
        /// </summary>
        /// <param name="colors">Список настроек</param>
        /// <returns>Строка со стилями для блока</returns>
        public string GetColorStyles(List<LicenseServerUserColor> colors)
        {
            // ColorId zero or an unknown Id finds no colour and gives an empty style. A null list
            // throws.
            var color = colors.FirstOrDefault(c => c.Id == ColorId);
            // Example: background "#fff" and foreground "#000" give "background:#fff;color:#000;".
            return color != null ? $"background:{color.BackgroundHex};color:{color.ForegroundHex};" : string.Empty;
        }

        /// <summary>
        /// Совпадение строки поиска
        /// </summary>
        /// <param name="searchString">Строка поиска</param>
        /// <returns>True - в случае совпадения</returns>
        public bool IsMatchSearchString(string searchString)
        {
            // Only Name and Email are searched, case-insensitively, with nulls read as empty; a
            // null searchString throws.
            if ((Name ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (Email ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }
    }
}
