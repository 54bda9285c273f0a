using CyraVel.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraVel.Dto
{
    /// <summary>
    /// License server data
    /// </summary>
    public class LicenseServerItem
    {
        /// <summary>
        /// Database id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Administrator id
        /// </summary>
        public int AdminId { get; set; }

        /// <summary>
        /// Индентификатор сервера
        /// </summary>
        public Guid ServerGuid { get; set; }

        /// <summary>
        /// Признак сервера - <see langword="true" /> - сервер работает, <see langword="false" /> - не работает / на паузе
        /// </summary>
        public bool IsWork { get; set; }

        /// <summary>
        /// Разрешить доступ по совпадению домена и email пользователя
        /// </summary>
        public bool MatchByEmailDomainName { get; set; }

        /// <summary>
        /// Домен почты
        /// </summary>
        public string EmailDomainName { get; set; }

        /// <summary>
        /// Продукт для совпадения почты
        /// </summary>
        public ProductFor EmailDomainProductFor { get; set; }

        /// <summary>
        /// Email matching mode: <see cref="EmailDomainProductFor"/> or all products.
        /// </summary>
        public bool EmailDomainCanWorkWithAll { get; set; }

        /// <summary>
        /// Доступ заблокирован
        /// </summary>
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Разрешено собирать данные о статистике запуска плагинов с местоположением
        /// </summary>
        public bool IsAllowedStatisticAdditionalDataCollect { get; set; }

        /// <summary>
        /// Используется белый список
        /// </summary>
        public bool UseWhiteList { get; set; }

        /// <summary>
        /// Используется черный список
        /// </summary>
        public bool UseBlackList { get; set; }

        /// <summary>
        /// Статистику считать по пользователям в белом списке
        /// </summary>
        public bool StatisticOfAllowedUsers { get; set; }

        /// <summary>
        /// Список зарегистрированных пользователей организации
        /// </summary>
        public List<LicenseServerValidUser> ValidUsers { get; set; }

        /// <summary>
        /// Группы пользователей
        /// </summary>
        public List<LicenseServerUserGroup> UserGroups { get; set; }

        /// <summary>
        /// Черный и белый списки
        /// </summary>
        public List<LicenseServerPermissionItem> PermissionItems { get; set; }

        /// <summary>
        /// Обновление данных из другого сервера
        /// </summary>
        /// <param name="item">Сервер - источник данных</param>
        public void UpdateFrom(LicenseServerItem item)
        {
            // The scalar fields are overwritten from the source unconditionally, including Id and
            // ServerGuid, so this object takes on the source's identity.
            Id = item.Id;
            AdminId = item.AdminId;
            ServerGuid = item.ServerGuid;
            IsWork = item.IsWork;
            MatchByEmailDomainName = item.MatchByEmailDomainName;
            EmailDomainName = item.EmailDomainName;
            EmailDomainProductFor = item.EmailDomainProductFor;
            EmailDomainCanWorkWithAll = item.EmailDomainCanWorkWithAll;
            IsBlocked = item.IsBlocked;
            IsAllowedStatisticAdditionalDataCollect = item.IsAllowedStatisticAdditionalDataCollect;

            UseBlackList = item.UseBlackList;
            UseWhiteList = item.UseWhiteList;
            StatisticOfAllowedUsers = item.StatisticOfAllowedUsers;

            // The lists are merged by Id, not replaced: entries missing from the source stay, and
            // entries with a matching Id are updated in place. The source and target lists must
            // both be non-null or the loop throws.
            foreach (var user in item.ValidUsers)
            {
                var spUser = ValidUsers.FirstOrDefault(u => u.Id == user.Id);
                if (spUser != null)
                    spUser.UpdateFrom(user);
                else
                    ValidUsers.Add(user);
            }

            // Groups are merged by Id with the same rules as the users above; nothing is ever
            // removed.
            foreach (var group in item.UserGroups)
            {
                var spGroup = UserGroups.FirstOrDefault(u => u.Id == group.Id);
                if (spGroup != null)
                    spGroup.UpdateFrom(group);
                else
                    UserGroups.Add(group);
            }

            // Black and white list entries are merged by Id as well; an entry deleted at the
            // source remains here.
            foreach (var pItem in item.PermissionItems)
            {
                var spPItem = PermissionItems.FirstOrDefault(i => i.Id == pItem.Id);
                if (spPItem != null)
                    spPItem.UpdateFrom(pItem);
                else
                    PermissionItems.Add(pItem);
            }
        }
    }
}
