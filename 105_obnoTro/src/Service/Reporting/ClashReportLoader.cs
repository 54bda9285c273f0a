/*
 * Parses a Navisworks XML clash report and bundles it into a ClashReportSession. The session holds
 * the clash tests, the exchange units read from the same file, and a flat list of every clash
 * result in those tests, including results nested inside groups, with duplicate Guids removed.
 * Loading yields no session when parsing fails or when the units come back null.
 */
namespace obnoTro.Service.Reporting
{
    using Model;
    using System.Collections.Generic;
    using System.Linq;

    public class ClashReportLoader
    {
        public bool TryLoad(string fileName, out ClashReportSession session)
        {
            session = null;

            if (!NavisworksXmlParser.TryParse(fileName, out var tests))
                return false;

            var units = NavisworksXmlParser.GetExchangeUnits(fileName);
            if (units == null)
                return false;

            // A null test list becomes an empty array, so a report that parses but has no tests
            // still loads, with zero results.
            var testArray = (tests ?? new List<ClashTest>()).ToArray();
            // Results are flattened in test order, and null entries are dropped. When several
            // results share a Guid, only the first one met is kept: two results with the same Guid
            // in different tests give one entry.
            var allResults = testArray
                .SelectMany(test => EnumerateClashResults(test?.ClashResults))
                .Where(result => result != null)
                .GroupBy(result => result.Guid)
                .Select(group => group.First())
                .ToList();

            session = new ClashReportSession(fileName, units, testArray, allResults);
            return true;
        }

        /// <summary>
        /// Depth-first recursive walk in which groups are expanded in place. Null nodes and node
        /// types other than results and groups fall through the switch and are skipped.
        /// </summary>
        private static IEnumerable<ClashResult> EnumerateClashResults(IEnumerable<ClashNode> nodes)
        {
            if (nodes == null)
                yield break;

            foreach (var node in nodes)
            {
                switch (node)
                {
                    case ClashResult clashResult:
                        yield return clashResult;
                        break;
                    case ClashGroup clashGroup:
                        foreach (var childResult in EnumerateClashResults(clashGroup.ClashResults))
                        {
                            yield return childResult;
                        }

                        break;
                }
            }
        }
    }
}
