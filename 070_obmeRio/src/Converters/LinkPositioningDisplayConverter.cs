/*
 * Supplies the shared enum display converter with localized labels for the four link positioning
 * types, so a bound value shows its label and a chosen label converts back to the value.
 */
using System.Collections.Generic;
using obmeRio.Enums;
using ModPlusAPI;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for display <see cref="LinkPositioningType"/> value
    /// </summary>
    public class LinkPositioningDisplayConverter : EnumDisplayConverter<LinkPositioningType>
    {
        /// <summary>
        /// Labels are read once at construction; if two resolve to the same text, building the base
        /// reverse map throws on the duplicate key.
        /// </summary>
        public LinkPositioningDisplayConverter()
            : base(new Dictionary<LinkPositioningType, string>
            {
                { LinkPositioningType.SharedCoordinates, Language.GetItem("positioningSharedCoordinates") },
                { LinkPositioningType.OriginToOrigin, Language.GetItem("positioningOriginToOrigin") },
                { LinkPositioningType.CenterToCenter, Language.GetItem("positioningCenterToCenter") },
                { LinkPositioningType.ProjectBasePoint, Language.GetItem("positioningProjectBasePoint") }
            })
        {
        }
    }
}
