/*
 * Tracks one pool of workplaces: its capacity, occupied and reserved counts, and the emails
 * holding reservations; a null ProductFor marks the shared pool.
 */
using CyraVel.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraVel.Dto
{
    /// <summary>
    /// Заняты рабочие места
    /// </summary>
    public class Workplace
    {
        public ProductFor? ProductFor { get; set; }

        public int MaxWorkplaceCount { get; set; }

        public int OccupiedWorkplaceCount { get; set; }

        public int ReservedWorkplaceCount { get; set; }

        /// <summary>
        /// Clamped at zero: max 5, occupied 4, reserved 3 gives 0, not -2.
        /// </summary>
        public int EffectiveFree =>
            Math.Max(0, MaxWorkplaceCount - OccupiedWorkplaceCount - ReservedWorkplaceCount);

        public bool HasAvailPlaces()
        {
            return EffectiveFree > 0;
        }

        public bool MatchProduct(ProductFor product)
        {
            return ProductFor == product;
        }

        public bool MatchProduct(string product)
        {
            // Case-sensitive parse; an unparseable name returns false.
            if (Enum.TryParse(product, out ProductFor pr))
                return ProductFor == pr;
            return false;
        }

        public HashSet<string> ReservedEmails { get; } =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
