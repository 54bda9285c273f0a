using System;
using System.Net;
using System.Net.Http;

namespace ModPlusAPI.Web
{
    /// <summary>Прокси сервера</summary>
    public static class Proxy
    {
        private const string UseProxySettingsName = "UseProxySettings";
        private const string ProxySettingsLogin = "ProxySettingsLogin";
        private const string ProxySettingsPassword = "ProxySettingsPassword";
        private const string ProxySettingsAddress = "ProxySettingsAddress";
        private const string ProxySettingsPort = "ProxySettingsPort";

        /// <summary>Использовать настройки прокси сервера</summary>
        public static bool UseProxySettings
        {
            // A missing or unparsable registry value reads as false. The setter writes "True" or
            // "False", which bool.TryParse reads back.
            get => bool.TryParse(RegistryUtils.GetValue(UseProxySettingsName), out var b) && b;
            set => RegistryUtils.SetValue(UseProxySettingsName, value.ToString());
        }

        /// <summary>Разрешить использование loopback-адреса (127.0.0.1, localhost, ::1) в качестве прокси сервера.
        /// По умолчанию <see langword="false"/> — loopback-адреса трактуются как отсутствующий прокси
        /// и трафик идет напрямую. Включайте, если на машине действительно работает локальный прокси (например, Fiddler)
        /// и вы хотите, чтобы ModPlus шел через него.</summary>
        public static bool AllowLoopbackSystemProxy
        {
            // Same rule as UseProxySettings: anything other than a parsable "true" means false.
            get => bool.TryParse(RegistryUtils.GetValue("AllowLoopbackSystemProxy"), out var b) && b;
            set => RegistryUtils.SetValue("AllowLoopbackSystemProxy", value.ToString());
        }

        /// <summary>Сохранить настройки прокси сервера</summary>
        public static void SaveProxySettings(string address, string port, string login, string password)
        {
            // Values are stored exactly as given. They are validated only later, when GetWebProxy
            // builds the Uri.
            RegistryUtils.SetValue(ProxySettingsAddress, address);
            RegistryUtils.SetValue(ProxySettingsPort, port);
            RegistryUtils.SetValue(ProxySettingsLogin, login);
            RegistryUtils.SetValue(ProxySettingsPassword, password);
        }

        /// <summary>Загрузить настройки прокси сервера</summary>
        public static void LoadProxySettings(out string address, out string port, out string login, out string password)
        {
            address = RegistryUtils.GetValue(ProxySettingsAddress);
            port = RegistryUtils.GetValue(ProxySettingsPort);
            login = RegistryUtils.GetValue(ProxySettingsLogin);
            password = RegistryUtils.GetValue(ProxySettingsPassword);
        }

        /// <summary>Получение настроенного прокси сервера или <see langword="null"/></summary>
        public static IWebProxy GetWebProxy()
        {
            // Null here does not mean a direct connection, because SetProxy then falls back to the
            // system proxy.
            if (!UseProxySettings)
                return null;

            var address = RegistryUtils.GetValue(ProxySettingsAddress);
            var port = RegistryUtils.GetValue(ProxySettingsPort);

            if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(port))
                return null;

            Uri proxyUri;
            try
            {
                // Trimming comes first because Uri.TryCreate and AddressContainsExplicitPort both
                // work on the raw string.
                proxyUri = BuildProxyUri(address.Trim(), port.Trim());
            }
            catch (Exception)
            {
                // Any invalid address, scheme or port gives null instead of an error, so a bad
                // user setting falls back to the system proxy without notice.
                return null;
            }

            var proxy = new WebProxy(proxyUri);
            var login = RegistryUtils.GetValue(ProxySettingsLogin);
            var password = RegistryUtils.GetValue(ProxySettingsPassword);

            // Explicit credentials need both parts. A login without a password falls through to
            // the process's default credentials.
            if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
            {
                proxy.Credentials = new NetworkCredential(login, password);
            }
            else
            {
                proxy.UseDefaultCredentials = true;
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            return proxy;
        }

