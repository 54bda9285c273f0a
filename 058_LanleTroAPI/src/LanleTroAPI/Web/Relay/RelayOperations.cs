/*
 * Holds a fixed table of service calls the relay may carry, each pairing a target host, an HTTP
 * method and a path, and maps a request to one of them. The fallback handler calls TryResolve with
 * a request's URI and method to decide whether the relay applies. The chosen descriptor's Name
 * travels in the relay header, and TryGet turns that name back into the same descriptor. Matching
 * compares only host, method and path, not scheme, port or query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModPlusAPI.Web.Relay
{
    /// <summary>
    /// Перечень исходящих обращений приложений LanleTro, передаваемых через локальный релей<br/>
    /// Только перечисленные запросы к сайтам LanleTro (по адресу и методу) - другие обращения передаются напрямую
    /// </summary>
    internal static class RelayOperations
    {
        /// <summary>
        /// Each value needs an entry in BaseUrls, because TryResolve and GetBaseUrl index that
        /// dictionary directly and a missing key would throw KeyNotFoundException.
        /// </summary>
        internal enum Target
        {
            Api,
            Lsm,
            Update,
            Storage,
            Site
        }

        internal sealed class Descriptor
        {
            public Descriptor(Target target, string method, string path, bool hasBody)
            {
                Target = target;
                Method = method;
                Path = path;
                HasBody = hasBody;
                // A path ending in a slash matches every path beneath it. Any other path,
                // including the empty root path, must match exactly.
                IsPrefix = path.EndsWith("/", StringComparison.Ordinal);
                // Name is the identifier sent to the relay. For example, Target.Api with POST and
                // userinfo/GetInfo gives "Api:POST userinfo/GetInfo".
                Name = $"{target}:{method} {path}";
            }

            public string Name { get; }
            public Target Target { get; }
            public string Method { get; }
            public string Path { get; }
            public bool IsPrefix { get; }
            public bool HasBody { get; }

            public bool Matches(string path)
            {
                // Comparison ignores case, so a request for userinfo/getinfo matches the
                // userinfo/GetInfo entry.
                if (path is null)
                    return false;
                return IsPrefix
                    ? path.StartsWith(Path, StringComparison.OrdinalIgnoreCase)
                    : path.Equals(Path, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static readonly Dictionary<Target, string> BaseUrls = new Dictionary<Target, string>
        {
            { Target.Api, "https://api.lanletro.org/" },
            { Target.Lsm, "https://api-lsm.lanletro.org/" },
            { Target.Update, "https://update.lanletro.org/" },
            { Target.Storage, "https://storage.lanletro.org/" },
            { Target.Site, "https://lanletro.org/" }
        };

        /// <summary>
        /// Entries with an empty path match only a request for the host root, whose trimmed path is
        /// empty. Two entries with the same target, method and path would share a Name and make
        /// ByName's ToDictionary throw when the class is first used.
        /// </summary>
        private static readonly Descriptor[] All =
        {
            new Descriptor(Target.Api, "GET", string.Empty, false),
            new Descriptor(Target.Lsm, "GET", string.Empty, false),
            new Descriptor(Target.Update, "GET", string.Empty, false),
            new Descriptor(Target.Storage, "GET", string.Empty, false),

            // API - сведения о пользователе и подписке
            new Descriptor(Target.Api, "POST", "userinfo/GetInfo", true),
            new Descriptor(Target.Api, "GET", "userinfo/GetInfoByCode/v2", false),
            new Descriptor(Target.Api, "GET", "userinfo/FetchData/", false),
            new Descriptor(Target.Api, "GET", "userinfo/GetAuthData/", false),
            new Descriptor(Target.Api, "POST", "userinfo/DeleteToken", true),
            new Descriptor(Target.Api, "POST", "userinfo/ExitAllDevices", true),
            new Descriptor(Target.Api, "POST", "userinfo/RequestFreeSubscription", true),

            // LSM - проверка лицензии
            new Descriptor(Target.Lsm, "GET", "licenseserver/IsLicenseIssued", false),
            new Descriptor(Target.Lsm, "GET", "licenseserver/GetLicenseServerStatus2", false),
            new Descriptor(Target.Lsm, "POST", "licenseserver/AddStatisticItem", true),
            new Descriptor(Target.Lsm, "GET", "licenseserver/IsAllowedStatisticAdditionalDataCollect/", false),

            // API - статистика, служебные данные, резервные копии, обратная связь
            new Descriptor(Target.Api, "GET", "home/feedbackEmailSettings", false),
            new Descriptor(Target.Api, "GET", "lanletroplatform/GetSentryId", false),
            new Descriptor(Target.Api, "POST", "statistic/addStatistic", true),
            new Descriptor(Target.Api, "GET", "usersdata/fileinfos", false),
            new Descriptor(Target.Api, "GET", "usersdata/download", false),
            new Descriptor(Target.Api, "GET", "usersdata/clear", false),
            new Descriptor(Target.Api, "POST", "usersdata/GetBackupItemsData", true),

            // Update - компоненты, файлы установки, языки
            new Descriptor(Target.Update, "GET", "components/components", false),
            new Descriptor(Target.Update, "GET", "components/functions", false),
            new Descriptor(Target.Update, "GET", "components/function", false),
            new Descriptor(Target.Update, "GET", "components/generalversion", false),
            new Descriptor(Target.Update, "GET", "extgeneraldata/fileinfos", false),
            new Descriptor(Target.Update, "GET", "extgeneraldata/download", false),
            new Descriptor(Target.Update, "GET", "installationfiles/mpif", false),
            new Descriptor(Target.Update, "POST", "installationfiles/package", true),
            new Descriptor(Target.Update, "GET", "languages/", false),

            // Storage - статические данные
            new Descriptor(Target.Storage, "GET", "Languages/", false),
            new Descriptor(Target.Storage, "GET", "AutoUpdater/", false),
            new Descriptor(Target.Storage, "GET", "ExtGeneralData/", false),
            new Descriptor(Target.Storage, "GET", "ExtDlls/", false),
            new Descriptor(Target.Storage, "GET", "Configurator/", false),
            new Descriptor(Target.Storage, "GET", "DwgBase/", false),
            new Descriptor(Target.Storage, "GET", "Data/", false),
            new Descriptor(Target.Storage, "GET", "Plugins/", false),

            // Сайт - проверка работы прокси
            new Descriptor(Target.Site, "GET", "checkProxy.txt", false)
        };

        /// <summary>
        /// Names are looked up with exact case, unlike path matching.
        /// </summary>
        private static readonly Dictionary<string, Descriptor> ByName =
            All.ToDictionary(d => d.Name, StringComparer.Ordinal);

        /// <summary>
        /// Базовый адрес для обращения к сервисам LanleTro
        /// </summary>
        public static string GetBaseUrl(Target target) => BaseUrls[target];

        /// <summary>
        /// Получение дескриптора обращения по его полному имени (на стороне релея)
        /// </summary>
        public static bool TryGet(string name, out Descriptor descriptor)
        {
            descriptor = null;
            // Null and empty names are rejected before the lookup, since a dictionary throws on a
            // null key.
            return !string.IsNullOrEmpty(name) && ByName.TryGetValue(name, out descriptor);
        }

        /// <summary>
        /// Поиск дескриптора обращения по адресу запроса к сервисам LanleTro<br/>
        /// При нескольких совпадениях выбирается с наибольшей длиной относительного адреса
        /// </summary>
        public static bool TryResolve(Uri uri, string method, out Descriptor descriptor)
        {
            descriptor = null;
            if (uri is null || !uri.IsAbsoluteUri)
                return false;

            // AbsolutePath excludes the query, and all leading slashes are trimmed so the path has
            // the same relative form as the table entries.
            string path = uri.AbsolutePath.TrimStart('/');
            foreach (Descriptor candidate in All)
            {
                if (!candidate.Method.Equals(method, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Only the host of the base URL is compared, so any scheme or port on that host
                // matches.
                var targetUri = new Uri(BaseUrls[candidate.Target]);
                if (!targetUri.Host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!candidate.Matches(path))
                    continue;
                // The longest matching path wins, and on equal length the earlier entry stays
                // because the test is strictly greater. For example, GET /userinfo/FetchData/42 on
                // the API host becomes userinfo/FetchData/42. The root entry fails its exact
                // match, and the 19-character prefix userinfo/FetchData/ is chosen.
                if (descriptor == null || candidate.Path.Length > descriptor.Path.Length)
                    descriptor = candidate;
            }

            return descriptor != null;
        }
    }
}
