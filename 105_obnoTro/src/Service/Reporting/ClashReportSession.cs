/*
 * Read-only snapshot of one loaded clash report: source file name, units, tests and the flattened
 * result list. Null collections are replaced by empty arrays.
 */
namespace obnoTro.Service.Reporting
{
    using Model;
    using System.Collections.Generic;

    public class ClashReportSession
    {
        public ClashReportSession(
            string fileName,
            string units,
            ClashTest[] tests,
            IReadOnlyList<ClashResult> allResults)
        {
            FileName = fileName;
            Units = units;
            Tests = tests ?? System.Array.Empty<ClashTest>();
            AllResults = allResults ?? System.Array.Empty<ClashResult>();
            // The prefix is the file's folder up to and including the last backslash, so
            // C:\R\a.xml gives C:\R\. With no backslash, LastIndexOf returns -1 and the prefix is
            // empty.
            PathPrefix = fileName.Substring(0, fileName.LastIndexOf('\\') + 1);
        }

        public string FileName { get; }

        public string Units { get; }

        public ClashTest[] Tests { get; }

        public IReadOnlyList<ClashResult> AllResults { get; }

        public string PathPrefix { get; }
    }
}
