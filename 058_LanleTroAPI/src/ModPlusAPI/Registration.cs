namespace ModPlusAPI
{
    using System;
    using System.Linq;
    using Abstractions;
    using CyraVel.Dto;
    using CyraVel.Dto.Enums;
    using Enums;
    using LicenseServer;
    using UserInfo;

    /// <summary>
    /// Проверка лицензии плагина. Плагин куплен, если лицензию выдал сервер лицензий (локальный или веб)
    /// или если сведения о пользователе, полученные с сервера LanleTro, содержат действующую подписку на
    /// продукт плагина или лицензию на сам плагин
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Дата, по которой проверяются сроки подписок
        /// </summary>
        public static DateTime GetNowDate() => DateTime.Today;

        /// <summary>
        /// Куплен ли плагин
        /// </summary>
        /// <param name="plugin">Плагин</param>
        public static bool IsFunctionBought(IModPlusPluginGeneral plugin)
        {
            if (Variables.IsLocalLicenseServerEnable)
                return LicenseServerClient.Instance.IsLicenseIssued;
            if (Variables.IsWebLicenseServerEnable)
                return WebLicenseServerClient.Instance.IsLicenseIssued;

            var userInfo = UserInfoService.GetSavedUserInfo();
            if (userInfo == null || UserInfoService.IsUserBlocked(userInfo))
                return false;

            var productFor = ToProductFor(plugin.SupportedProduct);
            var nowDate = GetNowDate();
            var hasSubscription = (userInfo.SubscribeLicenses ?? Enumerable.Empty<SubscribeLicenseInfoDto>())
                .Where(s => !s.IsForWebLicenseServer)
                .Where(s => string.IsNullOrEmpty(s.Product) || s.Product == productFor.ToString())
                .Select(s => SubscribeLicenseInfoDto.GetSubscribeStatus(s, nowDate))
                .Any(status => status == SubscribeStatus.Active || status == SubscribeStatus.Expires);
            if (hasSubscription)
                return true;

            return (userInfo.SingleFunctionLicenses ?? Enumerable.Empty<SingleFunctionLicenseInfoDto>())
                .Any(l => l.FunctionName == plugin.Name && l.ProductFor == productFor);
        }

        /// <summary>
        /// Идет ли пробный период плагина. Пробный период выдает сервер LanleTro бесплатной подпиской
        /// (запрос RequestFreeSubscription), и пока она действует, плагин считается купленным
        /// (<see cref="IsFunctionBought"/>). Без нее пробного периода нет: он не начинается на машине
        /// пользователя
        /// </summary>
        /// <param name="plugin">Плагин</param>
        /// <param name="daysLeft">Оставшиеся дни пробного периода</param>
        public static bool TestPeriodIsOn(IModPlusPluginGeneral plugin, out int daysLeft)
        {
            daysLeft = 0;
            return false;
        }

        /// <summary>
        /// Идет ли пробный период плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        /// <param name="daysLeft">Оставшиеся дни пробного периода</param>
        public static bool TestPeriodIsOn(IModPlusPlugin plugin, ref int daysLeft)
        {
            var result = TestPeriodIsOn((IModPlusPluginGeneral)plugin, out var days);
            daysLeft = days;
            return result;
        }

        private static ProductFor ToProductFor(SupportedProduct product)
        {
            return product switch
            {
                SupportedProduct.AutoCAD => ProductFor.AutoCAD,
                SupportedProduct.Revit => ProductFor.Revit,
                SupportedProduct.Renga => ProductFor.Renga,
                SupportedProduct.nanoCAD => ProductFor.nanoCAD,
                _ => throw new ArgumentOutOfRangeException(nameof(product), product, null)
            };
        }
    }
}
