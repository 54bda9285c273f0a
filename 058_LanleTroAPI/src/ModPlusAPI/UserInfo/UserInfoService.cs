namespace ModPlusAPI.UserInfo
{
    using System;
    using System.Net.NetworkInformation;
    using System.Linq;
    using System.Threading.Tasks;
    using CyraVel.Dto;
    using Web;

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
        /// Показать окно настроек уведомлений о новостях
        /// </summary>
        public static void ShowUserNotificationSettings()
        {
            new Windows.UserNotificationsWindow { DataContext = new UserNotificationsViewModel() }.ShowDialog();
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
