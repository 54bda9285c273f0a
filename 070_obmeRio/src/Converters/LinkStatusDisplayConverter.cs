/*
 * Gives the shared enum display converter localized labels for the link status filter: All uses a
 * common label and the other three statuses use module labels, while unmapped values display as an
 * empty string.
 */
using System.Collections.Generic;
using obmeRio.Enums;
using ModPlusAPI;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for display <see cref="LinkStatusType"/> value
    /// </summary>
    public class LinkStatusDisplayConverter : EnumDisplayConverter<LinkStatusType>
    {
        public LinkStatusDisplayConverter()
            : base(new Dictionary<LinkStatusType, string>
            {
                { LinkStatusType.All, Language.GetCommonItem("all") },
                { LinkStatusType.Loaded, Language.GetItem("linkStatusLoaded") },
                { LinkStatusType.Unloaded, Language.GetItem("linkStatusUnloaded") },
                { LinkStatusType.NotFound, Language.GetItem("linkStatusNotFound") }
            })
        {
        }
    }
}