        /// <summary>Идет ли соединение с сайтом через прокси сервер: настроенный пользователем или системный</summary>
        public static bool IsConnectingThroughProxy()
        {
            if (GetWebProxy() != null)
                return true;
            try
            {
                var site = new Uri(Relay.RelayOperations.GetBaseUrl(Relay.RelayOperations.Target.Site));
                var proxyUri = WebRequest.GetSystemWebProxy()?.GetProxy(site);
                return proxyUri != null && proxyUri != site;
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
        }

        /// <summary>Установка прокси сервера для <see cref="HttpClientHandler"/>.
        /// Свойство <see cref="WebProxy.BypassProxyOnLocal"/> не задается.</summary>
        public static void SetProxy(HttpClientHandler httpClientHandler)
        {
            if (httpClientHandler is null)
                throw new ArgumentNullException(nameof(httpClientHandler));

            // The user proxy always takes precedence. The system proxy is consulted only when
            // GetWebProxy returns null, for whatever reason.
            var userProxy = GetWebProxy();
            if (userProxy != null)
            {
                httpClientHandler.UseProxy = true;
                httpClientHandler.Proxy = userProxy;
                return;
            }

            IWebProxy systemProxy;
            try
            {
                // This exception is treated like an absent system proxy, so requests then go
                // without a proxy.
                systemProxy = WebRequest.GetSystemWebProxy();
            }
            catch (PlatformNotSupportedException)
            {
                systemProxy = null;
            }

            if (systemProxy is null)
            {
                httpClientHandler.UseProxy = false;
                httpClientHandler.Proxy = null;
                return;
            }

            // Only the three literal hosts checked in IsLoopbackProxy count, and only on a
            // WebProxy instance. Any other IWebProxy passes on to the https check.
            if (IsLoopbackProxy(systemProxy) && !AllowLoopbackSystemProxy)
            {
                httpClientHandler.UseProxy = false;
                httpClientHandler.Proxy = null;
                return;
            }

            // Прокси, адрес которого использует схему https:// — .NET Framework HttpWebRequest
            // не умеет подключаться к HTTPS-прокси, поэтому схема переписывается на http://.
            // Если системный прокси использует https://, а переписать схему не удалось —
            // продолжаем без прокси.
            if (TryNormalizeHttpsScheme(systemProxy, out var normalized))
            {
                httpClientHandler.UseProxy = true;
                httpClientHandler.Proxy = normalized;
            }
            else if (IsHttpsSchemeProxy(systemProxy))
            {
                httpClientHandler.UseProxy = false;
                httpClientHandler.Proxy = null;
                return;
            }
            else
            {
                httpClientHandler.UseProxy = true;
                httpClientHandler.Proxy = systemProxy;
            }

            // Proxy is never null here because every branch that clears it has returned.
            // Credentials already set, including those copied by the rewrite, are kept.
            if (httpClientHandler.Proxy.Credentials is null)
                httpClientHandler.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }

        /// <summary>Установка прокси сервера для <see cref="WebClient"/>.
        /// Свойство <see cref="WebProxy.BypassProxyOnLocal"/> не задается.</summary>
        public static void SetProxy(WebClient webClient)
        {
            if (webClient is null)
                throw new ArgumentNullException(nameof(webClient));

            // Same order as the HttpClientHandler overload: user proxy first, then the system
            // proxy with the loopback and https checks.
            var userProxy = GetWebProxy();
            if (userProxy != null)
            {
                webClient.Proxy = userProxy;
                return;
            }

            IWebProxy systemProxy;
            try
            {
                systemProxy = WebRequest.GetSystemWebProxy();
            }
            catch (PlatformNotSupportedException)
            {
                systemProxy = null;
            }

            if (systemProxy is null)
            {
                webClient.Proxy = null;
                return;
            }

            if (IsLoopbackProxy(systemProxy) && !AllowLoopbackSystemProxy)
            {
                webClient.Proxy = null;
                return;
            }

            // Прокси, адрес которого использует схему https:// — .NET Framework HttpWebRequest
            // не умеет подключаться к HTTPS-прокси, поэтому схема переписывается на http://.
            // Если системный прокси использует https://, а переписать схему не удалось —
            // продолжаем без прокси.
            if (TryNormalizeHttpsScheme(systemProxy, out var normalized))
            {
                webClient.Proxy = normalized;
            }
            else if (IsHttpsSchemeProxy(systemProxy))
            {
                webClient.Proxy = null;
                return;
            }
            else
            {
                webClient.Proxy = systemProxy;
            }

            // Same rule as the HttpClientHandler overload: Proxy is non-null here, and existing
            // credentials are kept.
            if (webClient.Proxy.Credentials is null)
                webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }

        /// <summary>Признак того, что адрес прокси является loopback-адресом:
        /// литерал 'localhost', 127.0.0.1 или ::1. Любой другой адрес (например, 10.1.2.1:8080)
        /// считается настоящим прокси сервером.</summary>
        private static bool IsLoopbackProxy(IWebProxy proxy)
        {
            // Any other IWebProxy implementation never counts as loopback, because its address is
            // not examined.
            if (proxy is not WebProxy wp)
                return false;

            var uri = wp.Address;
            if (uri is null)
                return false;

            var host = uri.Host;
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                return true;
            if (host.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase))
                return true;
            if (host.Equals("::1", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>Признак того, что адрес прокси использует схему https:// — то, что
        /// .NET Framework <see cref="HttpWebRequest"/> не умеет обрабатывать.
        /// Сравнение схемы регистронезависимо (например, <see langword="HTTPS://"/>).</summary>
        private static bool IsHttpsSchemeProxy(IWebProxy proxy)
        {
            // In SetProxy this runs only after TryNormalizeHttpsScheme returned false, so true
            // there means the rewrite failed.
            return proxy is WebProxy wp
                && wp.Address != null
                && string.Equals(wp.Address.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Переписать схему адреса прокси с <see langword="https"/> на <see langword="http"/>,
        /// чтобы .NET Framework <see cref="HttpWebRequest"/> мог использовать CONNECT-туннелирование.
        /// Возвращает <see langword="false"/>, когда <paramref name="proxy"/> не является <see cref="WebProxy"/>,
        /// когда его адрес равен <see langword="null"/>, когда схема адреса не <see langword="https"/>
        /// или когда переписать адрес не удалось. Возвращает <see langword="true"/>, когда <paramref name="proxy"/> был
        /// успешно перезаписан. Учетные данные и <see cref="WebProxy.BypassProxyOnLocal"/> сохраняются.</summary>
        private static bool TryNormalizeHttpsScheme(IWebProxy proxy, out IWebProxy normalized)
        {
            normalized = null;

            if (proxy is not WebProxy wp || wp.Address is null)
                return false;

            if (!string.Equals(wp.Address.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                return false;

            try
            {
                var uriBuilder = new UriBuilder(wp.Address) { Scheme = Uri.UriSchemeHttp };
                // A new WebProxy is built, so the system proxy object itself is left unchanged.
                var rewrite = new WebProxy(uriBuilder.Uri)
                {
                    Credentials = wp.Credentials,
                    BypassProxyOnLocal = wp.BypassProxyOnLocal,
                };
                normalized = rewrite;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Построение <see cref="Uri"/> для настроенного прокси сервера.
        /// Адрес может быть:
        ///   — полным адресом со схемой http:// и, возможно, портом ('http://proxy:3128') —
        ///     встроенный порт сохраняется, иначе добавляется переданный порт;
        ///   — именем хоста без схемы ('proxy.company.local') — добавляется
        ///     переданный порт.
        /// Вызывает <see cref="InvalidOperationException"/>, когда ввод не может привести к
        /// корректному Uri.</summary>
        private static Uri BuildProxyUri(string address, string port)
        {
            // 1. Полный Uri со схемой — схема должна быть http; встроенный порт
            //    сохраняется, когда адрес уже содержит порт. В противном случае
            //    присоединяем переданный порт.
            if (Uri.TryCreate(address, UriKind.Absolute, out var absolute))
            {
                // A user-entered https address is rejected here rather than rewritten as the
                // system proxy is. GetWebProxy then returns null and the system proxy is used.
                if (string.Equals(absolute.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(
                        $"Адрес прокси '{address}' использует схему https, которая не поддерживается .NET Framework для прокси-серверов " +
                        "(HttpWebRequest не умеет подключаться к прокси по https). Укажите адрес прокси со схемой http://, либо без схемы вовсе. " +
                        "Целевые URL могут оставаться https — это поддерживается через CONNECT-туннелирование.");
                }
                if (!string.Equals(absolute.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(
                        $"Адрес прокси '{address}' использует неподдерживаемую схему '{absolute.Scheme}'. " +
                        "Поддерживается только схема http://.");
                }

                // Адрес уже содержит явный порт — используем его, ничего не добавляя
                if (AddressContainsExplicitPort(address))
                    return absolute;

                var uriBuilder = new UriBuilder(absolute);
                // The port setting is validated on this path only when the address has no port of
                // its own.
                if (!TryParsePort(port, out var portValue))
                {
                    throw new InvalidOperationException(
                        $"Порт прокси '{port}' имеет неверный формат. Ожидается целое число в диапазоне 1..65535.");
                }
                uriBuilder.Port = portValue;
                return uriBuilder.Uri;
            }

            // 2. Просто хост (или IP) — добавляем порт вручную. Префикс 'http://' добавляется,
            //    чтобы 'Uri.TryCreate' смог разобрать адрес.
            if (!TryParsePort(port, out var portNumber))
            {
                throw new InvalidOperationException(
                    $"Порт прокси '{port}' имеет неверный формат. Ожидается целое число в диапазоне 1..65535.");
            }
            var composed = $"http://{address}:{portNumber}";
            if (!Uri.TryCreate(composed, UriKind.Absolute, out var constructed))
            {
                throw new InvalidOperationException(
                    $"Не удалось разобрать адрес прокси '{address}' с портом '{port}'. " +
                    "Проверьте корректность настроек прокси (ожидается формат вида 'proxy.company.local').");
            }
            return constructed;
        }

        /// <summary>Проверка того, что адрес <paramref name="rawAddress"/> уже содержит порт.
        /// Встроенный порт признается только в том случае, если двоеточие встречается после
        /// схемы <see langword="://"/> и после закрывающей скобки <see langword="[…]"/>, которая встречается только
        /// в записи IPv6 (например, <see langword="[::1]:3128"/>).</summary>
        private static bool AddressContainsExplicitPort(string rawAddress)
        {
            var withoutScheme = rawAddress.IndexOf("://", StringComparison.Ordinal);
            var body = withoutScheme >= 0 ? rawAddress.Substring(withoutScheme + 3) : rawAddress;
            var ipv6Close = body.IndexOf(']');
            var hostEnd = ipv6Close >= 0 ? ipv6Close + 1 : 0;
            return body.IndexOf(':', hostEnd) >= 0;
        }

        /// <summary>Попытка разбора настроенного порта: положительное целое число
        /// в диапазоне 1..65535.</summary>
        private static bool TryParsePort(string port, out int value)
        {
            // Zero and values above 65535, such as 70000, are rejected even though they parse as
            // int.
            if (int.TryParse(port, out value) && value > 0 && value <= 65535)
                return true;

            // int.TryParse may have left an out-of-range number in value, so it is reset to 0 on
            // every failure.
            value = 0;
            return false;
        }
    }
}
