/*
 * Pairs an entity type with its property, parameter and quantity names, each list sorted
 * ordinally. A null entity type marks the combined entry, whose DisplayName falls back to a
 * localized label.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;

namespace ModPlus.Controls
{
    /// <summary>
    /// Items for entity type attributes
    /// </summary>
    public class EntityTypeAttributesItem : ICloneable<EntityTypeAttributesItem>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public EntityTypeAttributesItem()
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public EntityTypeAttributesItem(
            RengaEntityType entityType,
            List<string> properties,
            List<string> parameters,
            List<string> quantities) : this()
        {
            EntityType = entityType;
            var comparer = new OrdinalStringComparer();
            // Each name list is sorted with the ordinal comparer and then wrapped in new
            // DisplayAttribute instances. The caller's lists are not modified.
            Properties = properties.OrderBy(s => s, comparer).Select(s => new DisplayAttribute(s)).ToList();
            Parameters = parameters.OrderBy(s => s, comparer).Select(s => new DisplayAttribute(s)).ToList();
            Quantities = quantities.OrderBy(s => s, comparer).Select(s => new DisplayAttribute(s)).ToList();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public EntityTypeAttributesItem(
            RengaEntityType entityType, 
            List<DisplayAttribute> properties, 
            List<DisplayAttribute> parameters,
            List<DisplayAttribute> quantities) : this()
        {
            EntityType = entityType;
            var comparer = new OrdinalStringComparer();
            // This overload sorts by Name but reuses the given DisplayAttribute instances in new
            // lists.
            Properties = properties.OrderBy(s => s.Name, comparer).ToList();
            Parameters = parameters.OrderBy(s => s.Name, comparer).ToList();
            Quantities = quantities.OrderBy(s => s.Name, comparer).ToList();
        }

        /// <summary>
        /// The label is read from the "RengaDlls" language section whenever no entity type is set.
        /// </summary>
        public string DisplayName => EntityType != null ? EntityType.DisplayName : Language.GetItem("RengaDlls", "ef17");

        public RengaEntityType EntityType { get; set; }

        public List<DisplayAttribute> Properties { get; set; }

        public List<DisplayAttribute> Parameters { get; set; }

        public List<DisplayAttribute> Quantities { get; set; }

        public EntityTypeAttributesItem Clone()
        {
            // EntityType is cloned only when set, so the combined entry, whose type is null,
            // keeps a null type.
            var type = EntityType?.Clone();
            // Each attribute is cloned, so the copy's Visible flags are independent of this item's
            // flags.
            var properties = Properties?.Select(p => p.Clone()).ToList();
            var parameters = Parameters?.Select(p => p.Clone()).ToList();
            var quantities = Quantities?.Select(p => p.Clone()).ToList();
            return new EntityTypeAttributesItem(type, properties, parameters, quantities);
        }
    }
}
