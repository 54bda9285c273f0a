/*
 * Labels the link type filter for display: All takes a localized common label, while Revit and Cad
 * show the fixed abbreviations RVT and DWG, which also convert back.
 */
using System.Collections.Generic;
using obmeRio.Enums;
using ModPlusAPI;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for display <see cref="LinkType"/> value
    /// </summary>
    public class LinkTypeDisplayConverter : EnumDisplayConverter<LinkType>
    {
        public LinkTypeDisplayConverter()
            : base(new Dictionary<LinkType, string>
            {
                { LinkType.All, Language.GetCommonItem("all") },
                { LinkType.Revit, "RVT" },
                { LinkType.Cad, "DWG" }
            })
        {
        }
    }
}
