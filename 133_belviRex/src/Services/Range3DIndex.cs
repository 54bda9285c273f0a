/*
 * Finds the items whose bounding boxes overlap a query box by sorting entries on MinX and scanning
 * backward from a binary-searched cut-off. The constructor separates items that have a box from
 * items whose getBoundingBox returns null. It then sorts the boxed entries and builds a running
 * maximum of MaxX, which lets Query stop early. Query returns only boxed items, while QueryOrAll
 * also appends the unboxed ones, or returns the caller's full list when there is no query box. The
 * index does not change after construction.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using belviRex.Models.Wrappers;

namespace belviRex.Services
{
    // Индекс на основе простого sort-and-sweep.
    // Сортировка по MinX для отсечения элементов, которые точно не пересекаются.
    internal sealed class Range3DIndex<T> where T : class
    {
        /// <summary>
        /// Sorted ascending by MinX; each Entry copies the six coordinates, so a query never reads
        /// the BoundingBoxWrapper again.
        /// </summary>
        private readonly Entry[] _entries;
        /// <summary>
        /// _maxMaxX[i] is the largest MaxX among _entries[0..i], so it never decreases as i grows;
        /// for example, sorted MaxX values 3, 4, 2 give 3, 4, 4.
        /// </summary>
        private readonly double[] _maxMaxX;
        /// <summary>
        /// Items with no box cannot be tested spatially and are returned only through QueryOrAll.
        /// </summary>
        private readonly List<T> _withoutBoundingBox;

        public Range3DIndex(IEnumerable<T> items, Func<T, BoundingBoxWrapper> getBoundingBox)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (getBoundingBox == null)
                throw new ArgumentNullException(nameof(getBoundingBox));

            var list = new List<Entry>();
            _withoutBoundingBox = new List<T>();

            foreach (T item in items)
            {
                // Null items are dropped entirely rather than added to _withoutBoundingBox.
                if (item == null)
                    continue;

                BoundingBoxWrapper bb = getBoundingBox(item);
                if (bb == null)
                {
                    _withoutBoundingBox.Add(item);
                    continue;
                }

                list.Add(new Entry(item, bb));
            }

            _entries = list.ToArray();
            Array.Sort(_entries, (a, b) => a.MinX.CompareTo(b.MinX));

            _maxMaxX = new double[_entries.Length];
            var runningMax = double.NegativeInfinity;
            for (var i = 0; i < _entries.Length; i++)
            {
                if (_entries[i].MaxX > runningMax)
                    runningMax = _entries[i].MaxX;

                _maxMaxX[i] = runningMax;
            }
        }

        public List<T> Query(BoundingBoxWrapper queryBb)
        {
            if (queryBb == null)
                throw new ArgumentNullException(nameof(queryBb));

            var result = new List<T>();
            if (_entries.Length == 0)
                return result;

            double qMinX = queryBb.MinX;
            double qMaxX = queryBb.MaxX;
            double qMinY = queryBb.MinY;
            double qMaxY = queryBb.MaxY;
            double qMinZ = queryBb.MinZ;
            double qMaxZ = queryBb.MaxZ;

            // Only entries with MinX < queryMaxX can intersect on X.
            int upper = LowerBoundByMinX(qMaxX);
            for (int i = upper - 1; i >= 0; i--)
            {
                // Since _maxMaxX is a running maximum, once it is at or below qMinX no entry at i
                // or before can reach past qMinX. Example: MinX 0, 2, 5 with MaxX 3, 4, 6 and a
                // query X range of 3.5 to 5: upper is 2, index 1 passes (4 > 3.5), and index 0
                // ends the loop (3 <= 3.5).
                if (_maxMaxX[i] <= qMinX)
                    break;

                ref readonly Entry e = ref _entries[i];
                // Comparisons are strict, so boxes that only touch at a face, edge or corner are
                // not reported; results come out in descending MinX order.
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
        /// A null queryBb means no spatial filter and returns fallbackAll itself rather than a
        /// copy; otherwise unboxed items are appended to the result so they are never filtered out.
        /// </summary>
        public IEnumerable<T> QueryOrAll(BoundingBoxWrapper queryBb, IReadOnlyList<T> fallbackAll)
        {
            if (fallbackAll == null)
                throw new ArgumentNullException(nameof(fallbackAll));

            if (queryBb == null)
                return fallbackAll;

            List<T> matched = Query(queryBb);
            if (_withoutBoundingBox.Count == 0)
                return matched;

            matched.AddRange(_withoutBoundingBox);
            return matched;
        }

        /// <summary>
        /// Binary search for the first index whose MinX is not less than value, or _entries.Length
        /// if there is none; every entry before that index has MinX &lt; value.
        /// </summary>
        private int LowerBoundByMinX(double value)
        {
            int lo = 0;
            int hi = _entries.Length;
            while (lo < hi)
            {
                int mid = lo + ((hi - lo) / 2);
                if (_entries[mid].MinX < value)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            return lo;
        }

        private readonly struct Entry
        {
            public readonly T Item;
            public readonly double MinX;
            public readonly double MaxX;
            public readonly double MinY;
            public readonly double MaxY;
            public readonly double MinZ;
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
