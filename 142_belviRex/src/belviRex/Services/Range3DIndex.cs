namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using Models.Wrappers;

    /// <summary>
    /// Range query structure sorted on the X axis: fast query service for 3D broad-phase operations.
    /// Items (Item + BoundingBox) are sorted and indexed once; can be queried multiple times.
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    internal sealed class Range3DIndex<T> where T : class
    {
        /// <summary>One sorted entry: item and its bounding box (Min/Max x,y,z)</summary>
        private readonly Entry[] _entries;

        /// <summary>Prefix maximum of MaxX from the first entry up to each index</summary>
        private readonly double[] _maxMaxX;

        /// <summary>Items without BoundingBox (rare / inactive); always returned as candidates (recall guard)</summary>
        private readonly List<T> _withoutBoundingBox;

        /// <summary>Constructor of Range3DIndex class</summary>
        /// <param name="items">AllDoors, AllWindows etc</param>
        /// <param name="getBoundingBox">item => item.BoundingBox</param>
        public Range3DIndex(IEnumerable<T> items, Func<T, BoundingBoxWrapper> getBoundingBox)
        {
            // Checks arguments eagerly so a null source fails at construction, not later during a
            // query.
            if (items is null) throw new ArgumentNullException(nameof(items));
            if (getBoundingBox is null) throw new ArgumentNullException(nameof(getBoundingBox));

            var list = new List<Entry>();
            _withoutBoundingBox = new List<T>();
            foreach (var item in items)
            {
                // Null items are dropped silently. They never appear in query results or in the
                // fallback list.
                if (item is null)
                    continue;

                var bb = getBoundingBox(item);
                // Items with no bounding box cannot be sorted by X, so they are kept separately
                // and added back by QueryOrAll.
                if (bb is null)
                    _withoutBoundingBox.Add(item);
                else
                    list.Add(new Entry(item, bb));
            }

            //sort by X min
            _entries = list.ToArray();
            // Sorting by MinX lets the query cut off, with a binary search, every entry that
            // starts at or beyond the query's MaxX.
            Array.Sort(_entries, (a, b) => a.MinX.CompareTo(b.MinX));

            //prefix max
            _maxMaxX = new double[_entries.Length];
            // Because entries are sorted by MinX, an early entry can still reach far along X. The
            // prefix maximum of MaxX tells the backward scan when no earlier entry can reach past
            // qMinX. For example, with MaxX values 5, 2, 9 the prefix is 5, 5, 9.
            var running = double.NegativeInfinity;
            for (var i = 0; i < _entries.Length; i++)
            {
                if (_entries[i].MaxX > running)
                    running = _entries[i].MaxX;
                _maxMaxX[i] = running;
            }
        }

        /// <summary>Returns all items whose BoundingBox intersects the query box (on all three axes)</summary>
        public List<T> Query(BoundingBoxWrapper queryBb)
        {
            if (queryBb is null) throw new ArgumentNullException(nameof(queryBb));

            var result = new List<T>();
            if (_entries.Length == 0)
                return result;

            var qMinX = queryBb.MinX;
            var qMaxX = queryBb.MaxX;
            var qMinY = queryBb.MinY;
            var qMaxY = queryBb.MaxY;
            var qMinZ = queryBb.MinZ;
            var qMaxZ = queryBb.MaxZ;

            // Entries from hi onward have MinX >= qMaxX, so they can only touch the query box and
            // never overlap it.
            var hi = LowerBoundByMinX(qMaxX);

            // Scans backwards, so the results come out in descending MinX order.
            for (var i = hi - 1; i >= 0; i--)
            {
                // No entry at index i or below reaches past qMinX, so the rest of the scan can be
                // skipped.
                if (_maxMaxX[i] <= qMinX)
                    break;

                // Takes a reference so the struct is not copied on each step of the loop.
                ref var e = ref _entries[i];
                // The comparisons are strict on every axis, so boxes that only share a face are
                // not counted as intersecting.
                if (e.MaxX <= qMinX)
                    continue;

                if (e.MaxY <= qMinY || qMaxY <= e.MinY)
                    continue;

                if (e.MaxZ <= qMinZ || qMaxZ <= e.MinZ)
                    continue;

                result.Add(e.Item);
            }

            return result;
        }

        /// <summary>
        /// Range query; if the query box is not available, returns the fallback list.
        /// Items without bounding box are always added to the result so they are not lost.
        /// </summary>
        public IEnumerable<T> QueryOrAll(BoundingBoxWrapper queryBb, IReadOnlyList<T> fallbackAll)
        {
            if (fallbackAll is null) throw new ArgumentNullException(nameof(fallbackAll));

            // With no query box, the caller's full list is returned as is. Items without a
            // bounding box are not appended in this case.
            if (queryBb is null)
                return fallbackAll;

            var list = Query(queryBb);
            // Items without a bounding box are always added, since their position cannot rule them
            // out.
            if (_withoutBoundingBox.Count == 0)
                return list;

            list.AddRange(_withoutBoundingBox);
            return list;
        }

        /// <summary>First i such that _entries[i].MinX &gt;= value</summary>
        private int LowerBoundByMinX(double value)
        {
            int lo = 0, hi = _entries.Length;
            while (lo < hi)
            {
                // Written this way so that lo + hi cannot overflow.
                var mid = lo + ((hi - lo) / 2);
                if (_entries[mid].MinX < value)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            return lo;
        }

        private readonly struct Entry
        {
            /// <summary>Item</summary>
            public readonly T Item;

            /// <summary>X min</summary>
            public readonly double MinX;

            /// <summary>X max</summary>
            public readonly double MaxX;

            /// <summary>Y min</summary>
            public readonly double MinY;

            /// <summary>Y max</summary>
            public readonly double MaxY;

            /// <summary>Z min</summary>
            public readonly double MinZ;

            /// <summary>Z max</summary>
            public readonly double MaxZ;

            public Entry(T item, BoundingBoxWrapper bb)
            {
                Item = item;
                MinX = bb.MinX;
                MaxX = bb.MaxX;
                MinY = bb.MinY;
                MaxY = bb.MaxY;
                MinZ = bb.MinZ;
                MaxZ = bb.MaxZ;
            }
        }
    }
}
