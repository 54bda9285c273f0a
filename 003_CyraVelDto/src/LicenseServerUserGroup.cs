using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Группы пользователей сервера лицензий
    /// </summary>
    public class LicenseServerUserGroup
    {
        /// <summary>
        /// Database id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Имя группы
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Индентификатор сервера
        /// </summary>
        public Guid ServerGuid { get; set; }

        /// <summary>
        /// Обновление данных из группы
        /// </summary>
        /// <param name="group">Группа - источник данных</param>
        public void UpdateFrom(LicenseServerUserGroup group)
        {
            // Id and ServerGuid are overwritten too, so the target takes the source's identity.
            Id = group.Id;
            Name = group.Name;
            ServerGuid = group.ServerGuid;
        }
    }
}
