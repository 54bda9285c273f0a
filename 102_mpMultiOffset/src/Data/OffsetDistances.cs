using System;
using System.Collections.Generic;
using System.Linq;

namespace mpMultiOffset.Data
{
    /// <summary>
    /// Distances for offset
    /// </summary>
    public sealed class OffsetDistances
    {
        /// <summary>
        /// Initializes a new instance of <see cref="OffsetDistances"/>
        /// </summary>
        public OffsetDistances()
            : this(new HashSet<double>(), new HashSet<double>(), new HashSet<double>(), new HashSet<double>())
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="OffsetDistances"/>
        /// </summary>
        public OffsetDistances(
            IEnumerable<double> positive,
            IEnumerable<double> negative,
            IEnumerable<double> absolutePositive,
            IEnumerable<double> absoluteNegative)
        {
            // HashSets drop exact duplicates within each group; null input yields an empty group.
            Positive = new HashSet<double>(positive ?? Array.Empty<double>());
            Negative = new HashSet<double>(negative ?? Array.Empty<double>());
            AbsolutePositive = new HashSet<double>(absolutePositive ?? Array.Empty<double>());
            AbsoluteNegative = new HashSet<double>(absoluteNegative ?? Array.Empty<double>());
            // Union also drops duplicates across groups, so "5 =5" offsets once at 5, and this
            // list has no order by size.
            Distances = Positive.Union(Negative).Union(AbsolutePositive).Union(AbsoluteNegative).ToList();
        }

        /// <summary>
        /// Gets all distances (unique)
        /// </summary>
        public IReadOnlyCollection<double> Distances { get; }

        /// <summary>
        /// Positive relative offsets
        /// </summary>
        public IReadOnlyCollection<double> Positive { get; }

        /// <summary>
        /// Negative relative offsets
        /// </summary>
        public IReadOnlyCollection<double> Negative { get; }

        /// <summary>
        /// Absolute positive offsets
        /// </summary>
        public IReadOnlyCollection<double> AbsolutePositive { get; }

        /// <summary>
        /// Absolute negative offsets
        /// </summary>
        public IReadOnlyCollection<double> AbsoluteNegative { get; }
    }
}
