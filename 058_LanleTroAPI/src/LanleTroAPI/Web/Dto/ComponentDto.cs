/*
 * Describes one component for the update check as a type plus a version. The type is read and
 * written through SafeComponentTypeConverter. ToString joins the type name, a colon and the
 * version, so version 1.2.3 gives text ending in ": 1.2.3".
 */
namespace ModPlusAPI.Web.Dto
{
    using System;
    using mpAutoUpdater.Web;
    using Newtonsoft.Json;

    /// <summary>
    /// Данные о компоненте для проверки обновлений
    /// </summary>
    public class ComponentDto
    {
        /// <summary>
        /// Тип компонента
        /// </summary>
        [JsonConverter(typeof(SafeComponentTypeConverter))]
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Версия компонента
        /// </summary>
        public Version Version { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{ComponentType}: {Version}";
        }
    }
}
