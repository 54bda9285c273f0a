/*
 * Exports links to a file path and reads an Excel sheet into import rows, given the existing paths
 * and an errors collection.
 */
using System.Collections.Generic;
using obmeRio.Models;
using ModPlusAPI.Models.Excel;

namespace obmeRio.Services
{
    public interface ILinkExcelService
    {
        void Export(IEnumerable<LinkItem> links, string filePath);

        IReadOnlyList<LinkExcelRow> ReadForImport(
            ExcelSheetData sheet,
            ISet<string> existingPaths,
            ICollection<string> errors);
    }
}
