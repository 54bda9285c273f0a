using CyraVel.Dto.Enums;
using System;
using System.Collections.Generic;

namespace CyraVel.Dto
{
    /// <summary>
    /// Коротнкая версия функции
    /// </summary>
    public class ShortPluginDto
    {
        /// <summary>
        /// Имя функции
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Раздел
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Цена
        /// </summary>
        public double Price { get; set; }
    }

    /// <summary>
    /// Информация об отдельной лицензии
    /// </summary>
    public class SingleFunctionLicenseInfoDto
    {
        /// <summary>
        /// Имя функции
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Версия продукта, с которой работает плагин для этой опции
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Раздел
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Локализованное имя функции (для внутреннего использования на сервере - при формировании писем пользователям)
        /// </summary>
        public string LocalName { get; set; } = string.Empty;
    }
    
    /// <summary>
    /// Информация о подписочной лицензии
    /// </summary>
    public class SubscribeLicenseInfoDto
    {
        /// <summary>
        /// Information that the product belongs to the corporate license
        /// </summary>
        public bool IsCorporate { get; set; }

        /// <summary>
        /// Корпоративный ключ (используется при управлении корпоративной подпиской для привязки к пользователю)
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Срок подписки в месяцах (не дата)
        /// </summary>
        public int PeriodInMonth { get; set; }

        /// <summary>
        /// Продукт, для которого выполняет действие. Например AutoCAD, Revit. Если поле пустое, должна быть устновлена флаг IsCorporate
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Дата начала действия подписки
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания действия подписки
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Дата окончания подписки (ключ не действует с 00:00 дня <see cref="EndDate"/>)
        /// </summary>
        public DateTime DisplayEndTime => EndDate.AddDays(-1);

        /// <summary>
        /// Количество рабочих мест
        /// </summary>
        public int WorkplaceCount { get; set; }

        /// <summary>
        /// Статус
        /// </summary>
        public SubscribeStatus Status { get; set; }

        /// <summary>
        /// Подписка используется на сервере по аренде лицензий
        /// </summary>
        public bool IsForWebLicenseServer { get; set; }

        /// <summary>
        /// Установка статуса
        /// </summary>
        public void SetStatus()
        {
            // Today is local machine time, so the status can differ by a day from a server
            // computing it on its own date.
            Status = GetSubscribeStatus(this, DateTime.Today);
        }

        /// <summary>
        /// Метод вычисления статуса подписки:
        /// <para>- НЕ ЗАБЫТЬ! СИСТЕМНАЯ ДАТА может отличаться на 1 день в большую или меньшую сторону, поэтому
        /// дату определения статуса нужно передать в параметры - <paramref name="nowDate"/>.</para>
        /// <para>- Не стартовала - <see cref="SubscribeStatus.NotYetStarted"/> - начальная дата больше текущей</para>
        /// <para>- Активна - <see cref="SubscribeStatus.Active"/> - значение по умолчанию</para>
        /// <para>- Истекает скоро - <see cref="SubscribeStatus.Expires"/> - до даты окончания меньше 14 дней</para>
        /// <para>- Истекла - <see cref="SubscribeStatus.HasExpired"/> - текущая дата больше или равна дате окончания</para>
        /// </summary>
        /// <param name="subscribeLicenseInfo"><see cref="SubscribeLicenseInfoDto"/></param>
        /// <param name="nowDate">Current date</param>
        /// <returns>Статус подписки</returns>
        public static SubscribeStatus GetSubscribeStatus(SubscribeLicenseInfoDto subscribeLicenseInfo, DateTime nowDate)
        {
            // Only the date parts are compared, so the time of day never affects the status.
            var serverDate = nowDate.Date;
            // A start later than today wins over every other check, even when the end date has
            // already passed.
            if (subscribeLicenseInfo.StartDate.Date > serverDate)
                return SubscribeStatus.NotYetStarted;
            // The end date is exclusive: on the end day itself the subscription has expired.
            if (serverDate >= subscribeLicenseInfo.EndDate.Date)
                return SubscribeStatus.HasExpired;
            // Fewer than 14 whole days left means Expires. Example: ending on the 20th, checked on
            // the 7th gives 13 days, so Expires; checked on the 6th gives 14 days, so Active.
            if (subscribeLicenseInfo.EndDate.Date - serverDate < TimeSpan.FromDays(14))
                return SubscribeStatus.Expires;
            return SubscribeStatus.Active;
        }
    }

    /// <summary>
    /// Пользователь (базовые данные для авторизации)
    /// </summary>
    public class UserAuthData
    {
        /// <summary>
        /// Id пользователя
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Indificator
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// Модель запроса информации о пользователе
    /// </summary>
    public class UserInfoRequestDto
    {
        /// <summary>
        /// Id пользователя
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Токен для проверки данных
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Учитывается только на стороне сервера, на клиенте не находит применения
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Список серийных номеров жёстких дисков, учитывается только на стороне сервера, на клиенте не находит применения
        /// </summary>
        public List<string> HdSerialNumbers { get; set; }
    }

    /// <summary>
    /// Информация о пользователе после авторизации
    /// </summary>
    public class UserInfoResponseDto
    {
        /// <summary>
        /// Информация запрошена с локальных данных
        /// </summary>
        [Obsolete]
        public bool IsLocalData { get; set; }

        /// <summary>
        /// Этот параметрн не мспользуется
        /// <para>Добавлен для сопоставления с <see cref="LanleTroAPI.Classes.UserDataModel"/></para>
        /// </summary>
        public int OriginalSiteUserId { get; set; }

        /// <summary>
        /// Информация, что пользователь заблокирован
        /// </summary>
        public bool IsBlockedByToken { get; set; }

        /// <summary>
        /// Заблокирован администратором на сервере
        /// </summary>
        public bool IsBlockedByAdmin { get; set; }

        /// <summary>
        /// Флаг заблокированного пользователя, при котором на клиенте НЕ будет сброшен токен 
        /// </summary>
        public bool IgnoreBlockByToken { get; set; }

        /// <summary>
        /// Количество уникальных рабочих мест для последних 10 дней
        /// </summary>
        public int UniqWorkplaceCount { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Логин
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Почта
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Время запроса на клиенте
        /// </summary>
        public DateTime RequestDateTime { get; set; }

        /// <summary>
        /// Ключ регистрации
        /// </summary>
        public string RegistrationKey { get; set; }

        /// <summary>
        /// Список лицензии на отдельные функции
        /// </summary>
        public List<SingleFunctionLicenseInfoDto> SingleFunctionLicenses { get; set; }
            = new List<SingleFunctionLicenseInfoDto>();

        /// <summary>
        /// Список подписочных лицензий
        /// </summary>
        public List<SubscribeLicenseInfoDto> SubscribeLicenses { get; set; }
            = new List<SubscribeLicenseInfoDto>();
    }
}
