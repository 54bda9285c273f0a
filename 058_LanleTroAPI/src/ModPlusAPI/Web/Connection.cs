/*
 * Checks whether the site answers and hands out a download client with the proxy settings applied.
 * The check builds a private client bound to the site address, requests a small probe file and
 * reads any reply with content as available.
 */
namespace ModPlusAPI.Web
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Relay;

    /// <summary>
    /// Соединение с сайтом
    /// </summary>
    public static class Connection
    {
        /// <summary>
        /// Отвечает ли сайт (с учетом настроек прокси)
        /// </summary>
        public static async Task<bool> CheckConnectionToSiteAsync()
        {
            try
            {
                using (var client = new SiteClient())
                {
                    // A non-success reply makes GetStreamAsync return null, so this gives false.
                    return await client.IsAvailable();
                }
            }
            catch (Exception)
            {
                // Timeouts, proxy or network failures count as unavailable instead of throwing.
                return false;
            }
        }

        /// <summary>
        /// Клиент для загрузки файлов с сайта с настройками прокси
        /// </summary>
        public static WebClient GetWebClient()
        {
            var client = new WebClient();
            Proxy.SetProxy(client);
            // The caller owns the returned client and must dispose it.
            return client;
        }

        private sealed class SiteClient : WebApiClient
        {
            public SiteClient()
                : base(RelayOperations.Target.Site)
            {
            }

            public async Task<bool> IsAvailable()
            {
                using (var stream = await GetStreamAsync("checkProxy.txt"))
                {
                    return stream != null;
                }
            }
        }
    }
}
