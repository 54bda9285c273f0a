namespace ModPlusAPI.UserInfo
{
    using System;
    using System.Net.NetworkInformation;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using CyraVel.Dto;
    using CyraVel.Dto.Enums;
    using Web;
    using Windows;

    /// <summary>
    /// Сведения о пользователе и его лицензиях, полученные с сервера LanleTro
    /// </summary>
    public static class UserInfoService
    {
        /// <summary>
        /// Запросить сведения о пользователе с сервера
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="token">Токен авторизации</param>
        public static async Task<UserInfoResponseDto> GetUserInfoResponseAsync(int userId, string token)
        {
            using (var client = await ApiClient.CreateClientAsync())
            {
                return await client.GetUserInfo(new UserInfoRequestDto
                {
                    UserId = userId,
                    Token = token,
                    MacAddress = GetMacAddress()
                });
            }
        }

        /// <summary>
        /// Сведения о пользователе из сохраненной зашифрованной строки или null
        /// </summary>
        /// <param name="userInfoHash">Зашифрованные сведения</param>
        public static UserInfoResponseDto GetUserInfoResponseFromHash(string userInfoHash)
        {
            return Helpers.DecryptUserInfo(userInfoHash);
        }

        /// <summary>
        /// Сохраненные сведения о пользователе: полученные при последнем подключении, иначе сохраненные
        /// для работы без подключения, иначе null
        /// </summary>
        public static UserInfoResponseDto GetSavedUserInfo()
        {
            return GetUserInfoResponseFromHash(Variables.UserInfoHash) ??
                   GetUserInfoResponseFromHash(Variables.UserInfoHashNoConnection);
        }

        /// <summary>
        /// Заблокирован ли пользователь: администратором или за превышение числа рабочих мест, если
        /// эта блокировка для него не отключена
        /// </summary>
        /// <param name="userInfo">Сведения о пользователе</param>
        public static bool IsUserBlocked(UserInfoResponseDto userInfo)
        {
            return userInfo.IsBlockedByAdmin || (userInfo.IsBlockedByToken && !userInfo.IgnoreBlockByToken);
        }

        /// <summary>
        /// Куплен ли плагин по сведениям о пользователе: лицензия на плагин для этой версии продукта
        /// или действующая подписка. Только для показа (кнопка "Купить"); лицензию при запуске
        /// плагина проверяет <see cref="Registration.IsFunctionBought"/>
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="productVersion">Версия продукта (пустая для Renga)</param>
        /// <param name="userInfo">Сведения о пользователе</param>
        public static bool IsFunctionBought(string name, string productVersion, UserInfoResponseDto userInfo)
        {
            if (userInfo == null || IsUserBlocked(userInfo))
                return false;
            var nowDate = Registration.GetNowDate();
            if ((userInfo.SubscribeLicenses ?? Enumerable.Empty<SubscribeLicenseInfoDto>())
                .Where(s => !s.IsForWebLicenseServer)
                .Select(s => SubscribeLicenseInfoDto.GetSubscribeStatus(s, nowDate))
                .Any(status => status == SubscribeStatus.Active || status == SubscribeStatus.Expires))
                return true;
            return (userInfo.SingleFunctionLicenses ?? Enumerable.Empty<SingleFunctionLicenseInfoDto>())
                .Any(l => l.FunctionName == name && (l.ProductVersion ?? string.Empty) == (productVersion ?? string.Empty));
        }

        /// <summary>
        /// Показать окно сведений о пользователе (вход, выход, лицензии)
        /// </summary>
        /// <returns>True - пользователь вошел, вышел или сменился</returns>
        public static bool ShowUserInfo()
        {
            var userId = Variables.UserId;
            var token = Variables.UserAuthToken;
            new UserInfoWindow { DataContext = new UserInfoViewModel(null) }.ShowDialog();
            return userId != Variables.UserId || token != Variables.UserAuthToken;
        }

        /// <summary>
        /// Показать окно настройки уведомлений о новостях
        /// </summary>
        public static void ShowUserNotificationSettings()
        {
            new UserNotificationsWindow { DataContext = new UserNotificationsViewModel() }.ShowDialog();
        }

        /// <summary>
        /// Показать окно обратной связи от имени вызывающей программы
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowFeedback()
        {
            new FeedbackWindow(Assembly.GetCallingAssembly().GetName().Name).ShowDialog();
        }

        private static string GetMacAddress()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault(a => !string.IsNullOrEmpty(a)) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
