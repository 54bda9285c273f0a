using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Элемент белого или черного списка для сервера лицензий
    /// </summary>
    public class LicenseServerPermissionItem
    {
        /// <summary>
        /// Database id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Индентификатор сервера
        /// </summary>
        public Guid ServerGuid { get; set; }

        /// <summary>
        /// Используется массив в черном списке
        /// </summary>
        public bool UseInBlackList { get; set; }

        /// <summary>
        /// Адрес пользователя
        /// </summary>
        public string UserIp { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Email пользователя
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// Обновление данных из другого элемента
        /// </summary>
        /// <param name="item">Элемент - источник данных</param>
        public void UpdateFrom(LicenseServerPermissionItem item)
        {
            // Every field is copied, Id included, so after the call this item matches the source
            // exactly.
            Id = item.Id;
            ServerGuid = item.ServerGuid;
            UseInBlackList = item.UseInBlackList;
            UserName = item.UserName;
            UserEmail = item.UserEmail;
            UserIp = item.UserIp;
        }
    }
}
